using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.App
{
    /// <summary>GarmeVan.App.exe hosting its sub-apps, started as the launcher starts it (config=base64 JSON, working dir out/bin).</summary>
    public class AppTests
    {
        private static string TempFile(string name, string text)
        {
            var dir = Path.Combine(Path.GetTempPath(), "GarmeVan.Tests.App");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void HostsANodeSubAppAndReturnsItsExitCode()
        {
            var script = TempFile("app.js", "console.log('FD24BB4C0:ready');\n" +
                "require('readline').createInterface({ input: process.stdin }).on('line', function (l) {\n" +
                "  if (l === 'FD24BB4C0:ping') console.log('FD24BB4C0:pong');\n" +
                "  if (l === 'FD24BB4C0:quit') process.exit(3);\n" +
                "});");
            using (var app = AppProcess(new JObject { ["type"] = "node", ["startupFile"] = script }))
            {
                Assert.Equal("0375F2D23:ready", app.WaitFor("0375F2D23:ready")); // whole line: no BOM from the console set-up
                app.Send("0375F2D23:ping");
                app.WaitFor("0375F2D23:pong");
                app.Send("0375F2D23:quit");
                Assert.Equal(3, app.WaitForExit());
            }
        }

        [Fact]
        public void HostsAWebSubAppAndReturnsItsExitCode()
        {
            var page = TempFile("main.html", "<html><head><title>Main</title></head><body><script>console.log('loaded ' + document.title);</script></body></html>");
            using (var app = AppProcess(new JObject { ["type"] = "web", ["startupFile"] = page }))
            {
                app.WaitFor("8A491A49C:ready");
                app.WaitFor("page: loaded Main");
                app.Send("8A491A49C:quit logout");
                Assert.Equal(1, app.WaitForExit());
                app.WaitFor("8A491A49C:shutdown");
            }
        }

        [Fact]
        public void RootAppHostsWebAndNodeAndEndsWhenOneEndsWithAnError()
        {
            // the launcher's config
            using (var app = AppProcess(new JObject { ["startupFile"] = "assets/rootApp/main.js", ["isRootApp"] = true, ["type"] = "webAndNode" }))
            {
                app.WaitFor("8A491A49C:ready");
                app.WaitFor("0375F2D23:ready");
                app.Send("0375F2D23:ping");
                app.WaitFor("0375F2D23:pong");
                app.Send("8A491A49C:quit logout"); // node still runs
                Assert.Equal(1, app.WaitForExit());
            }
        }

        private static ProgramProcess AppProcess(JObject manifest)
        {
            var json = new JObject { ["app"] = new JObject { ["manifest"] = manifest }, ["global"] = new JObject() }.ToString();
            return new ProgramProcess("GarmeVan.App.exe", "config=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
        }
    }
}
