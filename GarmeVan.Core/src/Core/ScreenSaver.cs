/*
 * Forwards screen saver commands to the host through Tell and re-raises the host's Begin and End
 * as ScreenSaverBegin and ScreenSaverEnd. IsScreenSaverRunning asks the host on every read.
 */
using System;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's screen saver, one for every process the host serves.</summary>
    public class ScreenSaver : IScreenSaver
    {
        private readonly IGarmeVanLegacy legacy;

        public event Action ScreenSaverBegin;
        public event Action ScreenSaverEnd;

        public ScreenSaver(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
            // Explicit delegate types are needed because lambdas can't be attached to a dynamic
            // object's events. Each event is read when the host fires, so later subscribers are
            // reached too.
            legacy.Tell(o =>
            {
                o.ScreenSaver.Begin += new Action(() => ScreenSaverBegin?.Invoke());
                o.ScreenSaver.End += new Action(() => ScreenSaverEnd?.Invoke());
            });
        }

        public bool IsScreenSaverRunning
        {
            get { return legacy.Ask(o => (bool)o.ScreenSaver.IsRunning, false); }
        }

        public void Start()
        {
            legacy.Tell(o => o.ScreenSaver.Start());
        }

        public void Stop()
        {
            legacy.Tell(o => o.ScreenSaver.Stop());
        }

        public void ChangeIdleTime(ulong idleTime)
        {
            // Passes idleTime on unchanged, so its unit is whatever the host uses.
            legacy.Tell(o => o.ScreenSaver.ChangeIdleTime(idleTime));
        }
    }
}
