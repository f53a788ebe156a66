/*
 * The app configuration passed as command-line argument config=<base64 of UTF-8 JSON>. Keys are
 * dotted paths into the JSON (app.manifest.type). Without config= the configuration is empty.
 */
using GarmeVan.Core.Contracts;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace GarmeVan.Core
{
    public class ApplicationConfig : IApplicationConfig
    {
        private readonly JObject config;

        public ApplicationConfig(ICommandLine commandLine)
        {
            var encoded = commandLine.GetArgument<string>("config");
            config = string.IsNullOrEmpty(encoded)
                ? new JObject()
                : JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(encoded)));
        }

        public T Get<T>(string key)
        {
            return Get(key, default(T));
        }

        /// <summary>defaultValue when the key is missing or null.</summary>
        public T Get<T>(string key, T defaultValue)
        {
            var token = config.SelectToken(key);
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
        }

        public bool Exists(string key)
        {
            return config.SelectToken(key) != null;
        }
    }
}
