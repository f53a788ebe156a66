using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.language")]
    public interface ILanguage
    {
        string twoLetterISOLanguageName();
        string getString(string id);
    }
}
