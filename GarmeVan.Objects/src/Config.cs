/*
 * Exposes the core configuration's file path and content to script code by passing each call
 * unchanged to the core config given at construction.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Objects.Contracts;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Objects
{
    public class Config : GarmeVan.Objects.Contracts.IConfig
    {
        GarmeVan.Core.Contracts.IConfig coreConfig;

        public Config(IObjectModel objectModel, GarmeVan.Core.Contracts.IConfig config)
        {
            this.coreConfig = config;
        }

        public string getConfigPath()
        {
            return this.coreConfig.GetConfigPath();
        }

        public string getConfigContent()
        {
            return this.coreConfig.GetConfigContent();
        }

    }
}
