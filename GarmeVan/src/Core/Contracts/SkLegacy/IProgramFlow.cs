/*
 * Program lifecycle: events signal quit, reset and emulated device input, and the Perform methods
 * request logout, quit or restart, alongside ShowPasswordDialogOrQuit.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IProgramFlow
    {
        /// <summary>Argument: the shutdown mode.</summary>
        event Action<int> Quit;

        event Action Reset;

        /// <summary>Arguments: deviceId, keyCode, character.</summary>
        event Action<string, int, string> EmulatedDeviceData;

        string GarmeVanDirectory { get; }

        void PerformLogout();

        void PerformQuit();

        void PerformRestart();

        void ShowPasswordDialogOrQuit();
    }
}
