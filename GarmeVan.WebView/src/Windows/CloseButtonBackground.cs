/*
 * Small always-on-top window with a cross shown at the given screen point while a view is in
 * full-screen mode; clicking it makes the view leave full screen. Closing it ends the message loop
 * of the thread that shows it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarmeVan.WebView.Windows
{
    public class CloseButtonBackground : Form
    {
        private ChromiumWebView webView;

        public CloseButtonBackground(Point location)
        {
            var cross = new PictureBox { Image = Properties.Resources.Cross, SizeMode = PictureBoxSizeMode.AutoSize };
            cross.Click += (s, e) => webView?.ExitFullscreen();
            Controls.Add(cross);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Location = location;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ShowInTaskbar = false;
            TopMost = true;
            FormClosed += (s, e) => Application.ExitThread();
        }

        public void Show(ChromiumWebView webView)
        {
            this.webView = webView;
            // Not owned by the view's window: that belongs to the Chromium process (Mono's Show(owner)
            // fails on a foreign handle); TopMost keeps it above.
            Show();
        }
    }
}
