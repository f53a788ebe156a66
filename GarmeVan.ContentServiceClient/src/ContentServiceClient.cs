/*
 * Keeps a local pipe server informed of the content app's configuration and of whether the user is
 * active. A background thread connects to the named pipe "GarmeVanContent" as a write-only client.
 * It first sends one setConfiguration request, built from the legacy COM configuration and the
 * JSON configuration. It then sends a setIsUserActive request at start and after each screen saver
 * change, which the screen saver handlers signal through screenSaverEvent. On any failure the
 * thread logs the error, waits a second and reconnects, so configuration is always resent before
 * activity. A separate DispatcherTimer pings the legacy object, and Dispose stops both.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace GarmeVan.ContentServiceClient
{
    class ContentServiceClient : IDisposable
    {
        /// <summary>
        /// Both the application GUID and the remote app name must match entries in the JSON
        /// configuration for the content app to be reported as enabled.
        /// </summary>
        private static readonly Guid GarmeVanContentAppGuid = Guid.Parse("8EB91F5F-D1E5-48BA-ADA0-A8E54F73131A");
        private const string GarmeVanContentAppName = "siteCasterCMS";

        /// <summary>
        /// Auto-reset, so several screen saver changes before the thread waits release it only
        /// once. Because the thread then reads the current IsScreenSaverRunning, the latest state
        /// is still the one sent.
        /// </summary>
        private AutoResetEvent screenSaverEvent = new AutoResetEvent(false);
        private Thread client;
        private JsonSerializerSettings jsonSerializerSettings;
        private JsonSerializer jsonSerializer;
        private IScreenSaver screenSaver;
        private IConfig config;
        private ILog logger;
        private IGarmeVanLegacy garmeVanLegacy;
        private Logger log;
        private int processId;
        private DispatcherTimer pinger;

        /// <summary>
        /// Written one per line; with the camelCase resolver a request looks like
        /// {"method":"setIsUserActive","id":1,"params":[true]}.
        /// </summary>
        private class Request
        {
            public string Method { get; set; }
            public int Id { get; set; }
            public JToken[] Params { get; set; }
        }

        private class GarmeVanConfig
        {
            /// <summary>
            /// If Apps is missing, deserialization throws, and ReadGarmeVanConfig turns that into
            /// null.
            /// </summary>
            [JsonProperty(Required = Required.Always)]
            public ICollection<Application> Apps;
        }

        private class Application
        {
            public Guid AppGuid;
            public bool Active;
            public ICollection<RemoteApp> RemoteApps;
        }

        private class RemoteApp
        {
            public string Name;
            /// <summary>
            /// A remote app lacking RemoteUrl or ContentFilesFolder makes the whole configuration
            /// fail to read, not just that entry.
            /// </summary>
            [JsonProperty(Required = Required.Always)]
            public string RemoteUrl;
            [JsonProperty(Required = Required.Always)]
            public string ContentFilesFolder;
        }

        private class AppConfig
        {
            public bool Enabled;
            public string ContentFilesFolder;
            public string RemoteUrl;
        }

        /// <summary>
        /// The worker thread and the pinger start here, so the pipe connection is attempted as soon
        /// as the object exists. The DispatcherTimer belongs to the constructing thread's
        /// dispatcher and ticks only while that dispatcher runs.
        /// </summary>
        public ContentServiceClient(IScreenSaver screenSaver, IConfig config, ILog logger, Logger log, IGarmeVanLegacy garmeVanLegacy)
        {
            this.screenSaver = screenSaver;
            this.config = config;
            this.logger = logger;
            this.log = log;
            this.garmeVanLegacy = garmeVanLegacy;
            this.processId = Process.GetCurrentProcess().Id;

            screenSaver.ScreenSaverBegin += ScreenSaver_ScreenSaverChange;
            screenSaver.ScreenSaverEnd += ScreenSaver_ScreenSaverChange;

            // The same settings are used for writing requests and reading the configuration, so
            // property names such as Method go out as "method".
            jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            jsonSerializer = JsonSerializer.Create(jsonSerializerSettings);

            client = new Thread(ThreadStart);
            client.Start();

            CreatePinger();
        }

        private void CreatePinger()
        {
            this.pinger = new DispatcherTimer();
            this.pinger.Tick += (sender, e) =>
            {
                LegacyPing();
            };
            this.pinger.Interval = TimeSpan.FromSeconds(8);
            this.pinger.Start();
        }

        /// <summary>
        /// Runs on each timer tick; when no legacy object exists yet, the ping is skipped rather
        /// than queued.
        /// </summary>
        private void LegacyPing()
        {

            if (!this.garmeVanLegacy.HasGarmeVanObject)
            {
                return;
            }

            this.garmeVanLegacy.EvalOnCOMThread<object>(
                () => this.garmeVanLegacy.GarmeVanObject.Ping("GarmeVan_ContentServiceClient", this.processId),
                null
            );
        }

        private void ScreenSaver_ScreenSaverChange()
        {
            screenSaverEvent.Set();
        }

        /// <summary>
        /// Returns null when the value cannot be read yet, which makes the caller retry; otherwise
        /// it returns a definite result. For example, enabled="false" gives a disabled result with
        /// empty strings, while enabled="TRUE" goes on to read the JSON configuration.
        /// </summary>
        private AppConfig GetAppConfig()
        {
            if (!this.garmeVanLegacy.HasGarmeVanObject)
            {
                return null;
            }

            string enable = this.garmeVanLegacy.EvalOnCOMThread<string>(() =>
            {
                dynamic config = this.garmeVanLegacy.GarmeVanObject.Config.XMLDocument;
                // Without this namespace mapping the "config:" prefix in the XPath below would not
                // resolve.
                config.setProperty("SelectionNamespaces", "xmlns:config='urn:schemas-garmevan-com:configuration'");
                return (string)config.selectSingleNode("//config:startup-app").getAttribute("enabled");
            }, null);

            if (String.IsNullOrEmpty(enable))
            {
                return null;
            }

            if (String.Compare(enable, "true", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return new AppConfig { ContentFilesFolder = String.Empty, RemoteUrl = String.Empty, Enabled = false };
            }

            GarmeVanConfig skConfig = ReadGarmeVanConfig();
            if (skConfig == null)
            {
                return new AppConfig { ContentFilesFolder = String.Empty, RemoteUrl = String.Empty, Enabled = false };
            }

            // If the application is found but has no matching remote app, both strings are empty
            // and Enabled is false.
            Application app = skConfig.Apps.FirstOrDefault(a => a.AppGuid == GarmeVanContentAppGuid);
            RemoteApp remoteApp = app?.RemoteApps.FirstOrDefault(r => r.Name == GarmeVanContentAppName);

            return new AppConfig
            {
                ContentFilesFolder = remoteApp != null ? remoteApp.ContentFilesFolder : string.Empty,
                RemoteUrl = remoteApp != null ? remoteApp.RemoteUrl : string.Empty,
                Enabled = app != null && app.Active && remoteApp != null
            };
        }

        /// <summary>
        /// Any read or parse failure is logged and reported as null, which GetAppConfig treats as
        /// disabled rather than as a reason to retry.
        /// </summary>
        private GarmeVanConfig ReadGarmeVanConfig()
        {
            try
            {
                return JsonConvert.DeserializeObject<GarmeVanConfig>(config.GetConfigContent(), jsonSerializerSettings);
            }
            catch (Exception e)
            {
                log.ErrorException(e.Message, e);
                return null;
            }
        }

        private void ThreadStart()
        {
            while (true)
            {
                try
                {
                    using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", "GarmeVanContent", PipeDirection.Out, PipeOptions.None))
                    {
                        // Connect has no timeout, so the thread blocks here until the server
                        // creates the pipe.
                        pipeStream.Connect();
                        // Ids restart at 0 for each connection: setConfiguration gets 0 and the
                        // activity requests 1, 2 and so on.
                        int id = 0;
                        using (StreamWriter sw = new StreamWriter(pipeStream))
                        {
                            AppConfig appConfig;
                            while (true)
                            {
                                // Polls once a second until the legacy object and its startup-app
                                // attribute are available.
                                appConfig = GetAppConfig();
                                if (appConfig != null)
                                {
                                    JToken enable = JToken.FromObject(appConfig.Enabled, jsonSerializer);
                                    JToken remoteUrl = JToken.FromObject(appConfig.RemoteUrl, jsonSerializer);
                                    JToken contentFilesFolder = JToken.FromObject(appConfig.ContentFilesFolder, jsonSerializer);

                                    sw.WriteLine(JsonConvert.SerializeObject(new Request() { Method = "setConfiguration", Id = id++, Params = new[] { enable, remoteUrl, contentFilesFolder } }, jsonSerializerSettings));
                                    sw.Flush();
                                    break;
                                }
                                else
                                {
                                    log.Debug("Could not get config, retry");
                                    Thread.Sleep(1000);
                                }
                            }

                            while (true)
                            {
                                // The parameter is the inverse of the screen saver state: true
                                // means the user is active.
                                JToken sActive = JToken.FromObject(!screenSaver.IsScreenSaverRunning, jsonSerializer);
                                sw.WriteLine(JsonConvert.SerializeObject(new Request() { Method = "setIsUserActive", Id = id++, Params = new[] { sActive } }, jsonSerializerSettings));
                                sw.Flush();

                                // Blocks until a screen saver event fires, then the loop sends the
                                // current state; a write failure on a closed pipe drops to the
                                // catch and reconnects.
                                screenSaverEvent.WaitOne();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The abort raised by Dispose is not logged, and the runtime rethrows it after
                    // the catch, which ends the outer loop.
                    if (!(e is ThreadAbortException))
                    {
                        log.ErrorException(e.Message, e);
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribing first stops further signals to a thread that is about to end.
            screenSaver.ScreenSaverBegin -= ScreenSaver_ScreenSaverChange;
            screenSaver.ScreenSaverEnd -= ScreenSaver_ScreenSaverChange;
            client.Abort();
            this.pinger.Stop();
        }
    }
}
