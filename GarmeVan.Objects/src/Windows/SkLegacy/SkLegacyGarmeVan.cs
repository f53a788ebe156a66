/*
 * Forwards the object model's logout, quit, restart and password-or-quit requests to the core
 * program flow. It also reads the GarmeVan directory from the program flow and passes scripts to
 * the core legacy service for execution.
 */
using System;
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class SkLegacyGarmeVan : Contracts.ISkLegacy, IDisposable
    {
        private Core.Contracts.SkLegacy.IProgramFlow programFlow;
        private Core.Contracts.IGarmeVanLegacy skLegacy;

        /// <summary>
        /// Set by the first logout and never cleared here. Only the first logout call on an
        /// instance reaches PerformLogout, and later calls do nothing.
        /// </summary>
        private bool isLoggingOut = false;

        public SkLegacyGarmeVan(Core.Contracts.SkLegacy.IProgramFlow programFlow, Core.Contracts.IGarmeVanLegacy skLegacy)
        {
            this.programFlow = programFlow;
            this.skLegacy = skLegacy;
        }

        public void logout()
        {
            if (isLoggingOut == false)
            {
                isLoggingOut = true;
                programFlow.PerformLogout();
            }
        }

        public void quit()
        {
            programFlow.PerformQuit();
        }

        public void restart()
        {
            programFlow.PerformRestart();
        }

        public void showPasswordDialogOrQuit()
        {
            programFlow.ShowPasswordDialogOrQuit();
        }

        public string garmeVanDirectory()
        {
            return programFlow.GarmeVanDirectory;
        }

        public string executeScript(string script)
        {
            return skLegacy.ExecuteScript(script);
        }

        public void Dispose()
        {
        }
    }
}
