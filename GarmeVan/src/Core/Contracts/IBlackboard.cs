/*
 * Shared key/value store reached through ISiteRemote; GetAll selects entries by keyPrefix.
 */
using System.Collections.Generic;

namespace GarmeVan.Core.Contracts
{
    public interface IBlackboard
    {
        IEnumerable<KeyValuePair<string, object>> GetAll(string keyPrefix);

        void Set(string key, object value);

        void Remove(string key);
    }
}
