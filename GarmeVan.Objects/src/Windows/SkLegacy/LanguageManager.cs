/*
 * Bridges the core language manager to script callers and to the embedded browser. A core language
 * change goes to every registered callback ID through the object model and is pushed to the
 * browser as a setLanguage command. A keyboard layout change is pushed to the browser as
 * setKeyboardLayout only. The core event handlers are attached in the constructor and stay
 * attached until Dispose detaches them and clears the IDs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class LanguageManager : ILanguageManager, IDisposable
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.ILanguageManager languageManager;
        private IEventHub eventHub;
        private readonly ICefAppCommands appCommands;

        /// <summary>
        /// Callback IDs registered through onLanguageChange, kept in registration order; duplicates
        /// are not filtered.
        /// </summary>
        private List<Int32> languageChange = new List<int>();

        public LanguageManager(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.ILanguageManager languageManager, IEventHub eventHub, ICefAppCommands appCommands)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.languageManager = languageManager;
            this.appCommands = appCommands;
            this.languageManager.LanguageChange += languageManager_LanguageChange;
            this.languageManager.KeyboardLayoutChange += languageManager_KeyboardLayoutChange;
        }

        void languageManager_KeyboardLayoutChange(int keyboardLayoutHandle)
        {
            // The layout handle is sent as an integer JSON token, and any result of the browser
            // call is discarded.
            appCommands.ExecuteMethodIgnoreResult("setKeyboardLayout", (JToken)(keyboardLayoutHandle));
        }


        void languageManager_LanguageChange(string isoCode)
        {
            // Script callbacks run before the browser is told, and both receive the same ISO code
            // from the core event.
            objectModel.InvokeCallback(languageChange, true, isoCode);
            appCommands.ExecuteMethodIgnoreResult("setLanguage", (JToken)isoCode);
        }

        public string getCurrentLanguage()
        {
            return languageManager.CurrentLanguage;
        }

        public void setCurrentLanguage(string iso)
        {
            // The value sent to the browser is read back from the core manager after the set, so
            // the browser gets what the core reports rather than the raw argument.
            languageManager.CurrentLanguage = iso;

            //inform CEF also
            {
                appCommands.ExecuteMethodIgnoreResult("setLanguage", (JToken)(languageManager.CurrentLanguage));
            }
        }

        public void onLanguageChange(Int32 callbackID)
        {
            languageChange.Add(callbackID);
        }

        private CultureInfo ISOToCulture(string iso)
        {
            // Matching ignores case on the culture name, so "EN-us" matches "en-US"; if no culture
            // matches, CultureNotFoundException is thrown.
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (culture.Name.Equals(iso, StringComparison.InvariantCultureIgnoreCase))
                    return culture;
            }
            throw new CultureNotFoundException();
        }

        public void Dispose()
        {
            languageManager.LanguageChange -= languageManager_LanguageChange;
            languageManager.KeyboardLayoutChange -= languageManager_KeyboardLayoutChange;
            languageChange.Clear();
        }
    }
}
