/*
 * Wraps one inner IWebView, built by the injected factory, and exposes it to the object model.
 * Almost every property and method passes straight through to the inner view. Its events are
 * raised again through this class's own events and callback properties. The constructor wires
 * everything in a fixed order and hooks the inner view's ViewClosed to Dispose, so closing the
 * view tears this wrapper down. When a page unloads, the child container and dispatcher are
 * rebuilt before listeners hear of it. A new popup is reported to the IWeb object before local
 * subscribers.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts.Printing;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.WebView.Contracts;
using System;

namespace GarmeVan.ObjectModelJSEngine
{
  /// <summary>
  /// The inner view is the only source of ID, geometry and window state; this class keeps just the
  /// callback properties, the creation parameters and a pending start URL.
  /// </summary>
  public class ObjectModelWebView : ObjectModelJSEngine, IObjectModelWebView, IObjectModelJSEngine, IWebView, GarmeVan.Objects.Contracts.IViewResource, IDisposable
  {
    /// <summary>
    /// Assigned only in the constructor; every pass-through member uses it directly.
    /// </summary>
    private IWebView webView;
    private BrowserType browserType;
    /// <summary>
    /// Makes base.Dispose run once, even though both ViewClosed and outside callers can reach
    /// Dispose.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Start URL and its logging flag, saved by LoadUrl when there is no inner view and cleared
    /// when LoadUrl navigates directly.
    /// </summary>
    private Uri startUrl;
    private bool shouldLogStartUrl;
    /// <summary>
    /// Holds null when the caller passed EmptyWebViewCreationParams, which the factory puts in
    /// place of a null argument.
    /// </summary>
    private WebViewCreationParams parameters;

    /// <summary>
    /// These five are real events, so several listeners can subscribe. The other notifications are
    /// settable Action properties that hold whatever delegate was last assigned.
    /// </summary>
    public event Action ViewLoaded;

    public event Action GotFocus;

    public event Action Closed;

    public event Action Activated;

    public event Action Deactivated;

    public ObjectModelWebView(IUnityContainer unityContainer, BrowserType browserType, WebViewCreationParams parameters, IWebViewFactory factory, GarmeVan.Core.Contracts.IGarmeVanLegacy garmeVanLegacy)
      : base(unityContainer, garmeVanLegacy)
    {
      this.browserType = browserType;
      // The empty marker becomes null only in the field; the inner view is still built from the
      // original object. For example, the factory's Create(type, null) leaves this field null
      // while the inner factory receives an EmptyWebViewCreationParams instance.
      this.parameters = parameters is EmptyWebViewCreationParams ? null : parameters;
      this.webView = factory.Create(browserType, parameters);
      // The handlers read Loaded and Ready when the inner view fires, so callbacks assigned after
      // construction are still called.
      this.webView.Loaded += new Action(this.WebBrowser_Loaded);
      this.webView.Ready += new Action(this.WebBrowser_Ready);
      // When the inner view reports ViewClosed, this wrapper disposes itself, and Dispose in turn
      // calls the inner view's Dispose.
      this.webView.ViewClosed += new Action(this.WebBrowser_ViewClosed);
      // The order is fixed: first the child container and dispatcher are created, then Init
      // receives the inner view as the IJavaScriptEngine, and only then does InitView run.
      this.CreateChildContainerAndDispatcher();
      this.Init((IJavaScriptEngine) this.webView);
      this.webView.InitView();
      // Page and window events are subscribed only after InitView returns, so anything the inner
      // view raises during InitView is not forwarded.
      this.webView.PageLoading += new Action<PageLoadArgs>(this.WebBrowser_PageLoading);
      this.webView.PageError += new Action<PageErrorArgs>(this.WebBrowser_PageError);
      this.webView.PageLoaded += new Action<PageLoadArgs>(this.WebBrowser_PageLoaded);
      this.webView.PageUnloaded += new Action(this.WebBrowser_PageUnloaded);
      this.webView.PageTitleChanged += new Action<string>(this.WebBrowser_PageTitleChanged);
      this.webView.PageFaviconChange += new Action<string[]>(this.WebBrowser_PageFaviconChange);
      this.webView.AddressChanged += new Action<string>(this.WebBrowser_AddressChanged);
      this.webView.GotFocus += new Action(this.WebBrowser_GotFocus);
      this.webView.Closed += new Action(this.WebBrowser_Closed);
      this.webView.LoadingStateChange += new Action<LoadingStateChangeArgs>(this.WebBrowser_LoadingStateChange);
      this.webView.FullscreenChanged += new Action<bool, bool>(this.WebBrowser_FullscreenChanged);
      this.webView.Activated += new Action(this.WebBrowser_Activated);
      this.webView.Deactivated += new Action(this.WebBrowser_Deactivated);
      this.webView.PopupViewCreated += new Action<int, int, string, JObject>(this.WebBrowser_PopupViewCreated);
      this.webView.PrintRequest += new Action<PrintRequestArgs>(this.WebBrowser_PrintRequest);
    }

    /// <summary>
    /// Each forwarding handler copies its callback into a local before the null check, so the check
    /// and the call use the same delegate even if the property is reassigned in between. With no
    /// callback set, the notification is dropped.
    /// </summary>
    private void WebBrowser_PrintRequest(PrintRequestArgs args)
    {
      Action<PrintRequestArgs> printRequest = this.PrintRequest;
      if (printRequest == null)
        return;
      printRequest(args);
    }

    private void WebBrowser_PopupViewCreated(int popupViewId, int popupHandle, string targetUrl, JObject createParams)
    {
      // Uses the IWeb registered in the parent container when there is one, and otherwise resolves
      // one from the current container.
      GarmeVan.Objects.Contracts.IWeb web = this.parentUnityContainer.IsRegistered<GarmeVan.Objects.Contracts.IWeb>() ? this.parentUnityContainer.Resolve<GarmeVan.Objects.Contracts.IWeb>() : this.currentUnityContainer.Resolve<GarmeVan.Objects.Contracts.IWeb>();
      // The IWeb object is told first, with this view's ID alongside the popup's values, before
      // the local PopupViewCreated callback runs.
      web.OnPopupViewCreated(this.ID, popupViewId, popupHandle, targetUrl, createParams);
      Action<int, int, string, JObject> popupViewCreated = this.PopupViewCreated;
      if (popupViewCreated == null)
        return;
      popupViewCreated(popupViewId, popupHandle, targetUrl, createParams);
    }

    private void WebBrowser_Activated()
    {
      Action activated = this.Activated;
      if (activated == null)
        return;
      activated();
    }

    private void WebBrowser_Deactivated()
    {
      Action deactivated = this.Deactivated;
      if (deactivated == null)
        return;
      deactivated();
    }

    private void WebBrowser_FullscreenChanged(bool isFullscreen, bool instigatedByEngine)
    {
      Action<bool, bool> fullscreenChanged = this.FullscreenChanged;
      if (fullscreenChanged == null)
        return;
      fullscreenChanged(isFullscreen, instigatedByEngine);
    }

    private void WebBrowser_GotFocus()
    {
      Action gotFocus = this.GotFocus;
      if (gotFocus == null)
        return;
      gotFocus();
    }

    private void WebBrowser_Closed()
    {
      Action closed = this.Closed;
      if (closed == null)
        return;
      closed();
    }

    private void WebBrowser_PageFaviconChange(string[] favIconUrls)
    {
      Action<string[]> pageFaviconChange = this.PageFaviconChange;
      if (pageFaviconChange == null)
        return;
      pageFaviconChange(favIconUrls);
    }

    private void WebBrowser_AddressChanged(string url)
    {
      Action<string> addressChanged = this.AddressChanged;
      if (addressChanged == null)
        return;
      addressChanged(url);
    }

    private void WebBrowser_PageTitleChanged(string title)
    {
      Action<string> pageTitleChanged = this.PageTitleChanged;
      if (pageTitleChanged == null)
        return;
      pageTitleChanged(title);
    }

    private void WebBrowser_PageError(PageErrorArgs errorArgs)
    {
      Action<PageErrorArgs> pageError = this.PageError;
      if (pageError == null)
        return;
      pageError(errorArgs);
    }

    private void WebBrowser_LoadingStateChange(LoadingStateChangeArgs args)
    {
      Action<LoadingStateChangeArgs> loadingStateChange = this.LoadingStateChange;
      if (loadingStateChange == null)
        return;
      loadingStateChange(args);
    }

    private void WebBrowser_PageLoading(PageLoadArgs loadArgs)
    {
      Action<PageLoadArgs> pageLoading = this.PageLoading;
      if (pageLoading == null)
        return;
      pageLoading(loadArgs);
    }

    private void WebBrowser_PageLoaded(PageLoadArgs loadArgs)
    {
      Action<PageLoadArgs> pageLoaded = this.PageLoaded;
      if (pageLoaded == null)
        return;
      pageLoaded(loadArgs);
    }

    private void WebBrowser_ViewClosed() => this.Dispose();

    private void WebBrowser_PageUnloaded()
    {
      // A fresh child container and dispatcher are created before PageUnloaded listeners run, so
      // the listeners run after the rebuild rather than before it.
      this.CreateChildContainerAndDispatcher();
      Action pageUnloaded = this.PageUnloaded;
      if (pageUnloaded == null)
        return;
      pageUnloaded();
    }

    private void WebBrowser_Loaded()
    {
      // Navigates to a URL that LoadUrl deferred, if there is one, before notifying Loaded.
      if (this.startUrl != null)
        this.webView.LoadUrl(this.startUrl, this.shouldLogStartUrl);
      Action loaded = this.Loaded;
      if (loaded == null)
        return;
      loaded();
    }

    private void WebBrowser_Ready()
    {
      Action ready = this.Ready;
      if (ready != null)
        ready();
      // IsViewLoaded is set between the Ready and ViewLoaded notifications, so Ready listeners
      // still read false and ViewLoaded listeners read true.
      this.IsViewLoaded = true;
      Action viewLoaded = this.ViewLoaded;
      if (viewLoaded == null)
        return;
      viewLoaded();
    }

    /// <summary>
    /// With no inner view, the request is only saved in startUrl and shouldLogStartUrl, and frameId
    /// is not kept. Otherwise any saved start URL is discarded and the inner view navigates at
    /// once.
    /// </summary>
    public void LoadUrl(string frameId, Uri url, bool logNavigation)
    {
      if (this.webView == null)
      {
        this.startUrl = url;
        this.shouldLogStartUrl = logNavigation;
      }
      else
      {
        this.startUrl = null;
        this.webView.LoadUrl(frameId, url, logNavigation);
      }
    }

    public void LoadUrl(Uri url, bool logNavigation)
    {
      if (this.webView == null)
      {
        this.startUrl = url;
        this.shouldLogStartUrl = logNavigation;
      }
      else
      {
        this.startUrl = null;
        this.webView.LoadUrl(url, logNavigation);
      }
    }

    public void FirePageError(PageErrorArgs args) => this.webView.FirePageError(args);

    /// <summary>
    /// The ID comes from the inner view; the factory treats -1 as a failed creation.
    /// </summary>
    public override int ID => this.webView.ID;

    public string CurrentUrl => this.webView.CurrentUrl;

    /// <summary>
    /// The inner view is disposed on every call. base.Dispose runs only the first time, because
    /// isDisposed is set before it.
    /// </summary>
    public override void Dispose()
    {
      this.webView.Dispose();
      if (this.isDisposed)
        return;
      this.isDisposed = true;
      base.Dispose();
    }

    public void LoadString(string html) => this.webView.LoadString(html);

    /// <summary>
    /// Kept on this wrapper as a plain property and not passed to the inner view.
    /// </summary>
    public Action<Uri> NewWindow { get; set; }

    /// <summary>
    /// Stored on the inner view rather than here, so the factory's resource-removal handler is
    /// attached to the inner view's Disposed delegate.
    /// </summary>
    public Action Disposed
    {
      get => this.webView.Disposed;
      set => this.webView.Disposed = value;
    }

    public BrowserType BrowserType => this.browserType;

    public IWebView WebView => this.webView;

    /// <summary>
    /// Loaded, Ready and the callback properties further down hold delegates set by consumers; the
    /// handlers above invoke them.
    /// </summary>
    public Action Loaded { get; set; }

    public Action Ready { get; set; }

    public bool ShowInTaskbar
    {
      get => this.webView.ShowInTaskbar;
      set => this.webView.ShowInTaskbar = value;
    }

    public bool IsCloseable
    {
      get => this.webView.IsCloseable;
      set => this.webView.IsCloseable = value;
    }

    public bool HideWhenClose
    {
      get => this.webView.HideWhenClose;
      set => this.webView.HideWhenClose = value;
    }

    public bool IsVisible
    {
      get => this.webView.IsVisible;
      set => this.webView.IsVisible = value;
    }

    public bool HasBorder
    {
      get => this.webView.HasBorder;
      set => this.webView.HasBorder = value;
    }

    public bool IsBrowsable
    {
      get => this.webView.IsBrowsable;
      set => this.webView.IsBrowsable = value;
    }

    /// <summary>
    /// From here on, position, size and z-order members read and write the inner view directly,
    /// with no caching or range checks.
    /// </summary>
    public int Left
    {
      get => this.webView.Left;
      set => this.webView.Left = value;
    }

    public int Top
    {
      get => this.webView.Top;
      set => this.webView.Top = value;
    }

    public int RelativeLeft
    {
      get => this.webView.RelativeLeft;
      set => this.webView.RelativeLeft = value;
    }

    public int RelativeTop
    {
      get => this.webView.RelativeTop;
      set => this.webView.RelativeTop = value;
    }

    public int Width
    {
      get => this.webView.Width;
      set => this.webView.Width = value;
    }

    public int Height
    {
      get => this.webView.Height;
      set => this.webView.Height = value;
    }

    public int ZIndex
    {
      get => this.webView.ZIndex;
      set => this.webView.ZIndex = value;
    }

    public bool TopMost
    {
      get => this.webView.TopMost;
      set => this.webView.TopMost = value;
    }

    public int Parent
    {
      get => this.webView.Parent;
      set => this.webView.Parent = value;
    }

    public JObject InterfaceDefinition
    {
      get => this.webView.InterfaceDefinition;
      set => this.webView.InterfaceDefinition = value;
    }

    public bool CanGoBack() => this.webView.CanGoBack();

    public void Back() => this.webView.Back();

    public void Forward() => this.webView.Forward();

    public bool CanGoForward() => this.webView.CanGoForward();

    public void NavigateHistory(int offset) => this.webView.NavigateHistory(offset);

    public void Reload() => this.webView.Reload();

    public void Stop() => this.webView.Stop();

    public void Close() => this.webView.Close();

    public void ClearHistory() => this.webView.ClearHistory();

    public bool IgnoreNextNavigationLog
    {
      get => this.webView.IgnoreNextNavigationLog;
      set => this.webView.IgnoreNextNavigationLog = value;
    }

    /// <summary>
    /// These callback properties live on this wrapper, not on the inner view. Each is invoked by
    /// the matching WebBrowser_ handler.
    /// </summary>
    public Action<PageErrorArgs> PageError { get; set; }

    public Action<PageLoadArgs> PageLoading { get; set; }

    public Action<PageLoadArgs> PageLoaded { get; set; }

    public Action<PrintRequestArgs> PrintRequest { get; set; }

    public Action<LoadingStateChangeArgs> LoadingStateChange { get; set; }

    public Action<string> PageTitleChanged { get; set; }

    public Action<string[]> PageFaviconChange { get; set; }

    public Action<string> AddressChanged { get; set; }

    public Action PageUnloaded { get; set; }

    /// <summary>
    /// ViewClosed and PreventLayoutUpdates are plain auto-properties kept here and not passed to
    /// the inner view.
    /// </summary>
    public Action ViewClosed { get; set; }

    /// <summary>
    /// Becomes true only in WebBrowser_Ready and is never reset.
    /// </summary>
    public bool IsViewLoaded { get; private set; }

    public Action<bool, bool> FullscreenChanged { get; set; }

    public bool PreventLayoutUpdates { get; set; }

    public Action<int, int, string, JObject> PopupViewCreated { get; set; }

    public float Zoom
    {
      get => this.webView.Zoom;
      set => this.webView.Zoom = value;
    }

    public PopupHandlingMode PopupHandlingMode
    {
      get => this.webView.PopupHandlingMode;
      set => this.webView.PopupHandlingMode = value;
    }

    public bool AllowContextMenu
    {
      get => this.webView.AllowContextMenu;
      set => this.webView.AllowContextMenu = value;
    }

    public void InitView() => this.webView.InitView();

    /// <summary>
    /// The argument goes through JObject.FromObject before it reaches the inner view, rather than
    /// being passed as it is.
    /// </summary>
    public void UpdateViewProperties(JObject viewProperties) => this.webView.UpdateViewProperties(JObject.FromObject(viewProperties));

    public void Search(string searchTerm, bool matchCase, bool forward) => this.webView.Search(searchTerm, matchCase, forward);

    public void DisplaySearchDialog() => this.webView.DisplaySearchDialog();

    public void StopSearch() => this.webView.StopSearch();

    public void Focus() => this.webView.Focus();

    public void Activate() => this.webView.Activate();

    public bool AllowPrinting
    {
      get => this.webView.AllowPrinting;
      set => this.webView.AllowPrinting = value;
    }

    public bool CanDisplayPdfPrintButton
    {
      get => this.webView.CanDisplayPdfPrintButton;
      set => this.webView.CanDisplayPdfPrintButton = value;
    }

    public bool LogNavigation
    {
      get => this.webView.LogNavigation;
      set => this.webView.LogNavigation = value;
    }

    public int ContentFilterLevel
    {
      get => this.webView.ContentFilterLevel;
      set => this.webView.ContentFilterLevel = value;
    }

    public string Title
    {
      get => this.webView.Title;
      set => this.webView.Title = value;
    }

    public bool CanMinimize
    {
      get => this.webView.CanMinimize;
      set => this.webView.CanMinimize = value;
    }

    public bool CanMaximize
    {
      get => this.webView.CanMaximize;
      set => this.webView.CanMaximize = value;
    }

    public void Maximize() => this.webView.Maximize();

    public void Restore() => this.webView.Restore();

    public void BringToFront() => this.webView.BringToFront();

    public void Minimize() => this.webView.Minimize();

    public void SetPosition(int x, int y, bool isRelativePosition) => this.webView.SetPosition(x, y, isRelativePosition);

    public void SetSize(int width, int height) => this.webView.SetSize(width, height);

    public void SetMaxSize(int width, int height) => this.webView.SetMaxSize(width, height);

    public void SetMinSize(int width, int height) => this.webView.SetMinSize(width, height);

    public void SetPositionAndSize(int x, int y, int width, int height, bool isRelativePosition) => this.webView.SetPositionAndSize(x, y, width, height, isRelativePosition);

    public void RegisterInterface(int interfaceProviderId, JObject interfaceDefinition) => this.webView.RegisterInterface(interfaceProviderId, interfaceDefinition);

    public void CallInterfaceFunction(int calleeId, string functionName, string arguments) => this.webView.CallInterfaceFunction(calleeId, functionName, arguments);

    public void InvokeCallbacks(int[] ids, JArray parameters) => this.webView.InvokeCallbacks(ids, parameters);

    public void DisplayError(string failedUrl, int errorCode) => this.webView.DisplayError(failedUrl, errorCode);

    public void SendPrintRequest(string jobName) => this.webView.SendPrintRequest(jobName);

    public void StartFullscreen() => this.webView.StartFullscreen();

    public void ExitFullscreen() => this.webView.ExitFullscreen();

    public void SetNonClientArea(int type, int x, int y, int width, int height) => this.webView.SetNonClientArea(type, x, y, width, height);

    public void Print(string jobName, IPrinter printer, PrintSettings settings) => this.webView.Print(jobName, printer, settings);

    public void EnableInteraction() => this.webView.EnableInteraction();

    public void DisableInteraction() => this.webView.DisableInteraction();

    public IntPtr WindowHandle => this.webView.WindowHandle;

    public string Name
    {
      get => this.webView.Name;
      set => this.webView.Name = value;
    }

    /// <summary>
    /// Exposes the base's currentUnityContainer. PopupViewCreated resolves IWeb from it only when
    /// the parent container has no IWeb registered.
    /// </summary>
    public IUnityContainer Container => this.currentUnityContainer;

    public string PageTitle => this.webView.PageTitle;

    public string[] PageFavIcons => this.webView.PageFavIcons;

    /// <summary>
    /// Whitelist filters and non-client sizes are stored on the inner view and read back from it.
    /// </summary>
    public string[] UrlWhitelistFilters
    {
      get => this.webView.UrlWhitelistFilters;
      set => this.webView.UrlWhitelistFilters = value;
    }

    public int NonClientWidth
    {
      get => this.webView.NonClientWidth;
      set => this.webView.NonClientWidth = value;
    }

    public int NonClientHeight
    {
      get => this.webView.NonClientHeight;
      set => this.webView.NonClientHeight = value;
    }
  }
}
