/*
 * Reports version numbers from this assembly's own AssemblyName, read afresh on each access. The
 * build time is the assembly file's last write time.
 */
using System;
using System.IO;
using System.Reflection;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The product's own assembly version; the build time is the assembly file's.</summary>
    public class ProductVersion : IVersion
    {
        private readonly Assembly assembly = typeof(ProductVersion).Assembly;

        private Version Version
        {
            get { return assembly.GetName().Version; }
        }

        public string BuildDateTime
        {
            // Gives local time in the sortable pattern yyyy-MM-ddTHH:mm:ss.
            get { return File.GetLastWriteTime(assembly.Location).ToString("s"); }
        }

        public int BuildNumber
        {
            get { return Version.Build; }
        }

        public int MajorVersion
        {
            get { return Version.Major; }
        }

        public int MinorVersion
        {
            get { return Version.Minor; }
        }

        public string VersionString
        {
            get { return Version.ToString(); }
        }
    }
}
