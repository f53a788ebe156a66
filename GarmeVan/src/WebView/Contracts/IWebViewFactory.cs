using System;
using GarmeVan.Core.Contracts.Printing;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts.Cache;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Contracts
{
    public enum BrowserType
    {
        InternetExplorer=0,
        Popup=1,
        WinRTWebView=2,
        Chromium=3
    }
    
    public interface IWebViewFactory:IDisposable
    {
        IWebView Create(BrowserType type, WebViewCreationParams parameters);
    }

    public enum PopupHandlingMode
    {
        DontOpen=0,
        OpenInCurrentView=1,
        OpenAsNewPopup=2
    }

    public interface IWebView:IViewResource
    {
        IUnityContainer Container { get; }

        void InitView();

        void LoadUrl(string frameId, Uri uri, bool logNavigation);

        void LoadUrl(Uri uri, bool logNavigation);

        void LoadString(string html);

        int ID { get; }

        string CurrentUrl { get; }
        
        float Zoom { get; set; }
        
        PopupHandlingMode PopupHandlingMode { get; set; }
        
        bool AllowContextMenu { get; set; }
        
        bool HasBorder { get; set; }
        
        bool IsBrowsable { get; set; }
        
        JObject InterfaceDefinition { get; set; }
        
        IntPtr WindowHandle { get; }
        
        bool IgnoreNextNavigationLog { get; set; }

        Action Loaded { get; set; }
        Action Ready { get; set; }

        Action<PageLoadArgs> PageLoading { get; set; }
        Action<PageLoadArgs> PageLoaded { get; set; }

        Action<PrintRequestArgs> PrintRequest { get; set; }
        
        Action PageUnloaded { get; set; }
        
        Action<string> PageTitleChanged { get; set; }

        Action<string[]> PageFaviconChange { get; set; }
        
        Action<string> AddressChanged { get; set; }
        
        Action<PageErrorArgs> PageError { get; set; }
        
        Action<Uri> NewWindow { get; set; }
        
        Action ViewClosed { get; set; }

        /// <summary>
        /// Called when the loading state of the webpage changes.
        /// </summary>
        Action<LoadingStateChangeArgs> LoadingStateChange { get; set; }

        Action Disposed { get; set; }

        Action<bool, bool> FullscreenChanged { get; set; }

        Action<int, int, string, JObject> PopupViewCreated { get; set; }

        bool CanGoBack();
        void Back();
        void Forward();
        bool CanGoForward();
        void NavigateHistory(int offset);
        void Reload();
        void ClearHistory();

        bool AllowPrinting { get; set; }

        /// <summary>
        /// Debug option for development to log all navigation information in GarmeVan.log
        /// </summary>
        bool LogNavigation { get; set; }

        /// <summary>
        /// You can set the URL Filter levels:
        /// 0: No filters active.
        /// 1: Advanced ad and tracker blocking.
        /// 2: Activate URL filtering, use a comprehensive filter set to avoid potentially unwanted content. Advertisements and other unwanted content is blocked.
        /// 3: Use ADULT filter list that blocks pornography in addition to other undesired content.
        /// </summary>
        int ContentFilterLevel { get; set; }

        string PageTitle { get;  }

        string[] PageFavIcons { get; }

        /// <summary>
        /// Whether the view can serve print-to-PDF printing for its content. This is the default.
        /// If printing is disabled by view, only a well-formed CustomPrinter can be used with Print(). A null Custom printer will have no effect, nothing will be printed. 
        /// </summary>
        bool CanDisplayPdfPrintButton { get; set; }

        /// <summary>
        /// An array of filters used for url filtering.
        /// IWebView.ContentFilterLevel must be set for this setting to have any effect.
        /// Example: "*.domain.com, *.another-domain.com?page=true"
        /// </summary>
        string[] UrlWhitelistFilters { get; set; }
        
        /// <summary>
        /// Stops the page load.
        /// </summary>
        void Stop();

        /// <summary>
        /// Connect the web page to the rpc interface, needed for callbacks
        /// </summary>
        void RegisterInterface(int interfaceProviderId, JObject interfaceDefinition);

        void CallInterfaceFunction(int calleeId, string functionName, string arguments);

        void InvokeCallbacks(int[] ids, JArray parameters);

        void DisplayError(string failedUrl, int errorCode);

        void Print(string jobName, IPrinter printer, PrintSettings settings);

        void SendPrintRequest(string jobName);

        void StartFullscreen();

        void ExitFullscreen();

        void SetNonClientArea(int type, int x, int y, int width, int height);

        void FirePageError(PageErrorArgs args);

        void EnableInteraction();

        void DisableInteraction();

        void Search(string searchTerm, bool matchCase, bool forward);

        void StopSearch();

        void DisplaySearchDialog();
    }

    public struct PageErrorArgs
    {
        public string Uri;
        public int ErrorCode;
    }

    public struct LoadingStateChangeArgs
    {
        public bool IsLoading;
        public bool CanGoBack;
        public bool CanGoForward;
    }
    public struct PageLoadArgs
    {
        public string Uri;
        public bool IsMainFrame;
    }
    public struct PrintRequestArgs
    {
        public bool IsPDF;
        public string JobName;
    }

}
