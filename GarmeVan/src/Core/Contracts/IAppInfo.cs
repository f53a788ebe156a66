/*
 * Identity of the running app, which WebViewAppModule fills from the app.manifest and app.*
 * configuration keys at startup.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IAppInfo
    {
        bool IsRoot { get; set; }

        string AppGuid { get; set; }

        string InstanceId { get; set; }

        string Id { get; set; }

        string StartMode { get; set; }
    }
}
