/*
 * Checks the Core services built on the legacy host, each against a kiosk configuration and host
 * settings that Host writes to a fresh temp folder, or against the shared Container built without
 * that setting. Host points GARMEVAN_LEGACYHOST_SETTINGS at its settings file only while
 * InitializeModules runs, so the services read the settings while the container is built, and this
 * class is kept out of parallel runs. Several checks go by side effects, such as a file that touch
 * creates or a download moved into place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarmeVan.Base;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using Microsoft.Practices.Unity;
using Xunit;

namespace GarmeVan.Tests.CoreServices
{
    /// <summary>Not in parallel: the legacy host stand-in reads its settings path from the environment.</summary>
    [CollectionDefinition("CoreServices", DisableParallelization = true)]
    public class CoreServicesCollection
    {
    }

    [Collection("CoreServices")]
    public class CoreServicesTests
    {
        /// <summary>
        /// Built on first use and then shared by every test that uses it; Host clears the variable
        /// in finally, so an earlier Host call cannot leave it set for this build.
        /// </summary>
        private static readonly Lazy<IUnityContainer> Container =
            new Lazy<IUnityContainer>(() => Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module) }));

        /// <summary>A container whose legacy host's settings name the given kiosk configuration (null: no host).</summary>
        private static IUnityContainer Host(string kioskConfig, string hostSettings = "")
        {
            string dir = Path.Combine(Path.GetTempPath(), "garmevan-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // With null no files are written, so the variable names a settings file that does not
            // exist and no host object is expected.
            if (kioskConfig != null)
            {
                File.WriteAllText(Path.Combine(dir, "config.json"), kioskConfig);
                // hostSettings is pasted after configFile inside the settings object, so it must
                // start with a comma, e.g. { "configFile": "config.json", "traywindow": {...} }.
                File.WriteAllText(Path.Combine(dir, "settings.json"), "{ \"configFile\": \"config.json\"" + hostSettings + " }");
            }
            Environment.SetEnvironmentVariable("GARMEVAN_LEGACYHOST_SETTINGS", Path.Combine(dir, "settings.json"));
            try
            {
                var container = Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module) });
                Assert.Equal(kioskConfig != null, container.Resolve<IGarmeVanLegacy>().HasGarmeVanObject);
                return container;
            }
            finally
            {
                Environment.SetEnvironmentVariable("GARMEVAN_LEGACYHOST_SETTINGS", null);
            }
        }

        [Fact]
        public void LegacyHostAndConfiguration_PresentAndAbsent()
        {
            var legacy = Container.Value.Resolve<IGarmeVanLegacy>();
            Assert.True(legacy.HasGarmeVanObject);
            Assert.Equal("6f1c2d3e-4a5b-4c6d-8e7f-901a2b3c4d5e", legacy.EvalOnCOMThread<string>(() => legacy.GarmeVanObject.ComputerGUID));
            Assert.Contains("\"apps\"", Container.Value.Resolve<IConfig>().GetConfigContent());
            Assert.True((bool)Container.Value.Resolve<IGarmeVanLegacyConfig>().Config["logging"]["removeQueryParametersFromUrl"]);
            Assert.True(legacy.HasObjectModelAccess(new Uri("http://127.0.0.1:8080/page.html")));
            Assert.False(legacy.HasObjectModelAccess(new Uri("http://example.com/")));

            var absent = Host(null);
            Assert.Null(absent.Resolve<IConfig>().GetConfigContent());
            // Without a host the configuration content is null, yet the legacy configuration still
            // has a system section.
            Assert.NotNull(absent.Resolve<IGarmeVanLegacyConfig>().Config["system"]);
            legacy = absent.Resolve<IGarmeVanLegacy>();
            Assert.Null(legacy.ExecuteScript("1"));
            Assert.True(legacy.HasObjectModelAccess(new Uri("file:///tmp/page.html")));
            Assert.False(legacy.HasObjectModelAccess(new Uri("http://127.0.0.1:8080/page.html")));
            Assert.Throws<NotSupportedException>(() => absent.Resolve<IGarmeVanLegacyBrowserWindow>().Create(0, 0, 100, 100, "about:blank"));
        }

        [Fact]
        public void ProgramFlow_RaisesTheHostsEvents()
        {
            var programFlow = Container.Value.Resolve<IProgramFlow>();
            var events = new List<string>();
            programFlow.Quit += mode => events.Add("quit " + mode);
            programFlow.Reset += () => events.Add("reset");

            programFlow.PerformRestart();
            programFlow.PerformLogout();

            // The list is checked right after the calls, so Quit (mode 1 for a restart) and Reset
            // must be raised before the calls return.
            Assert.Equal(new[] { "quit 1", "reset" }, events);
        }

        [Fact]
        public void HostServices_FollowTheHostsSettings()
        {
            string marker = Path.Combine(Path.GetTempPath(), "garmevan-app-" + Guid.NewGuid().ToString("N"));
            var host = Host("{}", ", \"traywindow\": { \"height\": 40, \"visible\": true }, \"onScreenKeyboard\": { \"top\": 500, \"right\": 800, \"docked\": true }," +
                " \"applications\": [{ \"path\": \"/usr/bin/touch\", \"arguments\": \"" + marker + "\" }]");
            Assert.Equal(40, host.Resolve<IGarmeVanLegacyTraywindowInfo>().Height);
            var keyboard = host.Resolve<IOnScreenKeyboard>();
            // Only top and right come from the settings; the other sides of the Rect stay 0.
            Assert.Equal(new Rect { Top = 500, Right = 800 }, keyboard.KeyboardRect);
            Assert.True(keyboard.IsKeyboardDocked);
            var apps = host.Resolve<IExternalApps>();
            // Only applications listed in the host settings run: an unlisted path gives false, and
            // the listed one runs with its configured arguments, which create the marker file.
            Assert.False(apps.TryRunLegacy("/usr/bin/other", false));
            Assert.True(apps.TryRunLegacy("/usr/bin/touch", false));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(marker), 5000));
            File.Delete(marker);
        }

        [Fact]
        public void SurfRestrictions_FollowTheConfiguration()
        {
            var restricted = Host("{ \"schemes\": { \"blocked\": [\"ftp\"] }, \"surfArea\": { \"allowedUrls\": [\"https://kiosk.example/\"] }, \"dialogs\": { \"maxAllowedWindows\": 3 } }");
            // Scheme names match regardless of case, so the ftp entry blocks FTP.
            Assert.False(restricted.Resolve<ISchemes>().IsSchemeAllowed("FTP"));
            Assert.True(restricted.Resolve<ISchemes>().IsSchemeAllowed("https"));
            var surfArea = restricted.Resolve<ISurfArea>();
            Assert.True(surfArea.CanFilter);
            // The host name matches in any case, and /a lies under the allowed URL.
            Assert.Equal(SurfAreaRestriction.Allowed, surfArea.CheckRestrictions("https://KIOSK.example/a", false));
            Assert.Equal(SurfAreaRestriction.NotAllowed, surfArea.CheckRestrictions("https://other.example/", true));
            Assert.Equal(3, restricted.Resolve<IDialogs>().MaxAllowedWindows);

            var unrestricted = Host("{}");
            Assert.True(unrestricted.Resolve<ISchemes>().IsSchemeAllowed("ftp"));
            Assert.Equal(SurfAreaRestriction.Allowed, unrestricted.Resolve<ISurfArea>().CheckRestrictions("https://other.example/", false));
        }

        [Fact]
        public void Downloads_CheckedAgainstTheConfigurationAndMovedIntoPlaceWhenComplete()
        {
            var downloads = Host("{ \"downloads\": { \"enabled\": true, \"allowedUrls\": [\"https://files.example/\"], \"maxSizeInBytes\": 1000 } }").Resolve<IDownloadManager>();
            Assert.True(downloads.Enabled);
            Assert.Equal(1000, downloads.MaxPerDownloadSizeInBytes);
            Assert.False(downloads.IsUrlForbidden("https://files.example/a.txt"));
            // Download URLs are checked against allowedUrls the same way, and downloads stay
            // disabled without a downloads section.
            Assert.True(downloads.IsUrlForbidden("https://other.example/a.txt"));
            Assert.False(Host("{}").Resolve<IDownloadManager>().Enabled);

            var events = new List<string>();
            downloads.NewDownload += d => events.Add("new");
            downloads.ProgressChanged += d => events.Add("progress " + d.ReceivedBytes);
            downloads.StatusChanged += d => events.Add("status " + d.Status);
            string name = "core-test-" + Guid.NewGuid().ToString("N") + ".txt";
            var download = downloads.CreateDownload(7, "https://files.example/a.txt", "text/plain", name);
            Assert.Same(download, downloads.GetDownload(7));
            File.WriteAllText(download.TemporaryDestination, "data");
            download.ReceivedBytes = 4;
            // Each property set raises its event at once, so the list is complete right after;
            // Complete moves the temporary file to Destination, whose name ends with the given
            // one.
            download.Status = DownloadStatus.Complete;

            Assert.Equal(new[] { "new", "progress 4", "status Complete" }, events);
            Assert.Equal("data", File.ReadAllText(download.Destination));
            Assert.EndsWith(name, download.Destination);
            File.Delete(download.Destination);
        }

        [Fact]
        public void SiteRemote_RegistrationFromTheConfigurationAndBlackboardByPrefix()
        {
            var siteRemote = Container.Value.Resolve<ISiteRemote>();
            Assert.Equal("127.0.0.1", siteRemote.GetRegistrationData().server);
            Assert.Null(Host("{}").Resolve<ISiteRemote>().GetRegistrationData());

            // A fresh GUID in the prefix keeps these keys apart from any other entries on the
            // shared container's blackboard.
            string prefix = "coreTest" + Guid.NewGuid().ToString("N") + ".";
            var blackboard = siteRemote.Blackboard;
            blackboard.Set(prefix + "a", "one");
            blackboard.Set(prefix + "b", 2);
            blackboard.Set("other" + prefix, "x");
            // GetAll takes only keys that start with the prefix, so the key that merely contains
            // it is left out.
            Assert.Equal(new[] { prefix + "a:one", prefix + "b:2" }, blackboard.GetAll(prefix).Select(p => p.Key + ":" + p.Value).OrderBy(s => s));

            blackboard.Remove(prefix + "a");
            // Removing the outside key leaves the prefixed ones; the last Remove clears this
            // test's remaining key.
            blackboard.Remove("other" + prefix);
            Assert.Equal(new[] { prefix + "b" }, blackboard.GetAll(prefix).Select(p => p.Key));
            blackboard.Remove(prefix + "b");
        }

        [Fact]
        public void System_RunsTheConfiguredCommand()
        {
            string marker = Path.Combine(Path.GetTempPath(), "garmevan-logoff-" + Guid.NewGuid().ToString("N"));
            // logoffCommand is run as a command line, here touch on the marker path, so the file
            // shows that Logoff ran it.
            Host("{ \"system\": { \"logoffCommand\": \"touch " + marker + "\" } }").Resolve<ISystem>().Logoff();
            Assert.True(SpinWait.SpinUntil(() => File.Exists(marker), 5000));
            File.Delete(marker);
        }
    }
}
