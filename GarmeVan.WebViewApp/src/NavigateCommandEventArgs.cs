/*
 * Carries a navigate command's URL, which WebViewAppModule loads into its main view.
 */
using System;

namespace GarmeVan.WebViewApp
{
    public class NavigateCommandEventArgs : EventArgs
    {
        public NavigateCommandEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
