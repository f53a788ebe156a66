/*
 * Resolves named environment values for script code and expands $(name) placeholders in text using
 * the same lookup. getVariable matches names case-insensitively against a fixed set drawn from the
 * registry, site remote registration, version and app info, the legacy COM object and a build
 * compatibility file. Any other name falls back to the process environment variable of the same
 * name. The engine version is parsed once and cached in a field; every other value is read fresh
 * on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using System.IO;

namespace GarmeVan.Objects.System
{
    public class Environment : IDisposable, IEnvironment
    {
        private GarmeVan.Core.Contracts.IAppInfo appConfig;
        private GarmeVan.Core.Contracts.SkLegacy.IVersion version;

        private IGarmeVanLegacy garmeVanLegacy;

        private ISiteRemote siteRemote;

        /// <summary>
        /// Cache for GetChromiumVersion; null means the file has not been read yet.
        /// </summary>
        private string chromiumVersion;

        public Environment(IObjectModel objectModel, GarmeVan.Core.Contracts.IAppInfo appConfig, GarmeVan.Core.Contracts.SkLegacy.IVersion version,
            IGarmeVanLegacy garmeVanLegacy, ISiteRemote siteRemote)
        {
            this.appConfig = appConfig;
            this.version = version;
            this.garmeVanLegacy = garmeVanLegacy;
            this.siteRemote = siteRemote;
        }


        public void Dispose()
        {
        }

        public string getVariable(string name)
        {
            // Null or empty names return null, which expand turns into an empty replacement.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // Names are compared lower-cased, so "Platform" and "PLATFORM" hit the same case. The
            // fallback below uses the original spelling.
            switch (name.ToLowerInvariant())
            {
                // ======================
                // Misc GarmeVan Env Variables
                // ======================

                case "garmevanstartscreencontentfolder":
                    // Registry.GetValue returns null when the key is missing and the "" default
                    // when the value is. Both, and any non-string value, end up as an empty
                    // string, with backslashes turned into forward slashes.
                    return (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRALEVIO\\GarmeVan", "StartScreenContentDir", "") as string ?? "").Replace("\\", "/");

                case "garmevancontentfolder":
                    return (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRALEVIO\\GarmeVan", "ContentDir", "") as string ?? "").Replace("\\", "/");

                case "garmevanpath":
                    // Here backslashes are kept and only trailing ones are removed, so "C:\App\"
                    // becomes "C:\App".
                    return (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRALEVIO\\GarmeVan", "InstallDir", "") as string ?? "").TrimEnd('\\');

                // ======================
                // SiteRemote data
                // ======================

                case "siteremoteservername":
                    {
                        // Any failure while reading registration data becomes null rather than an
                        // exception.
                        try
                        {
                            var reg = siteRemote.GetRegistrationData();
                            return reg?.server;
                        }
                        catch
                        {
                            return null;
                        }
                    }

                case "siteremoteserverport":
                    {
                        try
                        {
                            var reg = siteRemote.GetRegistrationData();
                            // With no registration data, ?. makes the whole expression null
                            // instead of calling ToString.
                            return reg?.port.ToString();
                        }
                        catch
                        {
                            return null;
                        }
                    }


                case "downloadcachepath":
                    return Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData), @"DRALEVIO\GarmeVan\cache\downloads");


                case "garmevanngassetspath":
                    return Path.Combine(Path.GetDirectoryName(global::System.Reflection.Assembly.GetExecutingAssembly().Location), "assets");


                case "platform":
                    return "windows";

                case "isrootapp":
                    return appConfig.IsRoot.ToString();

                case "builddatetime":
                    return version.BuildDateTime;

                case "buildnumber":
                    return version.BuildNumber.ToString();

                case "majorversion":
                    return version.MajorVersion.ToString();

                case "minorversion":
                    return version.MinorVersion.ToString();

                case "versionstring":
                    return version.VersionString;

                case "computername":
                    return global::System.Environment.MachineName;

                case "computerguid":
                    {
                        // Without the legacy object, these two variables fall back to fixed
                        // defaults: the empty Guid's string form and "false".
                        if (garmeVanLegacy.HasGarmeVanObject)
                        {
                            // The property is read on the COM thread through EvalOnCOMThread.
                            return garmeVanLegacy.EvalOnCOMThread<string>(() => garmeVanLegacy.GarmeVanObject.ComputerGUID);
                        }

                        return Guid.Empty.ToString();
                    }

                case "runningaslimiteduser":
                    {
                        if (garmeVanLegacy.HasGarmeVanObject)
                        {
                            return garmeVanLegacy.EvalOnCOMThread<string>(() => garmeVanLegacy.GarmeVanObject.Security.RunningAsLimitedUser.ToString().ToLowerInvariant());
                        }
                        return "false";
                    }


                case "chromiumversion":
                    return GetChromiumVersion();
            }

            // Unknown names query the process environment, which returns null when the variable is
            // absent.
            return global::System.Environment.GetEnvironmentVariable(name);
        }

        private string GetChromiumVersion()
        {
            if (chromiumVersion != null)
            {
                return chromiumVersion;
            }

            // Reads the compatibility file from a Chromium folder beside the assembly's directory.
            // A missing file throws out of getVariable.
            var fileContent = File.ReadAllText(Path.Combine(Path.GetDirectoryName(global::System.Reflection.Assembly.GetExecutingAssembly().Location), "..\\Chromium\\CHROMIUM_BUILD_COMPATIBILITY.txt"));

            var startChromiumVersionExp = "'chromium_checkout': 'refs/tags/";
            // The version is the text between the marker and the next single quote:
            // "...refs/tags/1.2.3'" gives "1.2.3".
            var startVersionIndex = fileContent.IndexOf(startChromiumVersionExp) + startChromiumVersionExp.Length;

            var endVersionIndex = fileContent.IndexOf("'", startVersionIndex);

            // The result is stored before returning, so later calls skip the file read.
            chromiumVersion = fileContent.Substring(startVersionIndex, endVersionIndex - startVersionIndex);

            return chromiumVersion;
        }


        public string expand(string text)
        {
            // Captures the text between "$(" and the first ")", so "$()" yields an empty name.
            var matches = new global::System.Text.RegularExpressions.Regex(@"\$\(([^)]*)\)");

            List<string> variables = new List<string>();

            foreach (global::System.Text.RegularExpressions.Match match in matches.Matches(text))
            {
                if(match.Groups.Count > 1)
                {
                    variables.Add(match.Groups[1].Value ?? string.Empty);
                }
            }

            // Each distinct name is looked up once, and Replace then substitutes all of its
            // occurrences.
            variables = variables.Distinct().ToList();

            foreach (var variable in variables)
            {
                // Unknown or null-valued variables become an empty string. For example,
                // "$(platform)-$(Nope)" becomes "windows-" when there is no Nope environment
                // variable.
                text = text.Replace("$(" + variable + ")", getVariable(variable) ?? string.Empty);
            } 

            return text;
        }



        public string os()
        {
            return "windows";
        }
    }
}
