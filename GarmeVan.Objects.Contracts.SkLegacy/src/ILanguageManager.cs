/*
 * Declares the RPC interface for getting and setting the current language by ISO code and for
 * registering a callback on language changes.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.languageManager")]
    public interface ILanguageManager
    {
        string getCurrentLanguage();
        void setCurrentLanguage(string iso);
        void onLanguageChange(int callbackID);
    }
}
