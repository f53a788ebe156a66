/*
 * Adapts the core blackboard to the script-facing contract. Reads return entries with both
 * capitalisations of key and value filled in. Writes can carry a type name, in which case the JSON
 * value is deserialised to that type before it is stored. Values written without a type name are
 * stored as the raw JSON string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts.SiteRemote;



namespace GarmeVan.Objects.SiteRemote
{
    public class Blackboard : GarmeVan.Objects.Contracts.SiteRemote.IBlackboard
    {
        private GarmeVan.Core.Contracts.IBlackboard blackboard;

        public Blackboard(ISiteRemote coreSiteRemote)
        {
            this.blackboard = coreSiteRemote.Blackboard;
        }

        public GarmeVan.Objects.Contracts.SiteRemote.BlackboardEntry[] getAll(string keyPrefix)
        {
            // Key/key and Value/value receive the same data, so callers using either casing see
            // it.
            return blackboard.GetAll(keyPrefix).Select(r => new GarmeVan.Objects.Contracts.SiteRemote.BlackboardEntry()
                {
                    Key = r.Key,
                    key = r.Key,
                    Value = r.Value,
                    value = r.Value
            }).ToArray();
        }

        public void set(string key, string jsonValue, string valueType)
        {
            // Without a type name, the two-string call resolves to set(string, object) and stores
            // jsonValue unparsed.
            if (valueType == null)
            {
                set(key, jsonValue);
            }
            else
            {
                // only the plain values (and arrays of them) that the blackboard stores by type
                var type = Type.GetType(valueType);
                // For arrays the check applies to the element type: "System.Int32[]" checks Int32
                // and passes, while "System.Object" fails and throws. Type.GetType returns null
                // for a name it cannot resolve, and that is rejected too.
                var elementType = type != null && type.IsArray ? type.GetElementType() : type;
                if (elementType == null || !(elementType.IsPrimitive || elementType == typeof(string) || elementType == typeof(decimal)
                    || elementType == typeof(DateTime) || elementType == typeof(Guid) || elementType == typeof(TimeSpan)))
                    throw new ArgumentException("Not a blackboard value type: " + valueType);
                // Deserialises into the full type, array included, so the stored object matches
                // valueType.
                var value = JsonConvert.DeserializeObject(jsonValue, type);

                set(key, value);
            }
        }

        public void set(string key, object value)
        {
            blackboard.Set(key, value);
        }


        public void remove(string key)
        {
            blackboard.Remove(key);
        }
    }
}
