/*
 * Exposes session-level actions and event listeners to scripts. Logout, quit, restart and the
 * password dialog are passed to the legacy layer. Custom commands are sent through
 * ICustomCommands. Scripts register integer callback handles in five lists. The constructor wires
 * the escape-gesture hub event, the program-flow quit, reset and emulated-device-data events, and
 * incoming custom commands. Each of these invokes every handle in its list through the object
 * model. Lists accept duplicates, so a handle registered twice is called twice per event.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using System;
using System.Collections.Generic;
using IVersion = GarmeVan.Core.Contracts.SkLegacy.IVersion;

namespace GarmeVan.Objects
{
    public class GarmeVanSession : IGarmeVan
    {
        public GarmeVanSession(IEventHub eventHub, IObjectModel objectModel, ISkLegacy skLegacy, IProgramFlow programFlow, IVersion version, ICustomCommands customCommands)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.skLegacy = skLegacy;
            this.programFlow = programFlow;
            this.version = version;
            this.customCommands = customCommands;

            // Escape-gesture listeners are called one by one with no arguments. The hub's args are
            // not passed on.
            this.eventHub.Subscribe("GarmeVan.Main.EscapeGestureDetected", args =>
            {
                // This iterates the live list, unlike the other events, which hand the whole list
                // to InvokeCallback to be copied.
                foreach (var item in escapeGestureListeners)
                {
                    objectModel.InvokeCallback(item);
                }
            });

            this.programFlow.Quit += (shutDownMode) => {
                // The shutdown mode is not forwarded, so each quit handle is called with no
                // arguments.
                objectModel.InvokeCallback(quitListeners, false);
            };

            this.programFlow.Reset += () => {
              objectModel.InvokeCallback(resetListeners, false);
            };

            this.programFlow.EmulatedDeviceData += (deviceId, keyCode, character) =>
            {
                // Each device-data listener receives deviceId, keyCode and character as callback
                // arguments, in that order.
                objectModel.InvokeCallback(deviceDataListeners, false, deviceId, keyCode, character);
            };

            this.customCommands.CustomCommandReceived += (command, argument) => {
                // Listeners receive the command first, then its argument.
                objectModel.InvokeCallback(customCommandListeners, false, command, argument);         
            };
        }

        public void logout()
        {
            this.skLegacy.logout();
        }

        public void quit()
        {
            this.skLegacy.quit();
        }

        public void restart()
        {
            this.skLegacy.restart();
        }

        public void showPasswordDialogOrQuit()
        {
            this.skLegacy.showPasswordDialogOrQuit();
        }

        public void registerEscGestureListener(int handle)
        {
            // No duplicate check is made. Registering the same handle twice makes the escape
            // gesture call it twice.
            this.escapeGestureListeners.Add(handle);
        }

        public void unregisterEscGestureListener(int handle)
        {
            // List.Remove drops only the first occurrence and ignores handles that are not
            // present. This applies to every unregister method here.
            this.escapeGestureListeners.Remove(handle);
        }

        public void registerQuitListener(int handle)
        {
            this.quitListeners.Add(handle);
        }

        public void unregisterQuitListener(int handle)
        {
            this.quitListeners.Remove(handle);
        }

        public void registerResetListener(int handle)
        {
            this.resetListeners.Add(handle);
        }

        public void unregisterResetListener(int handle)
        {
            this.resetListeners.Remove(handle);
        }

        public void registerDeviceDataListener(int handle)
        {
            this.deviceDataListeners.Add(handle);
        }

        public void unregisterDeviceDataListener(int handle)
        {
            this.deviceDataListeners.Remove(handle);
        }

        public string garmeVanDirectory()
        {
            return this.skLegacy.garmeVanDirectory();
        }

        public string getVersionName()
        {
            // Returns the version string from the injected IVersion, not from the legacy layer.
            return this.version.VersionString;
        }

        public void registerCustomCommandListener(int handle)
        {
            this.customCommandListeners.Add(handle);
        }

        public void unregisterCustomCommandListener(int handle)
        {
            this.customCommandListeners.Remove(handle);
        }

        public void sendCustomCommand(string command, string argument)
        {
            // Outgoing commands go only to ICustomCommands. Whether this session's own
            // custom-command listeners see them depends on that service raising
            // CustomCommandReceived.
            this.customCommands.SendCustomCommand(command, argument);
        }

        private IEventHub eventHub;
        private IObjectModel objectModel;
        private ISkLegacy skLegacy;
        private IProgramFlow programFlow;
        private ICustomCommands customCommands;
        private IVersion version;
        /// <summary>
        /// Each list holds script callback handles for one event. The subscriptions made in the
        /// constructor read these lists when their event fires.
        /// </summary>
        private List<int> escapeGestureListeners = new List<int>();
        private List<int> quitListeners = new List<int>();
        private List<int> resetListeners = new List<int>();
        private List<int> deviceDataListeners  = new List<int>();
        private List<int> customCommandListeners = new List<int>();
    }
}
