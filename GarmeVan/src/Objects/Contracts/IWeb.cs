using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.ui.views.web")]
    public interface IWeb
    {
        void registerPrintRequestListener(int handle, int webViewId);
        void registerPopupViewCreatedListener(int handle, int webViewId);
        void registerFullscreenChangedListener(int handle, int webViewId);
        void registerPageFaviconChangeListener(int handle, int webViewId);
        void registerAddressChangedListener(int handle, int webViewId);
        void registerLoadingStateChangeListener(int handle, int webViewId);
        void registerPageStartedListener(int handle, int webViewId);
        void registerPageUnloadedListener(int handle, int webViewId);
        void registerErrorListener(int handle, int webViewId);
        void registerPageFinishedListener(int handle, int webViewId);
        void registerPageTitleChangedListener(int handle, int webViewId);
        int create(string name, int ownerViewId);
        int create(string name, bool privateBrowsing, bool isClosable, string browserEngine, int ownerViewId);
        int create(string name, bool privateBrowsing, bool isClosable, string browserEngine, int ownerViewId, bool enableCustomView);
        void navigate(int webViewID, string url, bool logNavigation = true);
        void setUrl(int webViewID, string url);
        string getUrl(int webViewID);
        bool canGoBack(int webViewID);
        void back(int webViewID);
        void forward(int webViewID);
        bool canGoForward(int webViewID);
        void navigateHistory(int webViewID, int offset);
        void navigateToString(int webViewID, string html);
        void reload(int webViewID);
        void stop(int webViewID);
        void clearHistory(int webViewID);
        void enableInteraction(int webViewID);
        void disableInteraction(int webViewID);
        void setZoom(int webViewId, float zoom);
        float getZoom(int webViewId);
        void setPopupHandlingMode(int webViewId, int popupHandlingMode);
        int getPopupHandlingMode(int webViewId);
        void setAllowContextMenu(int webViewId, bool value);
        bool getAllowContextMenu(int webViewId);
        void setShowBorder(int webViewId, bool value);
        bool getShowBorder(int webViewId);
        void setAllowPrinting(int webViewId, bool value);
        bool getAllowPrinting(int webViewId);
        void setCanDisplayPdfPrintButton(int webViewId, bool value);
        bool getCanDisplayPdfPrintButton(int webViewId);
        void setLogNavigation(int webViewId, bool value);
        bool getLogNavigation(int webViewId);
        void setFilterContent(int webViewId, bool value);
        int getScreenNumber(int webViewId);
        bool getIsMainScreen(int webViewId);
        bool getFilterContent(int webViewId);
        void setShowInTaskbar(int webViewId, bool value);
        bool getShowInTaskbar(int webViewId);
        string getPageTitle(int webViewId);
        string[] getPageFavIcons(int webViewId);
        string[] getUrlWhitelistFilters(int webViewId);
        void setUrlWhitelistFilters(int webViewId, string[] urlWhitelistFilters);
        string getInterfaceDefinition(int webViewId);
        void print(int webViewId, string jobName);
        void registerInterface(JObject interfaceDefinition);
        void callInterfaceFunction(int webViewId, string functionName, JArray arguments);
        void displayError(int webViewId, string failedUrl, int errorCode);
        void startFullscreen(int webViewId);
        void exitFullscreen(int webViewId);
        void setNonClientArea(int webViewId, int type, int x, int y, int width, int height);
        void setIsBrowsable(int webViewId, bool value);
        bool getIsBrowsable(int webViewId);
        bool canOpenBrowsableWebView(bool displayFailedDialog);
        void OnPopupViewCreated(int creatorId, int viewId, int windowHandle, string targetUrl, JObject createParams);
        void search(int viewId, string searchTerm, bool matchCase, bool forward);
        void stopSearch(int viewId);
        void displaySearchDialog(int viewId);
    }
}
