/*
 * Serves script calls that read and change views identified by integer IDs. Each call resolves the
 * ID to a view resource and forwards the read or write to it. An unknown ID makes setters do
 * nothing and getters return a fixed fallback value. Listener registrations hook the resource's
 * events and call the script's callback handles through the current engine's object model. Dispose
 * clears every listener set.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GarmeVan.Objects
{
    public class View : IView, IDisposable
    {
        /// <summary>
        /// The container must have a parent, because Parent is read here. When the parent registers
        /// an IResourceManager, lookups of the root view ID go to that manager instead of this
        /// container's.
        /// </summary>
        public View(IUnityContainer container, global::GarmeVan.Core.Contracts.IView coreView, IObjectModelJSEngine currentObjectModelJSEngine, IResourceManager resourceManager, int rootViewID)
        {
            if (container.Parent.IsRegistered<IResourceManager>())
            {
                this.parentResourceManager = container.Parent.Resolve<IResourceManager>();
            }

            this.currentObjectModelWebView = currentObjectModelJSEngine;
            this.coreView = coreView;
            this.resourceManager = resourceManager;
            this.rootViewID = rootViewID;
        }

        private IViewResource GetViewResource(int viewID)
        {
            // Only the root view ID is looked up in the parent's manager. Every other ID, and the
            // root ID when there is no parent manager, comes from this container's manager. A
            // stored object that is not an IViewResource yields null.
            if(viewID == this.rootViewID && this.parentResourceManager != null)
            {
                return this.parentResourceManager.Get(viewID) as IViewResource;
            }

            return this.resourceManager.Get(viewID) as IViewResource;
        }

        private IViewResource GetView(int viewID)
        {
            var view = GetViewResource(viewID);
            // An object-model web view stored under the ID is replaced by its inner WebView, so
            // property calls reach the web view itself rather than the wrapper.
            if (view is IObjectModelWebView)
            {
                return ((IObjectModelWebView)view).WebView;
            }

            return view;
        }

        /// <summary>
        /// Does nothing for an unknown ID. Otherwise it asks the resolved resource to close, which
        /// for an object-model web view means its inner web view.
        /// </summary>
        public void close(int viewID)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Close();
        }

        /// <summary>
        /// The setters in this block write straight to the resource's property with no range check.
        /// Negative or oversized values reach the view unchanged, and an unknown ID is ignored.
        /// </summary>
        public void setLeft(int viewID, int left)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Left = left;
        }

        /// <summary>
        /// Position and size getters return 0 for an unknown ID, the same value a view actually
        /// placed or sized at 0 would report.
        /// </summary>
        public int getLeft(int viewID)
        {
            var view = GetView(viewID);
            if (view != null)
            {
                return view.Left;
            }

            return 0;
        }

        public void setTop(int viewID, int top)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Top = top;
        }

        public int getTop(int viewID)
        {
            var view = GetView(viewID);
            if (view != null)
            {
                return view.Top;
            }

            return 0;
        }

        /// <summary>
        /// Relative and absolute coordinates are separate properties on the resource and are set
        /// independently.
        /// </summary>
        public void setRelativeLeft(int viewID, int left)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.RelativeLeft = left;
        }

        public int getRelativeLeft(int viewID)
        {
            var view = GetView(viewID);
            if (view != null)
            {
                return view.RelativeLeft;
            }

            return 0;
        }

        public void setRelativeTop(int viewID, int top)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.RelativeTop = top;
        }

        public int getRelativeTop(int viewID)
        {
            var view = GetView(viewID);
            if (view != null)
            {
                return view.RelativeTop;
            }

            return 0;
        }

        public void setWidth(int viewID, int width)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Width = width;
        }

        public int getWidth(int viewID)
        {
            var view = GetView(viewID);
            if (view != null)
            {
                return view.Width;
            }

            return 0;
        }

        public void setHeight(int viewID, int height)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Height = height;
        }

        public int getHeight(int viewID)
        {
            var view = this.GetView(viewID);
            if (view != null)
            {
                return view.Height;
            }

            return 0;
        }

        /// <summary>
        /// These are per-view non-client sizes. They differ from the parameterless
        /// getNonClientWidth and getNonClientHeight further down, which report system metrics.
        /// </summary>
        public void setNonClientWidth(int viewID, int width)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.NonClientWidth = width;
        }

        public int getNonClientWidth(int viewID)
        {
            var view = this.GetView(viewID);
            if (view != null)
            {
                return view.NonClientWidth;
            }

            return 0;
        }

        public void setNonClientHeight(int viewID, int height)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.NonClientHeight = height;
        }

        public int getNonClientHeight(int viewID)
        {
            var view = this.GetView(viewID);
            if (view != null)
            {
                return view.NonClientHeight;
            }

            return 0;
        }

        /// <summary>
        /// Stores the parent's ID on the view. root follows these IDs upward, and -1 marks a view
        /// that has no parent.
        /// </summary>
        public void setParent(int viewID, int parentViewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.Parent = parentViewID;
        }

        public int getParent(int viewID)
        {
            var view = this.GetView(viewID);
            if (view != null)
            {
                return view.Parent;
            }

            // -1 for an unknown ID is the same value that marks a view with no parent, so callers
            // cannot tell the two apart.
            return -1;
        }

        public int current()
        {
            // Returns the injected root view ID without checking that such a view still exists.
            return rootViewID;
        }

        /// <summary>
        /// Follows the Parent links from the given view until it reaches a view whose Parent is -1,
        /// and returns that view's ID. For example, view 7 with parent 3, whose parent is -1, gives
        /// 3. If any view along the chain is missing, the result is -1.
        /// </summary>
        public int root(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return -1;

            while (view.Parent != -1)
            {
                view = this.GetView(view.Parent);
                if (view == null)
                    return -1;
            }
            // The top view must be an IWebView. Any other kind of IViewResource makes this cast
            // throw InvalidCastException.
            return ((IWebView)view).ID;
        }

        /// <summary>
        /// Boolean getters return false for an unknown ID, except getIsVisible and isViewReady,
        /// which return true.
        /// </summary>
        public bool getCanMinimize(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return false;

            return view.CanMinimize;
        }

        public void setCanMinimize(int viewID, bool state)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.CanMinimize = state;
        }

        public bool getCanMaximize(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return false;

            return view.CanMaximize;
        }
        public void setCanMaximize(int viewID, bool state)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.CanMaximize = state;
        }

        public bool getIsVisible(int viewID)
        {
            var view = GetView(viewID);
            // Unlike most boolean getters, an unknown ID reads as visible.
            if (view == null)
                return true;

            return view.IsVisible;
        }

        public void setIsVisible(int viewID, bool visible)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.IsVisible = visible;
        }

        public int getZIndex(int viewID)
        {
            var view = GetView(viewID);
            if (view == null)
                return 0;

            return view.ZIndex;
        }

        public void setZIndex(int viewID, int zIndex)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.ZIndex = zIndex;
        }

        public bool getTopMost(int viewID)
        {
            var view = GetView(viewID);
            if (view == null)
                return false;

            return view.TopMost;
        }

        public void setTopMost(int viewID, bool state)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.TopMost = state;
        }

        /// <summary>
        /// The JObject is passed through unchanged, and the resource decides which keys it applies.
        /// </summary>
        public void UpdateViewProperties(int viewID, JObject viewProperties)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.UpdateViewProperties(viewProperties);
        }

        /// <summary>
        /// isRelativePosition is passed to the resource as given, and x and y are set in one call.
        /// </summary>
        public void setPosition(int viewID, int x, int y, bool isRelativePosition)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.SetPosition(x, y, isRelativePosition);
        }

        public void setSize(int viewID, int width, int height)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.SetSize(width, height);
        }

        public void setMinSize(int viewID, int width, int height)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.SetMinSize(width, height);
        }

        public void setMaxSize(int viewID, int width, int height)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.SetMaxSize(width, height);
        }

        /// <summary>
        /// Sets the position and size together in one call on the resource rather than through
        /// separate setters.
        /// </summary>
        public void setPositionAndSize(int viewID, int x, int y, int width, int height, bool isRelativePosition)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.SetPositionAndSize(x, y, width, height, isRelativePosition);
        }

        public bool isViewReady(int viewID)
        {
            var view = this.GetView(viewID);
            // An unknown ID reports ready. A known ID reports the resource's IsViewLoaded.
            if (view == null)
                return true;

            return view.IsViewLoaded;
        }

        public bool getIsCloseable(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return false;

            return view.IsCloseable;
        }

        public void setIsCloseable(int viewID, bool isCloseable)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.IsCloseable = isCloseable;
        }

        public bool getHideWhenClose(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return false;

            return view.HideWhenClose;
        }

        public void setHideWhenClose(int viewID, bool hide)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.HideWhenClose = hide;
        }

        public string getTitle(int viewID)
        {
            var view = this.GetView(viewID);
            // Returns an empty string for an unknown ID, whereas getName returns null.
            if (view == null)
                return "";

            return view.Title;
        }

        public void setTitle(int viewID, string title)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;

            view.Title = title;
        }

        /// <summary>
        /// Stores the handle under the view ID together with an action that detaches this callback
        /// from ViewLoaded, then attaches the callback. When the event fires, the callback asks the
        /// listener set to call the handles for this view.
        /// </summary>
        public void registerViewIsReadyListener(int handle, int viewID)
        {
            var viewResource = this.GetView(viewID);
            if (viewResource == null)
                return;

            Action callback = () => {
                // Each handle is invoked as a callback with no arguments on the object model of
                // the engine injected into this View.
                this.viewIsReadyListeners.Call(viewID, (viewId, callbackID) => {
                    this.currentObjectModelWebView.ObjectModel.InvokeCallback(callbackID);
                });
            };

            this.viewIsReadyListeners.Add(viewID, handle, () => viewResource.ViewLoaded -= callback);
            viewResource.ViewLoaded += callback;
        }

        /// <summary>
        /// Follows the same pattern as the view-ready registration, hooked to GotFocus.
        /// </summary>
        public void registerGotFocusListener(int handle, int viewID)
        {
            var viewResource = this.GetView(viewID);
            if (viewResource == null)
                return;

            Action callback = () => {
                this.gotFocusListeners.Call(viewID, (viewId, callbackID) => {
                    this.currentObjectModelWebView.ObjectModel.InvokeCallback(callbackID);
                });
            };

            this.gotFocusListeners.Add(viewID, handle, () => viewResource.GotFocus -= callback);
            viewResource.GotFocus += callback;
        }

        /// <summary>
        /// Follows the same pattern on Closed. No unregister method exists for closed listeners, so
        /// only Dispose clears them.
        /// </summary>
        public void registerClosedListener(int handle, int viewID)
        {
            var viewResource = this.GetView(viewID);
            if (viewResource == null)
                return;

            Action callback = () => {
                this.closedListeners.Call(viewID, (viewId, callbackID) => {
                    this.currentObjectModelWebView.ObjectModel.InvokeCallback(callbackID);
                });
            };

            closedListeners.Add(viewID, handle, () => viewResource.Closed -= callback);
            viewResource.Closed += callback;
        }

        /// <summary>
        /// Follows the same pattern on Activated. Deactivated below mirrors it.
        /// </summary>
        public void registerActivatedListener(int handle, int viewID)
        {
            var viewResource = GetView(viewID);
            if (viewResource == null)
                return;

            Action callback = () => {
                this.activatedListeners.Call(viewID, (viewId, callbackID) => {
                    this.currentObjectModelWebView.ObjectModel.InvokeCallback(callbackID);
                });
            };

            this.activatedListeners.Add(viewID, handle, () => viewResource.Activated -= callback);
            viewResource.Activated += callback;
        }

        public void registerDeactivatedListener(int handle, int viewID)
        {
            var viewResource = GetView(viewID);
            if (viewResource == null)
                return;

            Action callback = () => {
                this.deactivatedListeners.Call(viewID, (viewId, callbackID) => {
                    this.currentObjectModelWebView.ObjectModel.InvokeCallback(callbackID);
                });
            };

            this.deactivatedListeners.Add(viewID, handle, () => viewResource.Deactivated -= callback);
            viewResource.Deactivated += callback;

        }

        public void unregisterViewIsReadyListener(int handle, int viewID)
        {
            // Removes by both view and handle. The focus and activation unregister methods pass
            // only the handle.
            this.viewIsReadyListeners.Remove(viewID, handle);
        }

        public void unregisterGotFocusListener(int handle)
        {
            this.gotFocusListeners.Remove(handle);
        }

        public void unregisterActivatedListener(int handle)
        {
            this.activatedListeners.Remove(handle);
        }

        public void unregisterDeactivatedListener(int handle)
        {
            this.deactivatedListeners.Remove(handle);
        }


        public void focus(int viewID)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Focus();
        }

        public void activate(int viewID)
        {
            var view = GetView(viewID);
            if (view == null)
                return;

            view.Activate();
        }

        /// <summary>
        /// Only the listener sets are cleared. The resource manager and the engine's object model
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            this.gotFocusListeners.Clear();
            this.viewIsReadyListeners.Clear();
            this.closedListeners.Clear();
            this.activatedListeners.Clear();
            this.deactivatedListeners.Clear();
        }

        public string getName(int viewId)
        {
            var view = GetView(viewId);
            if (view == null)
                return null;

            return view.Name;
        }

        public void setName(int viewId, string name)
        {
            var view = GetView(viewId);
            if (view == null)
                return;

            view.Name = name;
        }

        public int findByName(string name)
        {
            // Searches only this container's resource manager, never the parent's. It returns the
            // ID of the first view whose Name matches, or -1 if none does.
            var resource = resourceManager.GetAll<IViewResource>().FirstOrDefault(r => r.Name == name);
            if (resource == null)
                return -1;

            return resourceManager.GetId(resource);
        }

        public int[] findAllByName(string name)
        {
            // Returns every matching ID from this container's manager, or an empty array when none
            // match.
            return resourceManager.GetAll<IViewResource>().Where(r => r.Name == name).Select(r => resourceManager.GetId(r)).ToArray();
        }

        public int getNonClientWidth()
        {
            // Counts the border on both sides. For example, BorderSize.Width 1 gives 2.
            return (SystemInformation.BorderSize.Width * 2);
        }

        public int getNonClientHeight()
        {
            // Adds two horizontal borders and the caption. For example, BorderSize.Height 1 with
            // CaptionHeight 23 gives 25.
            return (SystemInformation.BorderSize.Height * 2) + SystemInformation.CaptionHeight;
        }

        /// <summary>
        /// The window-state calls here and below forward to the resolved resource and ignore an
        /// unknown ID.
        /// </summary>
        public void maximize(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;
            view.Maximize();
        }

        public void restore(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;
            view.Restore();
        }

        public void minimize(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;
            view.Minimize();
        }

        public void bringToFront(int viewID)
        {
            var view = this.GetView(viewID);
            if (view == null)
                return;
            view.BringToFront();
        }

        private global::GarmeVan.Core.Contracts.IView coreView;
        private IResourceManager resourceManager;
        /// <summary>
        /// This is the ID of the view this engine runs in, injected by ObjectModel's registration.
        /// current returns it, and its lookups may go to the parent's manager.
        /// </summary>
        private int rootViewID;
        /// <summary>
        /// Set only when the parent container registers an IResourceManager, and null otherwise.
        /// </summary>
        private IResourceManager parentResourceManager;
        /// <summary>
        /// Its ObjectModel receives every listener callback that this View raises.
        /// </summary>
        private IObjectModelJSEngine currentObjectModelWebView;

        /// <summary>
        /// There is one listener set per event kind, each keyed by view ID and script handle.
        /// </summary>
        private ViewListeners viewIsReadyListeners = new ViewListeners();
        private ViewListeners gotFocusListeners = new ViewListeners();
        private ViewListeners activatedListeners = new ViewListeners();
        private ViewListeners deactivatedListeners = new ViewListeners();
        private ViewListeners closedListeners = new ViewListeners();
    }
}
