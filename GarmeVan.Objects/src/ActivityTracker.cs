/*
 * Turns screen-saver state into user idle and active notifications for script callbacks. The
 * constructor subscribes to the screen saver's begin and end events. Begin fires every registered
 * idle callback ID and end fires every registered active callback ID, both through the object
 * model. Activity is read as the inverse of whether the screen saver is running, and the idle
 * timeout is passed straight to the screen saver.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using System;
using System.Collections.Generic;

namespace GarmeVan.Objects
{
    public class ActivityTracker : IActivityTracker
    {
        private IObjectModel objectModel;
        private IEventHub eventHub;
        private IScreenSaver screenSaver;
        /// <summary>
        /// Callback IDs are kept in registration order and duplicates are allowed; unregistering
        /// removes only the first matching entry.
        /// </summary>
        private List<int> userIdleListeners = new List<int>();
        private List<int> userActiveListeners = new List<int>();

        public ActivityTracker(IObjectModel objectModel, IScreenSaver screenSaver, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.screenSaver = screenSaver;

            this.screenSaver.ScreenSaverBegin += this.screenSaver_ScreenSaverBegin;
            this.screenSaver.ScreenSaverEnd += this.screenSaver_ScreenSaverEnd;
        }

        void screenSaver_ScreenSaverEnd()
        {
            this.objectModel.InvokeCallback(this.userActiveListeners, true);
        }

        void screenSaver_ScreenSaverBegin()
        {
            this.objectModel.InvokeCallback(this.userIdleListeners, true);
        }

        public bool isUserActive()
        {
            return !this.screenSaver.IsScreenSaverRunning;
        }

        public void registerUserActiveListener(int callbackId)
        {
            this.userActiveListeners.Add(callbackId);
        }

        public void registerUserIdleListener(int callbackId)
        {
            this.userIdleListeners.Add(callbackId);
        }

        public void unregisterUserActiveListener(int callbackId)
        {
            this.userActiveListeners.Remove(callbackId);
        }

        public void unregisterUserIdleListener(int callbackId)
        {
            this.userIdleListeners.Remove(callbackId);
        }

        /// <summary>
        /// Changes when the screen saver starts, and with it when the idle callbacks fire.
        /// </summary>
        public void setIdleTimeout(UInt64 idleTimeout)
        {
            this.screenSaver.ChangeIdleTime(idleTimeout);
        }
    }
}
