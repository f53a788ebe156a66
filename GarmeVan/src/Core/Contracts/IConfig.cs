/*
 * Supplies the configuration path and its content, both as strings.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IConfig
    {
        string GetConfigPath();

        string GetConfigContent();
    }
}
