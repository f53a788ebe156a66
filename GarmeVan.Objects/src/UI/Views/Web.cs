/*
 * Exposes web view operations to a script object model, where views are referred to by integer ID.
 * Views are created as Chromium views through a factory resolved from a Unity container and added
 * to that container's resource manager under their ID. Later calls look the view up by ID in the
 * injected resource manager and do nothing, or return a fixed default, when the lookup yields
 * null. Each register method subscribes one delegate to a view event and records it, with a
 * matching unsubscribe action, in one of eleven ViewListeners sets. When the event fires, the
 * delegate routes the event data through that set's Call into the object model's InvokeCallback.
 * The content filter level chosen in the constructor caps the level given to new views and to
 * setFilterContent.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.Objects.UI.Views {

/// <summary>
///     Creates views and handles events in the contexts of views.
/// </summary>
public class Web : IWeb, IDisposable {
	#region Constructor

	/// <summary>
	/// Stores the injected services; siteCoach and surfArea are only consulted here to fix the
	/// content filter level for this object's lifetime.
	/// </summary>
	public Web (IUnityContainer container, IDebugConsoleOutput debug, IUniqueID uniqueID, IObjectModel objectModel, IObjectModelJSEngine currentObjectModelJSEngine, IResourceManager viewManager, IDialogs dialogs, ISiteCoach siteCoach, ISurfArea surfArea, IGarmeVanLegacy skLegacy, ISystemDialogs systemDialogs, IGarmeVanLegacyBrowserWindow legacyBrowserWindows) {
		this.debug = debug;
		this.container = container;
		this.currentObjectModelWebView = currentObjectModelJSEngine;
		this.uniqueID = uniqueID;
		this.legacyDialogs = dialogs;
		this.viewManager = viewManager;
		this.objectModel = objectModel;
		this.systemDialogs = systemDialogs;
		this.legacyBrowserWindows = legacyBrowserWindows;

		// The first service reporting CanFilter decides the level, so when both can filter the
		// result is 2, and when neither can it is 0.
		if (siteCoach.CanFilter) {
			this.contentFilterLevel = 2;
		} else if (surfArea.CanFilter) {
			this.contentFilterLevel = 1;
		} else {
			this.contentFilterLevel = 0;
		}
	}

	#endregion Constructor

	#region IWeb Implementation

	#region Events

	#region Events - Listener related

	/// <summary>
	/// Returns without registering when the view is not found. The delegate closes over webViewId
	/// and hands Call a function that, given a callback ID, invokes the object model callback with
	/// the job name and the PDF flag.
	/// </summary>
	public void registerPrintRequestListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<PrintRequestArgs> callback = args =>
											printRequestListener.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, args.JobName, args.IsPDF));

		// The removal action captures the same delegate instance that is subscribed below; a
		// freshly written lambda would not compare equal, and -= would leave the handler attached.
		printRequestListener.Add(webViewId, handle, () => webView.PrintRequest -= callback);
		webView.PrintRequest += callback;
	}

	/// <summary>
	/// Forwards the popup view ID, target URL and creation parameters to the script callback; the
	/// window handle from the event is not passed on.
	/// </summary>
	public void registerPopupViewCreatedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<int, int, string, JObject> callback = (popupViewId, windowHandle, targetUrl, createParams) =>
													 popupCreatedListener.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, popupViewId, targetUrl, createParams));

		popupCreatedListener.Add(webViewId, handle, () => webView.PopupViewCreated -= callback);
		webView.PopupViewCreated += callback;
	}

	/// <summary>
	/// Both fullscreen flags are forwarded in the order the event supplies them.
	/// </summary>
	public void registerFullscreenChangedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<bool, bool> callback = (arg0, arg1) =>
										fullscreenChangedListener.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, arg0, arg1));

		fullscreenChangedListener.Add(webViewId, handle, () => webView.FullscreenChanged -= callback);
		webView.FullscreenChanged += callback;
	}

	/// <summary>
	/// The favicon URL array is passed to the callback as one argument.
	/// </summary>
	public void registerPageFaviconChangeListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<string[]> callback = args =>
									pageFaviconChangeListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, args));

		pageFaviconChangeListeners.Add(webViewId, handle, () => webView.PageFaviconChange -= callback);
		webView.PageFaviconChange += callback;
	}

	public void registerAddressChangedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<string> callback = args =>
									addressChangedListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, args));

		addressChangedListeners.Add(webViewId, handle, () => webView.AddressChanged -= callback);
		webView.AddressChanged += callback;
	}

	/// <summary>
	/// Flags reach the callback in the order IsLoading, CanGoBack, CanGoForward.
	/// </summary>
	public void registerLoadingStateChangeListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<LoadingStateChangeArgs> callback = args =>
												  loadingStateChangeListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, args.IsLoading, args.CanGoBack, args.CanGoForward));

		loadingStateChangeListeners.Add(webViewId, handle, () => webView.LoadingStateChange -= callback);
		webView.LoadingStateChange += callback;
	}

	public void registerPageStartedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<PageLoadArgs> callback = loadArgs =>
										pageStartedListeners.Call(webViewId, (webViewID, callbackId) => {
																	  var url = loadArgs.Uri != null ? WebUtility.UrlDecode(loadArgs.Uri.ToString()) : "";
																	  currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, url, loadArgs.IsMainFrame);
									  });

		pageStartedListeners.Add(webViewId, handle, () => webView.PageLoading -= callback);
		webView.PageLoading += callback;
	}

	/// <summary>
	/// The unload callback is invoked with no arguments besides its callback ID.
	/// </summary>
	public void registerPageUnloadedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action callback = () =>
						  pageUnloadedListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId));

		pageUnloadedListeners.Add(webViewId, handle, () => webView.PageUnloaded -= callback);
		webView.PageUnloaded += callback;
	}

	/// <summary>
	/// The failed URL is decoded the same way as for page start and finish and is passed along with
	/// the error code.
	/// </summary>
	public void registerErrorListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<PageErrorArgs> callback = args =>
										 pageErrorListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, args.Uri != null ? WebUtility.UrlDecode(args.Uri.ToString()) : "", args.ErrorCode));

		pageErrorListeners.Add(webViewId, handle, () => webView.PageError -= callback);
		webView.PageError += callback;
	}

	/// <summary>
	/// Hooks the view's PageLoaded event and passes the decoded URL and main-frame flag, like the
	/// page-started listener.
	/// </summary>
	public void registerPageFinishedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<PageLoadArgs> callback = loadArgs =>
										pageFinishedListeners.Call(webViewId, (webViewID, callbackId) => {
																	   var url = loadArgs.Uri != null ? WebUtility.UrlDecode(loadArgs.Uri.ToString()) : "";
																	   currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, url, loadArgs.IsMainFrame);
									   });

		pageFinishedListeners.Add(webViewId, handle, () => webView.PageLoaded -= callback);
		webView.PageLoaded += callback;
	}

	public void registerPageTitleChangedListener(int handle, int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		Action<string> callback = title =>
								  pageTitleChangedListeners.Call(webViewId, (webViewID, callbackId) => currentObjectModelWebView.ObjectModel.InvokeCallback(callbackId, title));

		pageTitleChangedListeners.Add(webViewId, handle, () => webView.PageTitleChanged -= callback);
		webView.PageTitleChanged += callback;
	}

	#endregion Events - Listener related

	#endregion Events

	#region Functions

	/// <summary>
	/// Builds a view in the root container returned by GetContainer(-1), passing null creation
	/// parameters to the factory, and returns the new view's ID.
	/// </summary>
	public int create(string name, int ownerViewId) {
		IObjectModelWebView createdWebView = null;
		var container = GetContainer(-1);
		createdWebView = container.Resolve<IObjectModelWebViewFactory>().Create(BrowserType.Chromium, null);

		// Add to Resource Manager
		var newID = createdWebView.ID;
		// The resource manager comes from the chosen container. The Disposed handler captures that
		// same local instance, so the ID is removed from the manager that received it.
		if (container.IsRegistered<IResourceManager>()) {
			var viewManager = container.Resolve<IResourceManager>();
			viewManager.Add(newID, createdWebView);

			// Remove from Resource Manager when disposed
			createdWebView.Disposed += () => viewManager.Remove(newID);
		}

		return newID;
	}

	/// <summary>
	/// Delegates with enableCustomView set to false.
	/// </summary>
	public int create(string name, bool privateBrowsing, bool isClosable, string browserEngine, int ownerViewId) {
		return create(name, privateBrowsing, isClosable, browserEngine, ownerViewId, false);
	}

	/// <summary>
	/// Fills in defaults: position 0,0, size 1024x768, no navigation logging, no start URL,
	/// rendering allowed and visible.
	/// </summary>
	public int create(string name, bool privateBrowsing, bool isClosable, string browserEngine, int ownerViewId, bool enableCustomView) {
		// Create
		return create(name, privateBrowsing, isClosable, browserEngine,
					  0, 0, 1024, 768, false, null, true, true, ownerViewId);
	}

	/// <summary>
	/// Returns -1 when the owner view ID does not resolve to a view with a container, or when the
	/// factory returns null. ParentId is the current script engine's ID, or -1 without one. New
	/// views are kept out of the taskbar and get the class's filter cap.
	/// </summary>
	private int create(string name, bool privateBrowsing, bool isClosable, string browserEngine, int left, int top, int width, int height,
					   bool logNavigation, string url, bool allowRendering, bool isVisible, int ownerViewId) {
		var container = GetContainer(ownerViewId);
		if (container == null) return -1;
		IObjectModelWebView createdWebView = null;
		var webViewFactory = container.Resolve<IObjectModelWebViewFactory>();
		var createParams = new WebViewCreationParams {
														 Name = name,
														 ShowInTaskbar = false,
														 Closable = isClosable,
														 Left = left,
														 Top = top,
														 Width = width,
														 Height = height,
														 LogNavigation = logNavigation,
														 Url = url,
														 AllowRendering = allowRendering,
														 ParentId = currentObjectModelWebView == null ? -1 : currentObjectModelWebView.ID,
														 IsVisible = isVisible,
														 ContentFilterLevel = contentFilterLevel,
														 IsIncognito = privateBrowsing
													 };

		createdWebView = webViewFactory.Create(BrowserType.Chromium, createParams);

		if (createdWebView == null) return -1;

		this.container.Resolve<Objects.Contracts.IView>();

		// Add to Resource Manager
		var newID = createdWebView.ID;
		// Without an IResourceManager registration in this container, the ID is still returned but
		// the view is not added to any manager here.
		if (container.IsRegistered<IResourceManager>()) {
			var viewManager = container.Resolve<IResourceManager>();
			viewManager.Add(newID, createdWebView);

			// Remove from Resource Manager when disposed
			createdWebView.Disposed += () => viewManager.Remove(newID);
		}

		return newID;
	}

	/// <summary>
	/// A missing key yields defaultValue. A present key is converted with ToObject&lt;T&gt;, which
	/// throws when the token cannot be converted to T.
	/// </summary>
	private T GetValue<T>(JObject parameter, string name, T defaultValue = default(T)) {
		if (!parameter.TryGetValue(name, out var value))
			return defaultValue;

		return value.ToObject<T>();
	}

	public void navigate(int webViewID, string url, bool logNavigation = true) {
		if (viewManager.Get(webViewID) is IWebView webView) {
			if (Uri.TryCreate(url, UriKind.Absolute, out var newUrl))
				webView.LoadUrl(newUrl, logNavigation);
			else
				webView.LoadUrl(new Uri("http://" + url), logNavigation);
		}
	}

	/// <summary>
	/// Always logs navigation, because navigate's logNavigation default is true.
	/// </summary>
	public void setUrl(int webViewID, string url) {
		navigate(webViewID, url);
	}

	/// <summary>
	/// "about:blank" stands in for the URL of a view that is not found.
	/// </summary>
	public string getUrl(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		return webView == null ? "about:blank" : webView.CurrentUrl;
	}

	/// <summary>
	/// A missing view reports false.
	/// </summary>
	public bool canGoBack(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		return webView != null && webView.CanGoBack();
	}

	/// <summary>
	/// This and the following navigation, history and interaction wrappers do nothing when the view
	/// is not found.
	/// </summary>
	public void back(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.Back();
	}

	public void forward(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.Forward();
	}

	public bool canGoForward(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		return webView != null && webView.CanGoForward();
	}

	public void navigateHistory(int webViewID, int offset) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.NavigateHistory(offset);
	}

	public void navigateToString(int webViewID, string html) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.LoadString(html);
	}

	public void reload(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.Reload();
	}

	public void stop(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.Stop();
	}

	public void clearHistory(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.ClearHistory();
	}

	public void enableInteraction(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.EnableInteraction();
	}

	public void disableInteraction(int webViewID) {
		var webView = (IWebView) viewManager.Get(webViewID);
		webView?.DisableInteraction();
	}

	public void setZoom(int webViewId, float zoom) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.Zoom = zoom;
	}

	/// <summary>
	/// A missing view reports a zoom of 1.0.
	/// </summary>
	public float getZoom(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.Zoom ?? 1.0f;
	}

	/// <summary>
	/// The integer is cast straight to the enum; C# enum casts accept any int without range
	/// checking. A missing view reads back as 0.
	/// </summary>
	public void setPopupHandlingMode(int webViewId, int popupHandlingMode) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.PopupHandlingMode = (PopupHandlingMode) popupHandlingMode;
	}

	public int getPopupHandlingMode(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView == null ? 0 : (int) webView.PopupHandlingMode;
	}

	public void setAllowContextMenu(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.AllowContextMenu = value;
	}

	/// <summary>
	/// This and the neighbouring boolean getters report true for a missing view.
	/// </summary>
	public bool getAllowContextMenu(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.AllowContextMenu ?? true;
	}

	public void setShowBorder(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.HasBorder = value;
	}

	public bool getShowBorder(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.HasBorder ?? true;
	}

	public void setAllowPrinting(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.AllowPrinting = value;
	}

	public bool getAllowPrinting(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.AllowPrinting ?? true;
	}

	public void setCanDisplayPdfPrintButton(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.CanDisplayPdfPrintButton = value;
	}

	public bool getCanDisplayPdfPrintButton(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.CanDisplayPdfPrintButton ?? true;
	}

	public void setLogNavigation(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.LogNavigation = value;
	}

	public bool getLogNavigation(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.LogNavigation ?? true;
	}

	/// <summary>
	/// true applies the class cap rather than a caller-chosen level. With a cap of 1, true sets 1
	/// and false sets 0; with a cap of 0, both set 0.
	/// </summary>
	public void setFilterContent(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.ContentFilterLevel = value ? contentFilterLevel : 0;
	}

	/// <summary>
	/// Locates the view by its top-left corner only. The result is -1 when the view is missing or
	/// the corner lies on no screen, for example at Left -10 with a single screen starting at x 0.
	/// </summary>
	public int getScreenNumber(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return -1;

		var point = new Point(webView.Left, webView.Top);
		return getScreenFromPoint(point)?.Item1 ?? -1;
	}

	/// <summary>
	/// Reports the Primary flag of the screen holding the top-left corner, and false when the view
	/// is missing or no screen holds the corner.
	/// </summary>
	public bool getIsMainScreen(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return false;

		var point = new Point(webView.Left, webView.Top);
		return getScreenFromPoint(point)?.Item2.Primary ?? false;
	}

	/// <summary>
	/// The number is the screen's index in Screen.AllScreens order. Bounds are half-open, left and
	/// top inclusive, right and bottom exclusive. With screens at 0..1920 and 1920..3840, the point
	/// (1920, 0) belongs to index 1. Returns null when no screen contains the point.
	/// </summary>
	private Tuple<int, Screen> getScreenFromPoint(Point point) {
		var screenNumber = 0;

		foreach (var screen in Screen.AllScreens) {
			var bounds = screen.Bounds;

			if (point.X >= bounds.Left && point.Y >= bounds.Top && point.X < bounds.Right && point.Y < bounds.Bottom) return new Tuple<int, Screen>(screenNumber, screen);

			screenNumber++;
		}

		return null;
	}

	/// <summary>
	/// For a missing view, webView?.ContentFilterLevel is a null int?, and null != 0 evaluates to
	/// true, so this returns true.
	/// </summary>
	public bool getFilterContent(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.ContentFilterLevel != 0;
	}

	public void setShowInTaskbar(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.ShowInTaskbar = value;
	}

	public bool getShowInTaskbar(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.ShowInTaskbar ?? true;
	}

	/// <summary>
	/// A missing view yields an empty title.
	/// </summary>
	public string getPageTitle(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView == null ? string.Empty : webView.PageTitle;
	}

	/// <summary>
	/// Missing views yield an empty array instead of null.
	/// </summary>
	public string[] getPageFavIcons(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView == null ? new string[0] : webView.PageFavIcons;
	}

	public string[] getUrlWhitelistFilters(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView == null ? new string[0] : webView.UrlWhitelistFilters;
	}

	public void setUrlWhitelistFilters(int webViewId, string[] urlWhitelistFilters) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		webView.UrlWhitelistFilters = urlWhitelistFilters;
	}

	/// <summary>
	/// Returns null when the view is missing or has no definition; otherwise returns the JSON text
	/// of the definition.
	/// </summary>
	public string getInterfaceDefinition(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView == null || webView.InterfaceDefinition == null ? null : webView.InterfaceDefinition.ToString();
	}

	public void print(int webViewId, string jobName) {
		var webView = (IWebView) viewManager.Get(webViewId);

		webView?.SendPrintRequest(jobName);
	}

	/// <summary>
	/// Acts on the view of the current script engine, using ID 0 when there is none. The definition
	/// is stored on that view and then registered with its parent view, or with the view itself
	/// when the parent is not found.
	/// </summary>
	public void registerInterface(JObject interfaceDefinition) {
		var webView = (IWebView) viewManager.Get(currentObjectModelWebView == null ? 0 : currentObjectModelWebView.ID);
		if (webView == null) return;
		var parentWebView = (IWebView) viewManager.Get(webView.Parent);
		if (parentWebView == null) parentWebView = webView;

		webView.InterfaceDefinition = interfaceDefinition;
		parentWebView.RegisterInterface(webView.ID, JObject.FromObject(interfaceDefinition));
	}

	/// <summary>
	/// The caller ID sent to the view is the current script engine's ID, or 0. Arguments travel as
	/// JSON text, so a null arguments array throws NullReferenceException.
	/// </summary>
	public void callInterfaceFunction(int webViewId, string functionName, JArray arguments) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;

		webView.CallInterfaceFunction(currentObjectModelWebView == null ? 0 : currentObjectModelWebView.ID, functionName, arguments.ToString());
	}

	public void displayError(int webViewId, string failedUrl, int errorCode) {
		var webView = (IWebView) viewManager.Get(webViewId);
		webView?.DisplayError(failedUrl, errorCode);
	}

	public void startFullscreen(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		webView?.StartFullscreen();
	}

	public void exitFullscreen(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		webView?.ExitFullscreen();
	}

	public void setNonClientArea(int webViewId, int type, int x, int y, int width, int height) {
		var webView = (IWebView) viewManager.Get(webViewId);
		webView?.SetNonClientArea(type, x, y, width, height);
	}

	/// <summary>
	/// getIsBrowsable below is the one boolean getter that reports false for a missing view.
	/// </summary>
	public void setIsBrowsable(int webViewId, bool value) {
		var webView = (IWebView) viewManager.Get(webViewId);
		if (webView == null) return;
		webView.IsBrowsable = value;
	}

	public bool getIsBrowsable(int webViewId) {
		var webView = (IWebView) viewManager.Get(webViewId);
		return webView?.IsBrowsable ?? false;
	}

	/// <summary>
	/// Counts only browsable web views plus open legacy browser windows against the limit. For
	/// example, with a limit of 5, 3 browsable views and 2 legacy windows give 5, so this returns
	/// false and shows the max-windows dialog if asked. Non-browsable views never count.
	/// </summary>
	public bool canOpenBrowsableWebView(bool displayFailedDialog) {
		if (viewManager.GetAll<IWebView>().Count(w => w.IsBrowsable) + legacyBrowserWindows.NumberOfOpenedBrowserWindows >= legacyDialogs.MaxAllowedWindows) {
			if (displayFailedDialog) systemDialogs.DisplayDialog(DialogType.MaxWindowsDialog, null, true);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Uses the class's injected container (-2) and the view ID supplied by the caller. The popup
	/// inherits its creator's filter level, or 0 when the creator is not found, and is always
	/// logged and browsable.
	/// </summary>
	public void OnPopupViewCreated(int creatorId, int viewId, int windowHandle, string targetUrl, JObject createParams) {
		// Global Container
		var container = GetContainer(-2);

		var webView = (IWebView) this.viewManager.Get(creatorId);

		var webViewFactory = container.Resolve<IObjectModelWebViewFactory>();
		var creationParams = new WebViewCreationParams {
														   ViewId = viewId,
														   WindowHandle = windowHandle,
														   LogNavigation = true,
														   IsBrowsable = true,
														   ContentFilterLevel = webView == null ? 0 : webView.ContentFilterLevel
													   };

		// Size and position are copied only from integer tokens. "width": 800 is used, while
		// "width": "800" or 800.5 is ignored and leaves the factory's value. A null createParams
		// throws.
		if (createParams["width"] != null && createParams["width"].Type == JTokenType.Integer) creationParams.Width = (int) createParams["width"];
		if (createParams["height"] != null && createParams["height"].Type == JTokenType.Integer) creationParams.Height = (int) createParams["height"];
		if (createParams["x"] != null && createParams["x"].Type == JTokenType.Integer) creationParams.Left = (int) createParams["x"];
		if (createParams["y"] != null && createParams["y"].Type == JTokenType.Integer) creationParams.Top = (int) createParams["y"];

		var createdWebView = webViewFactory.Create(BrowserType.Chromium, creationParams);

		// Resolved without an IsRegistered check, so the injected container must have an
		// IResourceManager mapping, or Resolve fails.
		var viewManager = container.Resolve<IResourceManager>();
		viewManager.Add(viewId, createdWebView);
		createdWebView.Disposed += () => viewManager.Remove(viewId);
	}

	/// <summary>
	///     The container maps to the view. Each view has its own container where resources are registered (scoped to this
	///     container).
	///     1. Container of the own view [viewId] or [-1]
	///     2. Default container of the creator [creatorId] or [-1]
	///     New windows are created in the container of the creator.
	///     <param name="viewId">
	///         -2 = Global Container<br />
	///         -1 = Container of the view resource manager
	///     </param>
	/// </summary>
	private IUnityContainer GetContainer(int viewId) {
		// Global container
		if (viewId == -2) return container;

		// Get default owner container or global container
		if (viewId == -1) {
			// Walks the Parent chain to the root. For a view container whose parent is a child of
			// the root, the loop steps twice and returns the root.
			var me = container;
			while (me.Parent != null)
				me = me.Parent;

			return me;
		}

		// Get container from webview
		var webView = (IWebView) viewManager.Get(viewId);
		// A view that is not found gives null, which the private create overload turns into -1.
		return webView?.Container;
	}

	#endregion Functions

	#region Dispose

	#endregion Dispose

	/// <summary>
	/// Empties each of the eleven listener sets; views and resource manager entries are not touched
	/// here.
	/// </summary>
	public void Dispose() {
		this.pageUnloadedListeners.Clear();
		this.pageFinishedListeners.Clear();
		this.pageStartedListeners.Clear();
		this.pageErrorListeners.Clear();
		this.pageTitleChangedListeners.Clear();
		this.pageFaviconChangeListeners.Clear();
		this.loadingStateChangeListeners.Clear();
		this.fullscreenChangedListener.Clear();
		this.popupCreatedListener.Clear();
		this.printRequestListener.Clear();
		this.addressChangedListeners.Clear();
	}

	/// <summary>
	/// Search calls are forwarded only when the view is found.
	/// </summary>
	public void search(int viewId, string searchTerm, bool matchCase, bool forward) {
		var webView = (IWebView) viewManager.Get(viewId);

		webView?.Search(searchTerm, matchCase, forward);
	}

	public void stopSearch(int viewId) {
		var webView = (IWebView) viewManager.Get(viewId);

		webView?.StopSearch();
	}

	public void displaySearchDialog(int viewId) {
		var webView = (IWebView) viewManager.Get(viewId);

		webView?.DisplaySearchDialog();
	}

	#endregion IWeb Implementation

	#region Fields

	private readonly IObjectModel objectModel;
	private readonly IUniqueID uniqueID;
	private readonly IUnityContainer container;
	/// <summary>
	/// The script engine whose ID serves as ParentId and caller ID, and whose ObjectModel receives
	/// every listener callback; it may be null.
	/// </summary>
	private readonly IObjectModelJSEngine currentObjectModelWebView;
	/// <summary>
	/// Used for every lookup by ID. Created views are added to the manager resolved from their
	/// container, which this object does not assume is the same instance.
	/// </summary>
	private IResourceManager viewManager;
	private readonly IDebugConsoleOutput debug;
	/// <summary>
	/// Each set receives a view ID, a handle and an unsubscribe action through Add; the register
	/// methods fill these sets.
	/// </summary>
	private ViewListeners pageUnloadedListeners = new ViewListeners();
	private ViewListeners pageFinishedListeners = new ViewListeners();
	private ViewListeners pageStartedListeners = new ViewListeners();
	private ViewListeners pageErrorListeners = new ViewListeners();
	private ViewListeners pageTitleChangedListeners = new ViewListeners();
	private ViewListeners pageFaviconChangeListeners = new ViewListeners();
	private ViewListeners loadingStateChangeListeners = new ViewListeners();
	private ViewListeners fullscreenChangedListener = new ViewListeners();
	private ViewListeners popupCreatedListener = new ViewListeners();
	private ViewListeners printRequestListener = new ViewListeners();
	private ViewListeners addressChangedListeners = new ViewListeners();
	private readonly IDialogs legacyDialogs;
	/// <summary>
	/// 0, 1 or 2, fixed in the constructor and used as the ceiling for new views and
	/// setFilterContent.
	/// </summary>
	private readonly int contentFilterLevel;
	private readonly ISystemDialogs systemDialogs;
	private readonly IGarmeVanLegacyBrowserWindow legacyBrowserWindows;

	#endregion Fields
}

}
