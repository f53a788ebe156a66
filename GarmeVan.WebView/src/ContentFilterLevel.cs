namespace GarmeVan.WebView
{
    /// <summary>
    /// Values of IWebView.ContentFilterLevel that the surf checks compare with (0 = no filtering).
    /// </summary>
    public static class ContentFilterLevel
    {
        public const int NoFilter = 0;
    }
}
