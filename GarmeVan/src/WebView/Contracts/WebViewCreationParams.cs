/*
 * Holds the settings for creating a web view as public fields with defaults, and can make a
 * shallow copy of them.
 */
namespace GarmeVan.WebView.Contracts
{
    public class WebViewCreationParams
    {
        public string Name;
        public int Width = 1024;
        public int Height = 768;
        public int MinWidth;
        public int MinHeight;
        /// <summary>
        /// Defaults to int.MaxValue, the largest value an int can hold.
        /// </summary>
        public int MaxWidth = int.MaxValue;
        public int MaxHeight = int.MaxValue;
        public string Url = "about:blank";
        public int Left;
        public int Top;
        public int ZIndex;
        public bool TopMost;
        public bool TopButNotTopMost;
        public bool Closable = true;
        public bool ShowInTaskbar = true;
        public bool ShowBorders = true;
        public int ViewId = -1;
        public bool AllowRendering = true;
        public int ParentId = -1;
        public bool AllowInteraction;
        public bool IsVisible = true;
        public int WindowHandle;
        public bool CanMinimize = true;
        public bool CanMaximize = true;
        public bool LogNavigation;
        public bool IsBrowsable;
        public int ContentFilterLevel;
        public bool HideWhenClose = false;
        public bool IsIncognito=false;
        public WebViewCreationParams Clone()
        {
            // MemberwiseClone copies each field and keeps the runtime type, so cloning an
            // EmptyWebViewCreationParams yields that type; string fields share references, which
            // is fine because strings are immutable.
            return (WebViewCreationParams)MemberwiseClone();
        }
    }

    /// <summary>
    /// Adds no members, so it differs from its base only by type.
    /// </summary>
    public class EmptyWebViewCreationParams : WebViewCreationParams
    {
    }
}
