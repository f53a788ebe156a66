/*
 * Reaches the host's browser windows through its WindowList. Without a host the count reads as 0,
 * while Create throws NotSupportedException instead of silently doing nothing as Tell would.
 */
using System;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>Browser windows of the host.</summary>
    public class GarmeVanLegacyBrowserWindow : IGarmeVanLegacyBrowserWindow
    {
        private readonly IGarmeVanLegacy legacy;

        public GarmeVanLegacyBrowserWindow(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public int NumberOfOpenedBrowserWindows
        {
            get { return legacy.Ask(o => (int)o.WindowList.BrowserWindowCount, 0); }
        }

        public void Create(int left, int top, int width, int height, string url)
        {
            if (!legacy.HasGarmeVanObject)
            {
                throw new NotSupportedException("No legacy host to open a browser window.");
            }
            // Position and size go to the host as given, without any checks here.
            legacy.Tell(o => o.WindowList.CreateBrowserWindow(left, top, width, height, url));
        }
    }
}
