/*
 * Runs the content service client against a named pipe server inside the test, with legacy host
 * settings in a temporary folder found through an environment variable. It checks the JSON-RPC
 * lines the client writes: its configuration, then user activity, then a change when the screen
 * saver starts. It also checks that after the pipe server goes away, the client reconnects and
 * repeats the sequence with ids starting again at 0.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using GarmeVan.Base;
using GarmeVan.ContentServiceClient;
using GarmeVan.Core.Contracts.SkLegacy;
using Microsoft.Practices.Unity;
using NLog;
using Xunit;

namespace GarmeVan.Tests.Programs
{
    /// <summary>
    /// Joins the CoreServices collection, so it never runs in parallel with the other tests that
    /// set up Core services.
    /// </summary>
    [Collection("CoreServices")]
    public class ContentServiceClientTests
    {
        private static string ReadLine(StreamReader reader)
        {
            // StreamReader.ReadLine blocks with no timeout, so it runs on a task whose wait is
            // bounded to 15 seconds.
            var line = Task.Run(() => reader.ReadLine());
            Assert.True(line.Wait(15000), "no line from the content service client");
            return line.Result;
        }

        [Fact]
        public void SendsConfigurationAndUserActivityToThePipe()
        {
            // the legacy host stand-in: startup app enabled, the content app active in the kiosk configuration
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Of the two remote apps, only the one named siteCasterCMS is expected in the
            // configuration sent to the pipe.
            File.WriteAllText(Path.Combine(dir, "config.json"),
                "{\"apps\":[{\"appGuid\":\"8eb91f5f-d1e5-48ba-ada0-a8e54f73131a\",\"active\":true,\"remoteApps\":[" +
                "{\"name\":\"other\",\"remoteUrl\":\"x\",\"contentFilesFolder\":\"y\"}," +
                "{\"name\":\"siteCasterCMS\",\"remoteUrl\":\"http://127.0.0.1:8080/\",\"contentFilesFolder\":\"content\"}]}]}");
            File.WriteAllText(Path.Combine(dir, "host.json"), "{\"configFile\":\"config.json\",\"startupAppEnabled\":true}");
            Environment.SetEnvironmentVariable("GARMEVAN_LEGACYHOST_SETTINGS", Path.Combine(dir, "host.json"));
            try
            {
                // The inbound server is created before the client, so that the client's connection
                // finds it.
                var server = new NamedPipeServerStream("GarmeVanContent", PipeDirection.In);
                using (var program = new Program(LogManager.GetLogger("GarmeVanNG.ContentServiceClient")))
                {
                    Assert.True(server.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(15000));
                    var reader = new StreamReader(server);
                    // The parameters are the startup-app flag from host.json, then the chosen
                    // remote URL and content folder.
                    Assert.Equal("{\"method\":\"setConfiguration\",\"id\":0,\"params\":[true,\"http://127.0.0.1:8080/\",\"content\"]}", ReadLine(reader));
                    Assert.Equal("{\"method\":\"setIsUserActive\",\"id\":1,\"params\":[true]}", ReadLine(reader));

                    // another process served by the same host begins the screen saver
                    var screenSaver = Modules.InitializeModules(new[] { typeof(GarmeVan.Core.Module) }).Resolve<IScreenSaver>();
                    // The screen saver is driven through a separately built Core container in this
                    // process, and the client must report the user as inactive.
                    screenSaver.Start();
                    Assert.Equal("{\"method\":\"setIsUserActive\",\"id\":2,\"params\":[false]}", ReadLine(reader));

                    // the service goes away: the next write fails, the client connects again and starts over
                    server.Dispose();
                    server = new NamedPipeServerStream("GarmeVanContent", PipeDirection.In);
                    screenSaver.Stop();
                    Assert.True(server.BeginWaitForConnection(null, null).AsyncWaitHandle.WaitOne(15000));
                    reader = new StreamReader(server);
                    // Only the start of the line is compared, but it pins the id back at 0 after
                    // reconnecting.
                    Assert.StartsWith("{\"method\":\"setConfiguration\",\"id\":0,", ReadLine(reader));
                    Assert.Equal("{\"method\":\"setIsUserActive\",\"id\":1,\"params\":[true]}", ReadLine(reader));
                    // A changed idle time is expected to report the user as inactive again, with
                    // id 2.
                    screenSaver.ChangeIdleTime(300);
                    Assert.Equal("{\"method\":\"setIsUserActive\",\"id\":2,\"params\":[false]}", ReadLine(reader));
                }
                server.Dispose();
            }
            finally
            {
                // Clears the variable so that later tests do not read this temporary settings
                // file.
                Environment.SetEnvironmentVariable("GARMEVAN_LEGACYHOST_SETTINGS", null);
                Directory.Delete(dir, true);
            }
        }
    }
}
