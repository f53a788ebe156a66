/*
 * Adapts the core legacy browser window to the scripting contract, turning a NotSupportedException
 * from window creation into a false result instead of letting it propagate.
 */
using System;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class BrowserWindow : Contracts.ISkLegacyBrowserWindow
    {
        private Core.Contracts.IGarmeVanLegacyBrowserWindow legacyBrowserWindow;

        public BrowserWindow(Core.Contracts.IGarmeVanLegacyBrowserWindow legacyBrowserWindow)
        {
            this.legacyBrowserWindow = legacyBrowserWindow;
        }

        public bool create(int left, int top, int width, int height, string url)
        {
            try
            {
                legacyBrowserWindow.Create(left, top, width, height, url);
                return true;
            }
            catch (NotSupportedException)
            {
                // Only NotSupportedException is caught; any other exception thrown by Create still
                // reaches the caller.
                return false;
            }
        }
    }
}
