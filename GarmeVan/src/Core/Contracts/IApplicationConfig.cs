/*
 * Keyed configuration lookup; WebViewAppModule passes fallbacks through the two-argument Get and
 * tests keys with Exists.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IApplicationConfig
    {
        T Get<T>(string key);

        T Get<T>(string key, T defaultValue);

        bool Exists(string key);
    }
}
