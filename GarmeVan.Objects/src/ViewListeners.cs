/*
 * Keeps, for each view id, a set of callback ids, each with an optional deregistration action, all
 * guarded by one lock. Add creates a view's set on first use. Removal and Clear run the
 * deregistration action, and a view whose set becomes empty is dropped, so the outer map holds
 * only views that still have callbacks. Call copies the ids under the lock and invokes the
 * caller's action after releasing it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GarmeVan.Objects
{
    public class ViewListeners
    {
        private class CallbackInfo
        {
            public CallbackInfo(int callbackID, Action unregisterMethod = null)
            {
                this.CallbackId = callbackID;
                this.UnregisterMethod = unregisterMethod;
            }

            public Action UnregisterMethod;
            public int CallbackId;
        }

        public ViewListeners()
        { }

        /// <summary>
        /// Holds one view's callbacks keyed by callback id. It has no locking of its own and relies
        /// on the outer class's lock.
        /// </summary>
        private class Callbacks
        {
            public int Count
            {
                get
                {
                    return this.callbackIdToInfo.Count;
                }
            }

            public void Add(CallbackInfo info)
            {
                // Dictionary.Add throws on a duplicate key, so registering the same callback id
                // twice for one view fails. The same id may still appear under different views.
                this.callbackIdToInfo.Add(info.CallbackId, info);
            }

            /// <summary>
            /// Returns false for an unknown id without running anything. The deregistration action
            /// runs before the entry is removed, so if it throws, the entry stays.
            /// </summary>
            public bool Remove(int callbackID)
            {
                CallbackInfo info;
                if (!this.callbackIdToInfo.TryGetValue(callbackID, out info))
                    return false;

                if (info.UnregisterMethod != null)
                    info.UnregisterMethod();

                this.callbackIdToInfo.Remove(callbackID);
                return true;
            }

            public void Clear()
            {
                foreach (var item in this.callbackIdToInfo)
                {
                    var info = item.Value;

                    if (info.UnregisterMethod != null)
                        info.UnregisterMethod();
                }

                this.callbackIdToInfo.Clear();
            }

            public void Call(int viewId, Action<int, int> callAction)
            {
                foreach (var item in this.callbackIdToInfo)
                {
                    callAction(viewId, item.Value.CallbackId);
                }
            }

            private Dictionary<int, CallbackInfo> callbackIdToInfo = new Dictionary<int, CallbackInfo>();
        }

        public void Add(int viewID, int callbackID, Action deregister = null)
        {
            lock (this.syncRoot)
            {
                if (!this.viewIDToListeners.ContainsKey(viewID))
                    this.viewIDToListeners[viewID] = new Callbacks();

                var listeners = this.viewIDToListeners[viewID];
                listeners.Add(new CallbackInfo(callbackID, deregister));
            }
        }

        public void Remove(int viewID, int callbackID)
        {
            lock (this.syncRoot)
            {
                if (!this.viewIDToListeners.ContainsKey(viewID))
                    return;

                var listeners = this.viewIDToListeners[viewID];
                listeners.Remove(callbackID);

                if (listeners.Count == 0)
                    this.viewIDToListeners.Remove(viewID);
            }
        }

        /// <summary>
        /// Stops at the first view holding the id, so an id registered under several views loses
        /// only one registration per call. Removing a key during the foreach is only possible
        /// because the method returns immediately afterwards.
        /// </summary>
        public void Remove(int callbackID)
        {
            lock (this.syncRoot)
            {
                foreach (var item in this.viewIDToListeners)
                {
                    var listeners = item.Value;
                    if (listeners.Remove(callbackID))
                    {
                        if (listeners.Count == 0)
                            this.viewIDToListeners.Remove(item.Key);

                        return;
                    }
                }
            }
        }

        public void Call(int viewId, Action<int, int> callAction)
        {
            var currentCallbackIds = new List<int>();
            lock (this.syncRoot)
            {
                if (this.viewIDToListeners.ContainsKey(viewId))
                    this.viewIDToListeners[viewId].Call(viewId, (id, callbackId) => currentCallbackIds.Add(callbackId));
            }

            // Runs outside the lock, so callAction may call Add or Remove without deadlock. Ids
            // removed after the copy was taken are still invoked once.
            currentCallbackIds.ForEach(callbackId => callAction(viewId, callbackId));
        }
        /// <summary>
        /// Every deregistration action runs while the lock is held, before the map is emptied.
        /// </summary>
        internal void Clear()
        {
            lock(this.syncRoot)
            {
                foreach (var listeners in this.viewIDToListeners.Values)
                    listeners.Clear();
                this.viewIDToListeners.Clear();
            }
        }

        private Dictionary<int, Callbacks> viewIDToListeners = new Dictionary<int, Callbacks>();
        private object syncRoot = new object();
    }
}
