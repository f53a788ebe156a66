/*
 * Starts GarmeVan.App.exe from the folder of this assembly, with the page passed as a web-type
 * startup file in a JSON config. The process starter launches the process and later ends it. Of
 * Start's parameters, only the page reaches the config.
 */
using System;
using System.IO;
using System.Text;
using GarmeVan.Core.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core
{
    /// <summary>A separate App process showing one page (a web app whose startup file is the page).</summary>
    public class WebViewProcess : IWebViewProcess
    {
        private readonly IProcessStarter processStarter;

        public WebViewProcess(IProcessStarter processStarter)
        {
            this.processStarter = processStarter;
        }

        public void Start(string startupHtmlPage, bool showInTaskBar, int width, int height, int top, int left)
        {
            // Builds {"app":{"manifest":{"type":"web","startupFile":<page>}}}. It is serialized
            // without indentation, UTF-8 encoded and Base64 encoded, so the argument holds no
            // spaces or quotes.
            var config = new JObject { ["app"] = new JObject { ["manifest"] = new JObject { ["type"] = "web", ["startupFile"] = startupHtmlPage } } };
            string folder = Path.GetDirectoryName(typeof(WebViewProcess).Assembly.Location);
            // The executable and the working directory are both this assembly's folder. The exit
            // callback ignores the exit code.
            processStarter.StartProcess(
                Path.Combine(folder, "GarmeVan.App.exe"),
                "config=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(config.ToString(Formatting.None))),
                folder,
                exitCode => { });
        }

        public void Terminate()
        {
            processStarter.TerminatesProcess();
        }
    }
}
