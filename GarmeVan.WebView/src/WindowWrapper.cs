/*
 * Wraps a raw window handle so WinForms APIs accept it as an owner window.
 */
using System;
using System.Windows.Forms;

namespace GarmeVan.WebView
{
	public class WindowWrapper : IWin32Window
	{
		public WindowWrapper(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }
	}
}
