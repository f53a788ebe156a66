/*
 * Gives SiteRemote's registration data from the configuration and a blackboard kept in a SQLite
 * file. The blackboard is built on first use and shared by every later caller of this instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dralevio.Common;
using Dralevio.Data.Collections.SpecializedT;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>
    /// SiteRemote: the registration from the configuration's siteRemote section, and the local blackboard
    /// (Dralevio.Data's SQLite blackboard).
    /// </summary>
    public class SiteRemote : ISiteRemote
    {
        private readonly IGarmeVanLegacyConfig config;
        /// <summary>
        /// Lazy in its default thread-safe mode builds the blackboard at most once, on the first
        /// access to Blackboard rather than in the constructor.
        /// </summary>
        private readonly Lazy<IBlackboard> blackboard = new Lazy<IBlackboard>(() => new SiteRemoteBlackboard());

        public SiteRemote(IGarmeVanLegacyConfig config)
        {
            this.config = config;
        }

        public IBlackboard Blackboard
        {
            get { return blackboard.Value; }
        }

        public RegistrationData GetRegistrationData()
        {
            // Deserializes the siteRemote section into RegistrationData, and a missing section
            // gives null.
            return config.Config["siteRemote"]?.ToObject<RegistrationData>();
        }

        private class SiteRemoteBlackboard : IBlackboard
        {
            private readonly Dralevio.Collections.SpecializedT.IBlackboard board;

            public SiteRemoteBlackboard()
            {
                // The folder sits under the machine-wide CommonApplicationData. CreateDirectory
                // does nothing when the folder already exists.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRALEVIO", "GarmeVan");
                Directory.CreateDirectory(folder);
                board = k_SQLiteBlackboardManager.CreateForPath(SQLiteFactory.Instance, Path.Combine(folder, "blackboard.db"), null).Get("");
            }

            public IEnumerable<KeyValuePair<string, object>> GetAll(string keyPrefix)
            {
                // Appends '*' to the prefix, so "user." becomes "user.*". Each stored value is
                // unwrapped through p.Value.Value, and the list is materialized before returning.
                return board.FindAll(keyPrefix + "*").Select(p => new KeyValuePair<string, object>(p.Key, p.Value.Value)).ToList();
            }

            public void Set(string key, object value)
            {
                // Stores every value with r_Expirable.NeverExpiredTime.
                board.Set(key, new r_Expirable(value, r_Expirable.NeverExpiredTime));
            }

            public void Remove(string key)
            {
                board.Remove(key);
            }
        }
    }
}
