using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using GarmeVan.Core.Contracts;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebViewApp
{
    /// <summary>
    /// The app's main web view: a full-screen Chromium view showing app.manifest.startupPage (webAndNode)
    /// or app.manifest.startupFile (web); a file path is taken relative to the working directory.
    /// Its content filter level comes from the site coach / surf area, as for views made by scripts.
    /// The window itself belongs to the Chromium process.
    /// </summary>
    public class MainView : IDisposable
    {
        public IObjectModelWebView ObjectModelWebView { get; private set; }

        public MainView(IUnityContainer container)
        {
            var applicationConfig = container.Resolve<IApplicationConfig>();
            var startup = applicationConfig.Get<string>("app.manifest.type") == "webAndNode"
                ? applicationConfig.Get<string>("app.manifest.startupPage")
                : applicationConfig.Get<string>("app.manifest.startupFile");
            Uri url;
            if (!Uri.TryCreate(startup, UriKind.Absolute, out url))
            {
                url = new Uri(Path.GetFullPath(startup));
            }

            var screen = Screen.PrimaryScreen.Bounds;
            ObjectModelWebView = container.Resolve<IObjectModelWebViewFactory>().Create(BrowserType.Chromium, new WebViewCreationParams
            {
                Name = "main",
                Url = url.ToString(),
                Left = screen.Left,
                Top = screen.Top,
                Width = screen.Width,
                Height = screen.Height,
                ShowBorders = false,
                Closable = false,
                IsBrowsable = true,
                ContentFilterLevel = container.Resolve<ISiteCoach>().CanFilter ? 2 : container.Resolve<ISurfArea>().CanFilter ? 1 : 0
            });
        }

        public void Dispose()
        {
            ObjectModelWebView?.Dispose();
        }
    }
}
