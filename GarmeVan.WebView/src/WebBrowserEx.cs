using System.Windows.Forms;

namespace GarmeVan.WebView
{
	/// <summary>
	/// Swallows the F5 key down message.
	/// </summary>
	internal class WebBrowserEx : WebBrowser
	{
		public override bool PreProcessMessage(ref Message msg)
		{
			//F5 key down
			if (msg.Msg == 256 && (byte)msg.WParam.ToInt32() == (int)Keys.F5)
			{
			  return true;
			}

			return base.PreProcessMessage(ref msg);
		}
	}
}
