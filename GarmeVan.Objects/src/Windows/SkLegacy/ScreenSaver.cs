/*
 * Relays the core screen saver to script callers. Start, stop, idle-time changes and the running
 * check pass straight through. The core begin and end events are forwarded through the object
 * model to two separate lists of callback IDs. The handlers are attached in the constructor and
 * stay attached until Dispose removes them and clears both lists.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class ScreenSaver : IScreenSaver, IDisposable
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IScreenSaver screenSaver;
        private IEventHub eventHub;

        /// <summary>
        /// Filled by onScreenSaverBegin and onScreenSaverEnd. IDs are never removed one at a time;
        /// both lists are only cleared together in Dispose.
        /// </summary>
        private List<Int32> screenSaverBegin = new List<int>();
        private List<Int32> screenSaverEnd = new List<int>();

        public ScreenSaver(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IScreenSaver screenSaver, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.screenSaver = screenSaver;
            this.screenSaver.ScreenSaverBegin += screenSaver_ScreenSaverBegin;
            this.screenSaver.ScreenSaverEnd += screenSaver_ScreenSaverEnd;
        }

        void screenSaver_ScreenSaverEnd()
        {
            objectModel.InvokeCallback(screenSaverEnd, true);
        }

        void screenSaver_ScreenSaverBegin()
        {
            objectModel.InvokeCallback(screenSaverBegin, true);
        }

        public bool isScreenSaverRunning()
        {
            return screenSaver.IsScreenSaverRunning;
        }

        public void onScreenSaverBegin(Int32 callbackID)
        {
            screenSaverBegin.Add(callbackID);
        }

        public void onScreenSaverEnd(Int32 callbackID)
        {
            screenSaverEnd.Add(callbackID);
        }

        public void start()
        {
            screenSaver.Start();
        }

        public void stop()
        {
            screenSaver.Stop();
        }

        public void changeIdleTime(UInt64 idleTime)
        {
            // The idle time is passed unchanged as an unsigned 64-bit value, and the core service
            // decides its unit.
            screenSaver.ChangeIdleTime(idleTime);
        }

        public void Dispose()
        {
            screenSaver.ScreenSaverBegin -= screenSaver_ScreenSaverBegin;
            screenSaver.ScreenSaverEnd -= screenSaver_ScreenSaverEnd;
            screenSaverBegin.Clear();
            screenSaverEnd.Clear();
        }
    }
}
