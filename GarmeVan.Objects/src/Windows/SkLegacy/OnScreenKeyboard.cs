/*
 * Exposes the core on-screen keyboard to script callers. State getters and setters pass straight
 * through, while four core events are relayed through the object model to four separate lists of
 * callback IDs. Callers register IDs with the on* methods, and each core event invokes only its
 * matching list. notifyUrlForKeyboardZones ties a browsable view's URL to the window handle of
 * view 0. Dispose detaches the four handlers and clears every list.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class OnScreenKeyboard : IOnScreenKeyboard, IDisposable
    {
        private Contracts.IResourceManager viewManager;
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IOnScreenKeyboard onScreenKeyboard;
        private IEventHub eventHub;

        /// <summary>
        /// One callback list per core event; IDs are appended in registration order and duplicates
        /// are not filtered.
        /// </summary>
        private List<Int32> fullKeyboard = new List<int>();
        private List<Int32> newLayout = new List<int>();
        private List<Int32> smallKeyboard = new List<int>();
        private List<Int32> visibilityChange = new List<int>();

        public OnScreenKeyboard(Contracts.IObjectModel objectModel, Contracts.IResourceManager viewManager, Core.Contracts.SkLegacy.IOnScreenKeyboard onScreenKeyboard, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.onScreenKeyboard = onScreenKeyboard;
            this.viewManager = viewManager;
            this.onScreenKeyboard.FullKeyboard += onScreenKeyboard_FullKeyboard;
            this.onScreenKeyboard.NewLayout += onScreenKeyboard_NewLayout;
            this.onScreenKeyboard.SmallKeyboard += onScreenKeyboard_SmallKeyboard;
            this.onScreenKeyboard.VisibilityChange += onScreenKeyboard_VisibilityChange;
        }

        private void onScreenKeyboard_VisibilityChange(bool visible)
        {
            objectModel.InvokeCallback(visibilityChange, true, visible);
        }

        void onScreenKeyboard_SmallKeyboard()
        {
            objectModel.InvokeCallback(smallKeyboard, true);
        }

        void onScreenKeyboard_NewLayout(Core.Contracts.Rect rect)
        {
            // The rect passed with the event is not used; the layout is read again from
            // KeyboardRect and converted to a LegacyRect before the callbacks get it.
            LegacyRect layoutRect = new LegacyRect(onScreenKeyboard.KeyboardRect);
            objectModel.InvokeCallback(newLayout, true, layoutRect);
        }

        void onScreenKeyboard_FullKeyboard()
        {
            objectModel.InvokeCallback(fullKeyboard, true);
        }

        public void onFullKeyboard(Int32 callbackID)
        {
            fullKeyboard.Add(callbackID);
        }

        public void onNewLayout(Int32 callbackID)
        {
            newLayout.Add(callbackID);
        }

        public void onSmallKeyboard(Int32 callbackID)
        {
            smallKeyboard.Add(callbackID);
        }

        public void onVisibilityChange(Int32 callbackID)
        {
            visibilityChange.Add(callbackID);
        }

        public bool isKeyboardVisible()
        {
            return onScreenKeyboard.Visible;
        }

        public bool isKeyboardFull()
        {
            return onScreenKeyboard.IsKeyboardFull;
        }

        public bool isKeyboardDocked()
        {
            return onScreenKeyboard.IsKeyboardDocked;
        }

        public void setKeyboardVisible(bool state)
        {
            onScreenKeyboard.Visible = state;
        }

        public void setKeyboardFull(bool state)
        {
            onScreenKeyboard.IsKeyboardFull = state;
        }

        /// <summary>
        /// Builds a new LegacyRect from the current core rect on every call.
        /// </summary>
        public LegacyRect keyboardRect()
        {
            return new LegacyRect(onScreenKeyboard.KeyboardRect);
        }

        public void notifyUrlForKeyboardZones(Int32 viewID, string url)
        {
            // The direct cast throws InvalidCastException if the resource for this ID is a
            // non-null object of another type.
            var view = (WebView.Contracts.IWebView)viewManager.Get(viewID);

            if (view == null)
                return;

            if (view.IsBrowsable == false)
                return;

            // The URL is registered against the window handle of view 0, not against the view that
            // navigated, so every browsable view's URL is keyed to that one window.
            var parentView = (WebView.Contracts.IWebView)viewManager.Get(0);

            onScreenKeyboard.SetUrlForWindow(parentView.WindowHandle, url);
        }

        public void Dispose()
        {
            onScreenKeyboard.FullKeyboard -= onScreenKeyboard_FullKeyboard;
            onScreenKeyboard.NewLayout -= onScreenKeyboard_NewLayout;
            onScreenKeyboard.SmallKeyboard -= onScreenKeyboard_SmallKeyboard;
            onScreenKeyboard.VisibilityChange -= onScreenKeyboard_VisibilityChange;
            fullKeyboard.Clear();
            newLayout.Clear();
            smallKeyboard.Clear();
            visibilityChange.Clear();
        }
    }
}
