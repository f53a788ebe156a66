/*
 * Passes the session actions (logout, quit, restart and the password dialog) straight to the host
 * through Tell, and re-raises the host's Quit and Reset. The host's escape gesture is not
 * re-raised as an event but published on the event hub instead.
 */
using System;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's session flow: logout, quit, restart, its Quit/Reset events and the escape gesture.</summary>
    public class ProgramFlow : IProgramFlow
    {
        private readonly IGarmeVanLegacy legacy;

        public event Action<int> Quit;
        public event Action Reset;
        public event Action<string, int, string> EmulatedDeviceData;

        public ProgramFlow(IGarmeVanLegacy legacy, IEventHub eventHub)
        {
            this.legacy = legacy;
            // Each handler is wrapped in an explicit delegate type because a lambda can't be
            // attached to a dynamic object's events. The escape handler captures eventHub, which
            // is not kept in a field.
            legacy.Tell(o =>
            {
                o.ProgramFlow.Quit += new Action<int>(mode => Quit?.Invoke(mode));
                o.ProgramFlow.Reset += new Action(() => Reset?.Invoke());
                // Subscribers to this hub topic get null as the payload.
                o.EscapeGesture += new Action(() => eventHub.Publish("GarmeVan.Main.EscapeGestureDetected", null));
            });
        }

        public string GarmeVanDirectory
        {
            get { return legacy.Ask(o => (string)o.ProgramFlow.GarmeVanDirectory, null); }
        }

        public void PerformLogout()
        {
            legacy.Tell(o => o.ProgramFlow.PerformLogout());
        }

        public void PerformQuit()
        {
            legacy.Tell(o => o.ProgramFlow.PerformQuit());
        }

        public void PerformRestart()
        {
            legacy.Tell(o => o.ProgramFlow.PerformRestart());
        }

        public void ShowPasswordDialogOrQuit()
        {
            legacy.Tell(o => o.ProgramFlow.ShowPasswordDialogOrQuit());
        }
    }
}
