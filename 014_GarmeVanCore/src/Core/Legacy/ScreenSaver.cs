using System;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's screen saver; here started and stopped on request only (no idle detection).</summary>
    public class ScreenSaver : IScreenSaver
    {
        public event Action ScreenSaverBegin;
        public event Action ScreenSaverEnd;

        public bool IsScreenSaverRunning { get; private set; }

        public void Start()
        {
            if (!IsScreenSaverRunning)
            {
                IsScreenSaverRunning = true;
                ScreenSaverBegin?.Invoke();
            }
        }

        public void Stop()
        {
            if (IsScreenSaverRunning)
            {
                IsScreenSaverRunning = false;
                ScreenSaverEnd?.Invoke();
            }
        }

        public void ChangeIdleTime(ulong idleTime)
        {
        }
    }
}
