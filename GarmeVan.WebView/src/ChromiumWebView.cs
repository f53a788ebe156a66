/*
 * Represents one browser view whose real window lives in a separate Chromium process, and forwards
 * properties, navigation, printing and script calls to it as named commands through a message
 * handler. Until a window handle exists, most size, position and flag setters only write to the
 * creation parameters, which are sent as one JSON object when "initialize" creates the window.
 * Once the handle is non-zero, those same members send commands to the process instead.
 * Script-based calls build JavaScript text around a `_garmeVan` page object and send it through
 * ExecuteScript. One lock guards both the search dialog and the URL whitelist.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.Printing;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;
using GarmeVan.WebView.Messages;
using GarmeVan.WebView.Windows;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace GarmeVan.WebView
{
    /// <summary>
    /// Most members choose between local state and a remote command based on IsInitialized, so any
    /// new property should follow that same split.
    /// </summary>
    public class ChromiumWebView : IWebView, IViewResource, IDisposable, IJavaScriptEngine
    {
        /// <summary>
        /// Passed to the SearchDialog so it can show its text.
        /// </summary>
        private readonly IStringTable stringTable;

        private readonly IUnityContainer container;

        /// <summary>
        /// Named "cefProcess" registration, shared by the dispatcher environment and the message
        /// handler so both talk to the same process.
        /// </summary>
        private readonly IProcessStarter cefProcess;

        private readonly IGarmeVanLegacy garmeVanLegacy;

        /// <summary>
        /// Holds pending settings before the window exists. ContentFilterLevel, Parent and Name are
        /// always read from here, even after initialization.
        /// </summary>
        private readonly WebViewCreationParams creationParameters;

        /// <summary>
        /// Supplies the Dispatcher that DisplaySearchDialog posts onto.
        /// </summary>
        private readonly WebViewDispatcherEnvironment webViewDispatcherEnvironment;

        /// <summary>
        /// Owns ViewCommands, the channel every remote command and query goes through. It is
        /// disposed last in Dispose.
        /// </summary>
        private readonly WebViewMessageHandler webViewMessageHandler;
        private readonly Core.Contracts.ILog logger;

        private readonly ICefAppCommands appCommands;

        /// <summary>
        /// Guards Dispose so a second call does nothing.
        /// </summary>
        bool isDisposing;

        /// <summary>
        /// Source of PDF print job ids. It is post-incremented in Print, so the first job gets id
        /// 0.
        /// </summary>
        int nextPdfPrintJobId;

        private readonly NavigationByFrameHandler navigationByFrameHandler;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action ViewLoaded = () => { };

        /// <summary>
        /// Resolves services from the container before building the handlers, since the message
        /// handler receives this instance.
        /// </summary>
        public ChromiumWebView(IUnityContainer container, ICefAppCommands appCommands, WebViewCreationParams parameters)
        {
            stringTable = container.Resolve<IStringTable>();
            this.container = container;
            logger = container.Resolve<Core.Contracts.ILog>();
            this.appCommands = appCommands;
            cefProcess = container.Resolve<IProcessStarter>("cefProcess");
            garmeVanLegacy = container.Resolve<IGarmeVanLegacy>();

            creationParameters = parameters;
            // The dispatcher environment is built before the message handler because the handler
            // takes it as an argument.
            webViewDispatcherEnvironment = new WebViewDispatcherEnvironment(cefProcess);
            webViewMessageHandler = new WebViewMessageHandler(container, this, cefProcess, webViewDispatcherEnvironment);
            ID = parameters.ViewId;
            // A non-zero handle passed in here makes IsInitialized true from the start, so every
            // setter forwards remotely and InitView skips "initialize".
            WindowHandle = (IntPtr)(parameters.WindowHandle);
            LogNavigation = parameters.LogNavigation;
            ContentFilterLevel = parameters.ContentFilterLevel;
            // Seeds the local browsable flag. It is read only once IsInitialized is true.
            isBrowsable = parameters.IsBrowsable;
            // Gets this view and the container, and receives navigation reports through
            // HandleNavigation.
            navigationByFrameHandler = new NavigationByFrameHandler(this, container);
        }

        /// <summary>
        /// Logging is requested unless the last LoadUrl asked to skip it. The flag is then cleared,
        /// so the suppression covers exactly one navigation report. For example, LoadUrl(uri,
        /// false) sets IgnoreNextNavigationLog, the next call here passes false, and any later
        /// navigation passes true again.
        /// </summary>
        public void HandleNavigation(string frameId, bool isMainFrame, string url, bool isExplicitNavigation)
        {
            navigationByFrameHandler.HandleNavigation(frameId, isMainFrame, url, isExplicitNavigation, !IgnoreNextNavigationLog);
            IgnoreNextNavigationLog = false;
        }

        #region IWebView routing

        public int ID { get; private set; }

        public bool LogNavigation { get; set; }

        public int ContentFilterLevel
        {
            // Always read from the creation parameters rather than queried from the process.
            get => creationParameters.ContentFilterLevel;
            set
            {
                // The value is stored locally first, so the getter and a later "initialize" both
                // see it. It is pushed to the process only when a window already exists.
                creationParameters.ContentFilterLevel = value;
                if(IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("contentFilterLevel", value);
            }
        }
        /// <summary>
        /// Set by LoadUrl and cleared by HandleNavigation after one use.
        /// </summary>
        public bool IgnoreNextNavigationLog { get; set; }

        public IntPtr WindowHandle { get; private set; }

        /// <summary>
        /// The whole local-versus-remote split rests on this check. Dispose sets the handle back to
        /// zero, so afterwards members fall back to local values or do nothing.
        /// </summary>
        private bool IsInitialized => WindowHandle != IntPtr.Zero;

        #endregion

        #region Events

        /// <summary>
        /// Called from WebViewReady during InitView. These callback properties hold one delegate
        /// each, so assigning one replaces the previous handler.
        /// </summary>
        public Action Loaded { get; set; }

        public Action Ready { get; set; }

        public Action<PageLoadArgs> PageLoading { get; set; }

        public Action<PageLoadArgs> PageLoaded { get; set; }

        public Action PageUnloaded { get; set; }

        public Action<string> AddressChanged { get; set; }

        public Action<string> PageTitleChanged { get; set; }

        public Action<string[]> PageFaviconChange { get; set; }

        /// <summary>
        /// Raised through FirePageError, which skips the call when nothing is assigned.
        /// </summary>
        public Action<PageErrorArgs> PageError { get; set; }

        public Action<PrintRequestArgs> PrintRequest { get; set; }

        public Action<LoadingStateChangeArgs> LoadingStateChange { get; set; }

        public Action<Uri> NewWindow { get; set; }

        public Action ViewClosed { get; set; }

        public Action<bool, bool> FullscreenChanged { get; set; }

        /// <summary>
        /// Invoked as the final step of Dispose.
        /// </summary>
        public Action Disposed { get; set; }

        public Func<string, string> OnRpcCall { get; set; }

        public Action<int, int, string, JObject> PopupViewCreated { set; get; }

        #endregion

        /// <summary>
        /// The order matters: "closeForced" is sent while the handler still works, then the handle
        /// is cleared so no further remote commands are issued by guarded members. Closed is raised
        /// next, the handler is disposed, and Disposed comes last.
        /// </summary>
        public void Dispose()
        {
            if(isDisposing) return;
            isDisposing = true;
            if(webViewMessageHandler != null)
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("closeForced");
            }
            WindowHandle = IntPtr.Zero;
            FireClosed();
            if(webViewMessageHandler != null)
            {
                webViewMessageHandler.Dispose();
            }
            if(Disposed != null) Disposed();
        }

        public void ExecuteScript(string script)
        {
            // Both newline kinds are replaced with spaces before sending. The scripts built below,
            // including indented JSON from JObject.ToString, therefore travel as a single line and
            // still parse because their statements end in semicolons or braces.
            script = script.Replace("\n", " ").Replace("\r", " ");
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("executeScript", script);
        }

        /// <summary>
        /// Copies every creation setting into the JSON that "initialize" receives. A setting added
        /// to the creation parameters must be added here too, or the new window will not get it.
        /// </summary>
        private JObject GenerateJSONViewInitializationParameters()
        {
            JObject viewInitializationParameters = new JObject();
            viewInitializationParameters["width"] = creationParameters.Width;
            viewInitializationParameters["height"] = creationParameters.Height;
            viewInitializationParameters["minWidth"] = creationParameters.MinWidth;
            viewInitializationParameters["minHeight"] = creationParameters.MinHeight;
            viewInitializationParameters["maxWidth"] = creationParameters.MaxWidth;
            viewInitializationParameters["maxHeight"] = creationParameters.MaxHeight;
            viewInitializationParameters["zIndex"] = creationParameters.ZIndex;
            viewInitializationParameters["topMost"] = creationParameters.TopMost;
            viewInitializationParameters["left"] = creationParameters.Left;
            viewInitializationParameters["top"] = creationParameters.Top;
            viewInitializationParameters["showBorders"] = creationParameters.ShowBorders;
            viewInitializationParameters["showInTaskbar"] = creationParameters.ShowInTaskbar;
            viewInitializationParameters["allowInteraction"] = creationParameters.AllowInteraction;
            viewInitializationParameters["isIncognito"] = creationParameters.IsIncognito;
            viewInitializationParameters["isClosable"] = creationParameters.Closable;
            viewInitializationParameters["hideWhenClose"] = creationParameters.HideWhenClose;
            viewInitializationParameters["url"] = creationParameters.Url;
            viewInitializationParameters["allowRendering"] = creationParameters.AllowRendering;
            viewInitializationParameters["parentId"] = creationParameters.ParentId;
            viewInitializationParameters["isVisible"] = creationParameters.IsVisible;
            viewInitializationParameters["contentFilterLevel"] = creationParameters.ContentFilterLevel;
            viewInitializationParameters["canMinimize"] = creationParameters.CanMinimize;
            viewInitializationParameters["canMaximize"] = creationParameters.CanMaximize;
            // Also re-syncs the local browsable flag, because IsBrowsable reads the field once the
            // window handle becomes non-zero.
            isBrowsable = creationParameters.IsBrowsable;
            return viewInitializationParameters;
        }

        /// <summary>
        /// Tells the message handler the id is known before raising Loaded, so handlers reacting to
        /// Loaded can already send commands.
        /// </summary>
        private void WebViewReady()
        {
            webViewMessageHandler.NotifyWebIdReceived();
            if(Loaded != null) Loaded();
        }

        /// <summary>
        /// The URL is stored before the JSON is built so it travels inside "initialize". The
        /// returned int becomes the window handle, and a zero result leaves the view uninitialized.
        /// </summary>
        private void InitializeView(string url)
        {
            creationParameters.Url = url;
            JObject viewInitializationParameters = GenerateJSONViewInitializationParameters();
            WindowHandle = (IntPtr)webViewMessageHandler.ViewCommands.ExecuteMethod<int>("initialize", 0, viewInitializationParameters);
        }

        /// <summary>
        /// A negative ViewId asks the app to create a view and return its id. Otherwise the given
        /// id is kept. A window is created only when there is a URL and no handle was supplied.
        /// With no URL, creation waits for the first LoadUrl through EnsureCefWindow.
        /// </summary>
        public void InitView()
        {
            if(creationParameters.ViewId < 0)
            {
                ID = appCommands.CreateView();
            }
            else
            {
                ID = creationParameters.ViewId;
            }
            WebViewReady();
            if(!string.IsNullOrEmpty(creationParameters.Url) &&
                0 == creationParameters.WindowHandle)
            {
                InitializeView(creationParameters.Url);
            }
        }

        #region IViewResource routing

        #region IReadOnlyViewResource

        public string CurrentUrl
        {
            // Always asks the process. The string "about:blank" is passed along with the query.
            get { return webViewMessageHandler.ViewCommands.ExecuteMethod<string>("url", "about:blank"); }
        }

        #endregion IReadOnlyViewResource

        #region IViewResource

        #region IWebView

        public float Zoom
        {
            get { return webViewMessageHandler.ViewCommands.ExecuteMethod<float>("zoom", 0.0f); }
            set { webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("zoom", value); }
        }

        /// <summary>
        /// Converted to and from int for transport, so the enum values must match the numbers the
        /// process uses.
        /// </summary>
        public PopupHandlingMode PopupHandlingMode
        {
            get { return (PopupHandlingMode)webViewMessageHandler.ViewCommands.ExecuteMethod<int>("popupHandlingMode", 0); }
            set { webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("popupHandlingMode", (int)value); }
        }

        public bool AllowContextMenu
        {
            get { return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("allowContextMenu"); }
            set { webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("allowContextMenu", value); }
        }

        /// <summary>
        /// The pattern used by most view properties: before initialization the value lives in the
        /// creation parameters and is sent with "initialize", and afterwards reads and writes go to
        /// the process.
        /// </summary>
        public bool HasBorder
        {
            get {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("hasBorder");
                else
                    return creationParameters.ShowBorders;
            }
            set
            {
                if(IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("hasBorder", value);
                else
                    creationParameters.ShowBorders = value;
            }
        }

        public bool CanMinimize
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("canMinimize");
                return creationParameters.CanMinimize;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("canMinimize", value);
                else
                    creationParameters.CanMinimize = value;
            }
        }

        public bool CanMaximize
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("canMaximize");
                return creationParameters.CanMaximize;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("canMaximize", value);
                else
                    creationParameters.CanMaximize = value;
            }
        }

        /// <summary>
        /// Never sent to the process. It is used only locally, by DisplaySearchDialog.
        /// </summary>
        private bool isBrowsable;

        /// <summary>
        /// Before initialization this reads and writes the creation parameters. Afterwards it uses
        /// the field, which GenerateJSONViewInitializationParameters last copied from them.
        /// </summary>
        public bool IsBrowsable
        {
            get
            {
                if (IsInitialized) return isBrowsable;
                return creationParameters.IsBrowsable;
            }
            set
            {
                if (IsInitialized) isBrowsable = value;
                else creationParameters.IsBrowsable = value;
            }
        }

        /// <summary>
        /// Returns false when it had to create the window. In that case the URL already went to
        /// "initialize", so callers must not also send "loadUrl". If "initialize" returned zero,
        /// the next call tries again.
        /// </summary>
        private bool EnsureCefWindow(string url)
        {
            if(!IsInitialized)
            {
                InitializeView(url);
                return false;
            }
            return true;
        }

        public void LoadUrl(Uri uri, bool logNavigation)
        {
            IgnoreNextNavigationLog = !logNavigation;
            var url = uri.ToString();
            if(EnsureCefWindow(url))
            {
                // An empty frame id targets the main frame, unlike the overload below, which
                // passes the caller's frame id.
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("loadUrl", url, "");
            }
        }
        public void LoadUrl(string frameId, Uri uri, bool logNavigation)
        {
            IgnoreNextNavigationLog = !logNavigation;
            var url = uri.ToString();
            if(EnsureCefWindow(url))
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("loadUrl", url, frameId);
            }
        }

        public void LoadString(string html)
        {
            // Always throws, so callers cannot load raw HTML into this view.
            throw new NotSupportedException();
        }

        public void FirePageError(PageErrorArgs args)
        {
            if(PageError != null)
                PageError(args);
        }

        public void FirePrintRequest(PrintRequestArgs args)
        {
            if(PrintRequest != null) 
                PrintRequest(args);
        }

        public bool CanGoBack()
        {
            // Returns false before initialization without contacting the process, because of
            // short-circuit evaluation. Back, Forward, NavigateHistory, Reload and Stop do nothing
            // in that state.
            return IsInitialized && webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("canGoBack");
        }

        public void Back()
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("back");
        }

        public void Forward()
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("forward");
        }

        public bool CanGoForward()
        {
            return IsInitialized && webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("canGoForward");
        }

        public void NavigateHistory(int offset)
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("navigateHistory", offset);
        }

        public void Reload()
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("reload");
        }

        public void Stop()
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("stop");
        }

        /// <summary>
        /// Not guarded by IsInitialized, and it does not clear the handle the way Dispose does.
        /// </summary>
        public void Close()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("close");
        }

        /// <summary>
        /// After initialization the whole object is forwarded unchanged. Before it, only the keys
        /// listed here are copied into the creation parameters. "left" is applied before
        /// "relativeLeft", so if both are present the relative value wins. For example, {left:10,
        /// relativeLeft:4} leaves Left at 4. "top" and "relativeTop" behave the same way.
        /// </summary>
        public void UpdateViewProperties(JObject viewProperties)
        {
            if (IsInitialized)
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("updateViewProperties", viewProperties);
            }
            else
            {
                UpdateValue(viewProperties, "topMost", ref creationParameters.TopMost);
                UpdateValue(viewProperties, "zIndex", ref creationParameters.ZIndex);
                UpdateValue(viewProperties, "width", ref creationParameters.Width);
                UpdateValue(viewProperties, "height", ref creationParameters.Height);
                UpdateValue(viewProperties, "minWidth", ref creationParameters.MinWidth);
                UpdateValue(viewProperties, "minHeight", ref creationParameters.MinHeight);
                UpdateValue(viewProperties, "maxWidth", ref creationParameters.MaxWidth);
                UpdateValue(viewProperties, "maxHeight", ref creationParameters.MaxHeight);
                UpdateValue(viewProperties, "left", ref creationParameters.Left);
                UpdateValue(viewProperties, "relativeLeft", ref creationParameters.Left);
                UpdateValue(viewProperties, "top", ref creationParameters.Top);
                UpdateValue(viewProperties, "relativeTop", ref creationParameters.Top);
                UpdateValue(viewProperties, "parent", ref creationParameters.ParentId);
                UpdateValue(viewProperties, "hasBorder", ref creationParameters.ShowBorders);
                UpdateValue(viewProperties, "isVisible", ref creationParameters.IsVisible);
                UpdateValue(viewProperties, "allowInteraction", ref creationParameters.AllowInteraction);
                UpdateValue(viewProperties, "isIncognito", ref creationParameters.IsIncognito);
            }
        }
        /// <summary>
        /// A missing key leaves the target unchanged. A present one is converted to T with
        /// Newtonsoft's Value&lt;T&gt;.
        /// </summary>
        private void UpdateValue<T>(JObject values, string name, ref T target)
        {
            if(values[name] == null)
            {
                return;
            }
            target = values[name].Value<T>();
        }


        public void Search(string searchTerm, bool matchCase, bool forward)
        {
            // Sent regardless of IsInitialized.
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("search", searchTerm, matchCase, forward);
        }

        public void StopSearch()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("stopSearch");
        }

        /// <summary>
        /// Shared by the search dialog code and the URL whitelist fields.
        /// </summary>
        private readonly object syncRoot = new object();
        private SearchDialog searchDialog;

        /// <summary>
        /// Does nothing for non-browsable views. The dialog is created on the view's dispatcher
        /// thread. Under the lock, a second request while a dialog is open only activates the
        /// existing dialog, so at most one dialog is shown at a time.
        /// </summary>
        public void DisplaySearchDialog()
        {
            if(!IsBrowsable)
                return;
            webViewDispatcherEnvironment.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                lock(syncRoot)
                {
                    if(searchDialog != null)
                    {
                        searchDialog.Activate();
                        return;
                    }
                    searchDialog = new SearchDialog(stringTable, this);
                    searchDialog.ClosedOrCanceled += SearchDialog_ClosedOrCanceled;
                    // Shown as a child of the current window handle.
                    searchDialog.ShowAsChild(WindowHandle);
                }
            }));
        }

        /// <summary>
        /// Ends any running search before clearing the reference, so the next DisplaySearchDialog
        /// call builds a fresh dialog.
        /// </summary>
        private void SearchDialog_ClosedOrCanceled(object sender, FormClosedEventArgs e)
        {
            StopSearch();
            lock(syncRoot)
            {
                searchDialog = null;
            }
        }

        public void ClearHistory()
        {
            throw new NotSupportedException();
        }

        #endregion IWebView

        #region IView

        public int Left
        {
            get {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("left");
                return creationParameters.Left;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("left", value);
                else
                    creationParameters.Left = value;
            }
        }

        public int Top
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("top");
                return creationParameters.Top;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("top", value);
                else
                    creationParameters.Top = value;
            }
        }

        /// <summary>
        /// Unlike Left and Top, this has no local storage: it reads 0 and drops writes until the
        /// window exists.
        /// </summary>
        public int RelativeLeft
        {
            get
            {
                if(IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("relativeLeft");
                return 0;
            }
            set
            {
                if(IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("relativeLeft", value);
            }
        }

        public int RelativeTop
        {
            get
            {
                if(IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("relativeTop");
                return 0;
            }
            set
            {
                // Sent even when the window does not exist yet.
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("relativeTop", value);
            }
        }

        public int Width
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("width");
                return creationParameters.Width;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("width", value);
                else
                    creationParameters.Width = value;
            }
        }

        public int Height
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("height");
                return creationParameters.Height;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("height", value);
                else
                    creationParameters.Height = value;
            }
        }

        /// <summary>
        /// Not guarded by IsInitialized. Both reading and writing always contact the process.
        /// </summary>
        public int NonClientWidth
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("nonClientWidth");
            }
            set
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("nonClientWidth", value);
            }
        }

        public int NonClientHeight
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("nonClientHeight");
            }
            set
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("nonClientHeight", value);
            }
        }

        public int ZIndex
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<int>("zIndex");
                return creationParameters.ZIndex;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("zIndex", value);
                else
                    creationParameters.ZIndex = value;
            }
        }

        public bool TopMost
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("topMost");
                return creationParameters.TopMost;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("topMost", value);
                else
                    creationParameters.TopMost = value;
            }
        }

        public bool IsVisible
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("isVisible");
                return creationParameters.IsVisible;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("isVisible", value);
                else
                    creationParameters.IsVisible = value;
            }
        }

        public bool ShowInTaskbar
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("showInTaskbar");
                return creationParameters.ShowInTaskbar;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("showInTaskbar", value);
                else
                    creationParameters.ShowInTaskbar = value;
            }
        }

        public bool IsCloseable
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("isCloseable");
                return creationParameters.Closable;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("isCloseable", value);
                else
                    creationParameters.Closable = value;
            }
        }

        public bool HideWhenClose
        {
            get
            {
                if (IsInitialized)
                    return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("hideWhenClose");
                return creationParameters.HideWhenClose;
            }
            set
            {
                if (IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("hideWhenClose", value);
                else
                    creationParameters.HideWhenClose = value;
            }
        }

        /// <summary>
        /// Before initialization, isRelativePosition is ignored and x and y become the absolute
        /// Left and Top.
        /// </summary>
        public void SetPosition(int x, int y, bool isRelativePosition)
        {
            if (IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("position", x, y, isRelativePosition);
            else
            {
                creationParameters.Left = x;
                creationParameters.Top = y;
            }
        }

        public void SetSize(int width, int height)
        {
            if (IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("size", width, height);
            else
            {
                creationParameters.Width = width;
                creationParameters.Height = height;
            }
        }

        public void SetMinSize(int width, int height)
        {
            if (IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("minSize", width, height);
            else
            {
                creationParameters.MinWidth = width;
                creationParameters.MinHeight = height;
            }
        }

        public void SetMaxSize(int width, int height)
        {
            if (IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("maxSize", width, height);
            else
            {
                creationParameters.MaxWidth = width;
                creationParameters.MaxHeight = height;
            }
        }

        public void SetPositionAndSize(int x, int y, int width, int height, bool isRelativePosition)
        {
            if(IsInitialized)
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("positionAndSize", x, y, width, height, isRelativePosition);
            else
            {
                creationParameters.Left = x;
                creationParameters.Top = y;
                creationParameters.Width = width;
                creationParameters.Height = height;
            }
        }

        /// <summary>
        /// Always true, whatever the window state.
        /// </summary>
        public bool IsViewLoaded => true;

        #region Events

        public event Action GotFocus;
        public event Action Closed;
        // ReSharper disable once UnusedMember.Global
        public event Action Activated;
        public event Action Deactivated;

        #endregion Events

        /// <summary>
        /// Always read locally. The setter stores the value first so a later "initialize" carries
        /// it as parentId.
        /// </summary>
        public int Parent
        {
            get
            {
                return creationParameters.ParentId;
            }
            set
            {
                creationParameters.ParentId = value;
                if(IsInitialized)
                    webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("parent", value);
            }
        }

        public void Focus()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("focus");
        }

        public void Activate()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("activate");
        }

        public void Maximize()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("maximize");
        }

        public void Restore()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("restore");
        }

        public void Minimize()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("minimize");
        }

        public void BringToFront()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("bringToFront");
        }

        /// <summary>
        /// Always remote. The value true is passed along with the query.
        /// </summary>
        public bool AllowPrinting
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("allowPrinting", true);
            }
            set
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("allowPrinting", value);
            }
        }

        public bool CanDisplayPdfPrintButton
        {
            get { return webViewMessageHandler.ViewCommands.ExecuteMethod<bool>("canDisplayPdfPrintButton", true); }
            set { webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("canDisplayPdfPrintButton", value); }
        }

        public string Title
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<string>("title", "");
            }
            set
            {
                webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("title", value);
            }
        }
        public string PageTitle
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<string>("pageTitle", "");
            }
        }

        public string[] PageFavIcons
        {
            get
            {
                return webViewMessageHandler.ViewCommands.ExecuteMethod<string[]>("pageFavIcons", new string[0]);
            }
        }

        /// <summary>
        /// The filter strings and their TextScanner copies are replaced together under syncRoot, so
        /// they stay index-aligned.
        /// </summary>
        private string[] urlWhitelistFilters = new string[0];
        private TextScanner[] urlWhitelistFiltersTextScanners = new TextScanner[0];

        public string[] UrlWhitelistFilters
        {
            get
            {
                lock (syncRoot)
                {
                    return urlWhitelistFilters;
                }
            }
            set
            {
                // A null value becomes an empty list, which IsUrlAllowedByWhiteListFilters treats
                // as allowing everything.
                if (value == null) value = new string[0];
                lock (syncRoot)
                {
                    urlWhitelistFilters = value;
                    urlWhitelistFiltersTextScanners = urlWhitelistFilters.Select(f => new TextScanner(f)).ToArray();
                }
            }
        }

        /// <summary>
        /// No filters means every URL passes. Otherwise a single matching scanner is enough. For
        /// example, with filters ["a","b"], a URL is allowed if either scanner's IsMatch returns
        /// true.
        /// </summary>
        public bool IsUrlAllowedByWhiteListFilters(string url)
        {
            lock (syncRoot)
            {
                if (urlWhitelistFiltersTextScanners.Length == 0) return true;
                return urlWhitelistFiltersTextScanners.Any(t => t.IsMatch(url));
            }
        }

        /// <summary>
        /// Builds a JSON array of the provider id and definition, for example id 3 gives
        /// "[3,{...}]". It passes that array as the argument list to
        /// _garmeVan.onInterfaceRegistered. The typeof check avoids a script error on pages where
        /// _garmeVan is not defined.
        /// </summary>
        public void RegisterInterface(int interfaceProviderId, JObject interfaceDefinition)
        {
            var argStringBuilder = new StringBuilder();
            argStringBuilder.Append("[");
            argStringBuilder.Append(interfaceProviderId);
            argStringBuilder.Append(",");
            argStringBuilder.Append(interfaceDefinition);
            argStringBuilder.Append("]");

            var script = new StringBuilder();
            script.Append("if (typeof(_garmeVan) != 'undefined') {");
            script.Append("_garmeVan.onInterfaceRegistered.apply(_garmeVan,");
            script.Append(argStringBuilder.ToString());
            script.Append(");}");

            ExecuteScript(script.ToString());
        }

        public JObject InterfaceDefinition { get; set; }

        /// <summary>
        /// The arguments text is pasted in as a JavaScript expression. Each argument object
        /// carrying __dralevio_callback_id is replaced by a function that forwards to
        /// _garmeVan.invokeCallback with calleeId and that id placed before its own arguments. For
        /// example, with calleeId 7 and callback id 2, calling it with x gives invokeCallback(7, 2,
        /// x). The finished argArray is then applied to functionName with _garmeVan.interface as
        /// this.
        /// </summary>
        public void CallInterfaceFunction(int calleeId, string functionName, string arguments)
        {
            var script = new StringBuilder();
            script.Append("if (typeof(_garmeVan) !== 'undefined') {\n");
            script.Append("var argArray = " + arguments + ";\n");
            script.Append("for (var argName in argArray) {\n");
            // The immediately invoked function gives each iteration its own arg variable. Without
            // it, JavaScript's function-scoped var would make every generated callback see the
            // last argument.
            script.Append("  (function () {\n");
            script.Append("    if (argArray.hasOwnProperty(argName)) {\n");
            script.Append("      var arg = argArray[argName];\n");
            script.Append("      if (arg.__dralevio_callback_id !== undefined) {\n");
            script.Append("        argArray[argName] = function () { \n");
            script.Append("        	var args = Array.prototype.slice.call(arguments, 0);\n");
            script.Append("      	  args = [" + calleeId.ToString() + ", arg.__dralevio_callback_id].concat(args);\n");
            script.Append("          _garmeVan.invokeCallback.apply(_garmeVan, args);\n");
            script.Append("        }\n");
            script.Append("      }\n");
            script.Append("    }\n");
            script.Append("  }());\n");
            script.Append("}\n");
            script.Append(functionName);
            script.Append(".apply(_garmeVan.interface,");
            script.Append("argArray");
            script.Append(");");
            script.Append("}");

            ExecuteScript(script.ToString());
        }

        /// <summary>
        /// Sends one script per id. Each script gets a fresh list copy with that id inserted first,
        /// so ids do not pile up across iterations. For example, ids [4,5] with parameters ["a"]
        /// produce objectModelCallback(4,"a") and then objectModelCallback(5,"a"). An empty ids
        /// array sends nothing.
        /// </summary>
        public void InvokeCallbacks(int[] ids, JArray parameters)
        {
            foreach(int id in ids)
            {
                var list = parameters.ToList();
                list.Insert(0, id);
                var jsonParameters = new JArray(list.ToArray()).ToString();
                var script = new StringBuilder();
                script.Append("_garmeVan.objectModelCallback.apply(_garmeVan, ");
                script.Append(jsonParameters);
                script.Append(");");
                ExecuteScript(script.ToString());
            }
        }

        public void DisplayError(string failedUrl, int errorCode)
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("displayError", failedUrl, errorCode);
        }

        public void SendPrintRequest(string jobName)
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("print", jobName);
        }

        public void StartFullscreen()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("startFullscreen");
        }

        public void ExitFullscreen()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("exitFullscreen");
        }
        public void SetNonClientArea(int type, int x, int y, int width, int height)
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("setNonClientArea", type, x, y, width, height);
        }

        public string Name
        {
            // Kept only in the creation parameters and never sent to the process.
            get { return creationParameters.Name; }
            set { creationParameters.Name = value; }
        }


        #endregion IView

        #endregion IViewResource

        #endregion

        #region View routing

        /// <summary>
        /// These raise the view events and skip the call when no handler is attached.
        /// </summary>
        internal void FireGotFocus()
        {
            if(GotFocus != null) GotFocus();
        }

        internal void FireActivated()
        {
            if(Activated != null) Activated();
        }

        internal void FireDeactivated()
        {
            if(Deactivated != null) Deactivated();
        }
        internal void FireClosed()
        {
            if(Closed != null) Closed();
        }

        #endregion

        /// <summary>
        /// The job is registered with the pdfGenerationCompleted message handler before
        /// "printToPdf" is sent, so that handler can match the completion by job id to the printer
        /// and settings. Null settings produce portrait, full-page output with zero page size and
        /// margins.
        /// </summary>
        public void Print(string jobName, IPrinter printer, PrintSettings settings)
        {
            var pdfCompleted = (Messages.View.PdfGenerationCompleted)webViewMessageHandler.ViewCommands.MessageHandlers["pdfGenerationCompleted"];
            int jobId = nextPdfPrintJobId++;
            pdfCompleted.RegisterPrintJob(jobId, jobName, printer, settings);
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("printToPdf",
                jobId,
                settings?.Landscape == true,
                settings?.SelectionOnly == true,
                settings?.PageWidth ?? 0, settings?.PageHeight ?? 0,
                settings?.Margin.Left ?? 0, settings?.Margin.Top ?? 0, settings?.Margin.Right ?? 0, settings?.Margin.Bottom ?? 0
            );
        }

        public void EnableInteraction()
        {
            // Sends the flag directly and does not update creationParameters.AllowInteraction.
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("allowInteraction", true);
        }

        public void DisableInteraction()
        {
            webViewMessageHandler.ViewCommands.ExecuteMethodIgnoreResult("allowInteraction", false);
        }

        public IUnityContainer Container => container;
    }
}
