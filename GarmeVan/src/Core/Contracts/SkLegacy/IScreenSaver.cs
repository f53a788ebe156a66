/*
 * Screen saver control: start, stop, idle time setting, a running flag and begin/end events.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IScreenSaver
    {
        event Action ScreenSaverBegin;

        event Action ScreenSaverEnd;

        bool IsScreenSaverRunning { get; }

        void Start();

        void Stop();

        void ChangeIdleTime(ulong idleTime);
    }
}
