/*
 * Decides which navigations of a ChromiumWebView's page and frames are written to the legacy log,
 * and logs them in order. It remembers the last URL for each frame id, with the main frame stored
 * under the empty string. Repeats are skipped unless a navigation is explicit. Viewer and file
 * URLs are rewritten before comparison, and a config switch can strip query parameters before
 * logging.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Web;

namespace GarmeVan.WebView
{
	public class NavigationByFrameHandler
	{
		private ChromiumWebView webView;

		private bool removeQueryParameters;

		private IGarmeVanLegacyLog garmeVanLegacyLog;

		private ConcurrentDictionary<string, string> frameToLastUrl = new ConcurrentDictionary<string, string>();

		private object syncRoot = new object();

		private Task currentLogTask = Task.Run(delegate
		{
		});

		public NavigationByFrameHandler(ChromiumWebView webView, IUnityContainer container)
		{
			garmeVanLegacyLog = container.Resolve<IGarmeVanLegacyLog>();
			this.webView = webView;
			JObject config = container.Resolve<IGarmeVanLegacyConfig>().Config;
			if (config["logging"] != null)
			{
				removeQueryParameters = (bool)config["logging"]["removeQueryParametersFromUrl"];
			}
		}

		public void HandleNavigation(string frameId, bool isMainFrame, string url, bool isExplicitNavigation, bool logNavigation)
		{
			if (isMainFrame)
			{
				// A main-frame navigation starts a new page, so the entries for its old sub-frames
				// are dropped.
				frameId = "";
				ClearSubFrameData();
			}
			url = RewriteFileUrl(url);
			bool isNewFrame = !frameToLastUrl.TryGetValue(frameId, out var lastUrl);
			if (!(lastUrl == url) || isExplicitNavigation)
			{
				if (url.StartsWith("chrome-extension://") || url.StartsWith("skpdf://garmevanpdfviewer/"))
				{
					return;
				}
				frameToLastUrl[frameId] = url;
				// A first-seen sub-frame loading about:blank is recorded but not logged, unless
				// the navigation is explicit.
				if (isMainFrame || !isNewFrame || isExplicitNavigation || !(url == "about:blank"))
				{
					if (webView.LogNavigation && logNavigation)
					{
						if (removeQueryParameters)
						{
							url = RemoveQueryParameter(url);
						}
						// URLs that start with this fixed data URL prefix, once plus signs become
						// spaces, are not logged.
						if (url.Replace("+", " ").IndexOf("data:text/html;base64,PCFET0NUWVBFIGh0bWw Cgo8IS0tezZBRkJDQTQ4LThDODYtNDhDMC05RjRCLUUzMTk0NjA1NTVFNH0tLT4KCjxodG1sPgoJPGhlYWQ") != 0)
						{
							LogNavigation(isMainFrame, url);
						}
					}
				}
			}
		}

		private void ClearSubFrameData()
		{
			frameToLastUrl.TryGetValue("", out var mainFrameUrl);
			frameToLastUrl = new ConcurrentDictionary<string, string>();
			if (mainFrameUrl != null)
			{
				frameToLastUrl[""] = mainFrameUrl;
			}
		}

		private void LogNavigation(bool isMainFrame, string url)
		{
			lock (syncRoot)
			{
				// Each log call is chained after the previous one, and the lock stops two threads
				// from chaining onto the same task. This keeps entries in navigation order.
				currentLogTask = currentLogTask.ContinueWith(delegate
				{
					if (isMainFrame)
					{
						garmeVanLegacyLog.Log(LogType.NavigationStarted, LogLevel.Information, "GarmeVan", "Navigation: " + url);
					}
					else
					{
						garmeVanLegacyLog.Log(LogType.FrameNavigationStarted, LogLevel.Information, "GarmeVan", "Frame-Navigation: " + url);
					}
				});
			}
		}

		private static string RemoveQueryParameter(string url)
		{
			try
			{
				Uri uri = new Uri(url);
				// Keeps scheme, authority and path, and drops the query and fragment. An invalid
				// URI comes back unchanged.
				url = uri.GetLeftPart(UriPartial.Path);
				return url;
			}
			catch
			{
				return url;
			}
		}

		private string RewriteFileUrl(string url)
		{
			if (url.StartsWith("skpdf://garmevanpdfviewer/"))
			{
				string targetUrl = HttpUtility.ParseQueryString(new Uri(url).Query).Get("url");
				if (!string.IsNullOrEmpty(targetUrl))
				{
					return targetUrl;
				}
			}
			else if (url.IndexOf("file:///") == 0)
			{
				return url.Remove(5, 1);
			}
			return url;
		}
	}
}
