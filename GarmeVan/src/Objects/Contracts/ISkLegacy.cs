using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.windows.skLegacy.skLegacy")]
    public interface ISkLegacy
    {
        void logout();
        void quit();
        void restart();
        void showPasswordDialogOrQuit();
        string garmeVanDirectory();
        string executeScript(string script);
    }
}
