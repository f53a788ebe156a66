using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.view")]
    public interface IView
    {
        void close(int viewID);
        void setLeft(int viewID, int left);
        int getLeft(int viewID);
        void setTop(int viewID, int top);
        int getTop(int viewID);
        void setRelativeLeft(int viewID, int left);
        int getRelativeLeft(int viewID);
        void setRelativeTop(int viewID, int top);
        int getRelativeTop(int viewID);
        void setWidth(int viewID, int width);
        int getWidth(int viewID);
        void setHeight(int viewID, int height);
        int getHeight(int viewID);
        void setNonClientWidth(int viewID, int width);
        int getNonClientWidth(int viewID);
        void setNonClientHeight(int viewID, int height);
        int getNonClientHeight(int viewID);
        void setParent(int viewID, int parentViewID);
        int getParent(int viewID);
        int current();
        int root(int viewID);
        bool getCanMinimize(int viewID);
        void setCanMinimize(int viewID, bool state);
        bool getCanMaximize(int viewID);
        void setCanMaximize(int viewID, bool state);
        bool getIsVisible(int viewID);
        void setIsVisible(int viewID, bool visible);
        int getZIndex(int viewID);
        void setZIndex(int viewID, int zIndex);
        bool getTopMost(int viewID);
        void setTopMost(int viewID, bool state);
        void UpdateViewProperties(int viewID, JObject viewProperties);
        void setPosition(int viewID, int x, int y, bool isRelativePosition);
        void setSize(int viewID, int width, int height);
        void setMinSize(int viewID, int width, int height);
        void setMaxSize(int viewID, int width, int height);
        void setPositionAndSize(int viewID, int x, int y, int width, int height, bool isRelativePosition);
        bool isViewReady(int viewID);
        bool getIsCloseable(int viewID);
        void setIsCloseable(int viewID, bool isCloseable);
        bool getHideWhenClose(int viewID);
        void setHideWhenClose(int viewID, bool hide);
        string getTitle(int viewID);
        void setTitle(int viewID, string title);
        void registerViewIsReadyListener(int handle, int viewID);
        void registerGotFocusListener(int handle, int viewID);
        void registerClosedListener(int handle, int viewID);
        void registerActivatedListener(int handle, int viewID);
        void registerDeactivatedListener(int handle, int viewID);
        void unregisterViewIsReadyListener(int handle, int viewID);
        void unregisterGotFocusListener(int handle);
        void unregisterActivatedListener(int handle);
        void unregisterDeactivatedListener(int handle);
        void focus(int viewID);
        void activate(int viewID);
        string getName(int viewId);
        void setName(int viewId, string name);
        int findByName(string name);
        int[] findAllByName(string name);
        int getNonClientWidth();
        int getNonClientHeight();
        void maximize(int viewID);
        void restore(int viewID);
        void minimize(int viewID);
        void bringToFront(int viewID);
    }
}
