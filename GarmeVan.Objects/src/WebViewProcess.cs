/*
 * Starts web view processes taken from the Unity container and keeps each in a list whose index is
 * the id returned to the caller. terminate stops the process with that id and leaves null in its
 * slot, so later ids keep counting up and an id is never given out twice.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Objects.Contracts;
using System.Collections.Generic;

namespace GarmeVan.Objects
{
    public class WebViewProcess : IWebViewProcess
    {
        private List<Core.Contracts.IWebViewProcess> webViewProcesses;
        private IUnityContainer container;

        public WebViewProcess(IUnityContainer container)
        {
            this.container = container;
            this.webViewProcesses = new List<Core.Contracts.IWebViewProcess>();
        }

        public int start(string startupHtmlPage, bool showInTaskBar, int width, int height, int top, int left)
        {
            var process = container.Resolve<Core.Contracts.IWebViewProcess>();
            process.Start(startupHtmlPage, showInTaskBar, width, height, top, left);
            this.webViewProcesses.Add(process);

            return this.webViewProcesses.Count - 1;
        }

        public void terminate(int id)
        {
            // An id outside 0 to Count-1 throws from the list indexer. A second terminate with the
            // same id finds null and does nothing.
            if (this.webViewProcesses[id] != null)
            {
                this.webViewProcesses[id].Terminate();
                this.webViewProcesses[id] = null;
            }
        }
    }
}
