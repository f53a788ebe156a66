/*
 * Decides whether a navigation or a loaded page may go ahead by checking the URL scheme, the surf
 * area rules and the site coach's URL and HTML checks. Each public check returns true to allow and
 * false to refuse. On refusal, dialogs and block notices appear only when allowBlockWindow is
 * true. LoadEnded records the last loaded URL for each view and frame pair, which the block
 * handling later looks up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView
{
	public class SurfRestrictions
	{
		/// <summary>
		/// Keys have the form "viewId:frameId" and values are the last loaded URL; LoadEnded writes
		/// the entries and FindCurrentUrl adds "about:blank" for unknown frames.
		/// </summary>
		private readonly Dictionary<string, string> frameToUrl = new Dictionary<string, string>();
		private readonly ISiteCoach siteCoach;
		private readonly ISurfArea surfArea;
		private readonly ISystemDialogs systemDialogs;
		private readonly ILog logger;
		private readonly ISchemes schemes;


		public SurfRestrictions(ISiteCoach siteCoach, ISurfArea surfArea, ISchemes schemes, ISystemDialogs systemDialogs, ILog logger)
		{
			this.systemDialogs = systemDialogs;
			this.siteCoach = siteCoach;
			this.surfArea = surfArea;
			this.schemes = schemes;
			this.logger = logger;
		}

		public bool IsSchemeAllowed(string url, bool allowBlockWindow)
		{
			if (string.IsNullOrEmpty(url))
				return true;

			// '+' is turned into a space before the comparison, and the fixed data URL prefix must
			// stand at index 0.
			if (url.Replace("+", " ").IndexOf("data:text/html;base64,PCFET0NUWVBFIGh0bWw Cgo8IS0tezZBRkJDQTQ4LThDODYtNDhDMC05RjRCLUUzMTk0NjA1NTVFNH0tLT4KCjxodG1sPgoJPGhlYWQ") == 0)
				return true;			
			var scheme = url.Split(':')[0];
			
			if (!schemes.IsSchemeAllowed(scheme)) {
				// A refusal is always logged, with the URL cut to at most 255 characters; the
				// dialog depends on allowBlockWindow.
				logger.Log(LogType.FileAndServer,
					   LogLevel.Warning,
					   "GarmeVan",
					   string.Format("According to the scheme rules ({0}) the navigation to {1} was canceled.",
							 scheme,
							 url.Substring(0, Math.Min(255, url.Length))));
				if(allowBlockWindow)
					systemDialogs.DisplayDialog(DialogType.BlockNotify);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks run from cheapest to costliest: the fixed exceptions, then the surf area rules,
		/// then the site coach URL check, and the first refusal ends the method.
		/// </summary>
		public bool IsUrlAllowed(IWebView view, string frameId, string url, bool isMainFrame, bool allowBlockWindow)
		{
			if (string.IsNullOrEmpty(url))
				return true;

			if (url.ToLowerInvariant().StartsWith("chrome-extension://") || url.ToLowerInvariant().StartsWith("skpdf://garmevanpdfviewer/"))
				return true;

			if (url.Replace("+", " ").IndexOf("data:text/html;base64,PCFET0NUWVBFIGh0bWw Cgo8IS0tezZBRkJDQTQ4LThDODYtNDhDMC05RjRCLUUzMTk0NjA1NTVFNH0tLT4KCjxodG1sPgoJPGhlYWQ") == 0)
				return true;

			if (url.Replace("///", "//").StartsWith("file://error", StringComparison.InvariantCultureIgnoreCase))
				return true;

			// The second argument is true for subframes, so frames are checked with the subframe
			// rules.
			var result = surfArea.CheckRestrictions(url, !isMainFrame);

			// Check if this is a directory. Serve starter page
			// The URL will be loaded finally as main frame.
			Uri uri;
			// An allowed file URL that names an existing directory becomes DirectoryStartpage,
			// which the next step treats as a refusal.
			if (result == SurfAreaRestriction.Allowed && url.IndexOf("file://") == 0 && Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) && uri.IsFile && Directory.Exists(uri.LocalPath))
				result = SurfAreaRestriction.DirectoryStartpage;

			if (result != SurfAreaRestriction.Allowed) {
				if(allowBlockWindow)
					CancelFrameNavigation(url, result);
				return false;
			}
			else {
				// A non-null result carries the block details, and null means the URL may load.
				dynamic blockData = siteCoach.CheckURL(url);
				
				if (blockData != null) {
					if (allowBlockWindow)
						CancelFrameNavigationWithBlockData(view, frameId, blockData);
					return false;
				}
				else {
					return true;
				}
			}
		}

		public bool IsContentAllowed(IWebView view, string frameId, string url, string content, bool allowBlockWindow)
		{
			// The site coach inspects the page HTML itself; a null result means the content is
			// allowed.
			dynamic blockData = siteCoach.CheckHTML(url, content);
			bool result = Object.ReferenceEquals(blockData, null);

			if (!result && allowBlockWindow) {
				CancelFrameNavigationWithBlockData(view, frameId, blockData);
			}

			return result;
		}

		internal void LoadEnded(IWebView view, string frameId, string url)
		{
			SetCurrentUrl(view, frameId, url);
		}

		private void CancelFrameNavigation(string url, SurfAreaRestriction surfAreaRestriction)
		{
			logger.Log(LogType.FileAndServer, LogLevel.Warning, "GarmeVan",
				   string.Format("According to the surf area rules the navigation to {0} was canceled.", url.Substring(0, Math.Min(255, url.Length))));
			
			// The log entry above is written even when the surf area turns off its warning dialog.
			if (!surfArea.DisplayWarningDialog) return;
			if (surfAreaRestriction == SurfAreaRestriction.DirectoryStartpage) {
				systemDialogs.DisplayDialog(DialogType.SurfAreaBlockNotify);
			}
			else {
				systemDialogs.DisplayDialog(DialogType.SurfAreaBlockNotify);
			}
		}

		private void CancelFrameNavigationWithBlockData(IWebView view, string frameId, dynamic blockData)
		{
			var uniqueFrameId = MakeFrameIdentifier(view, frameId);
			var currentUrl = FindCurrentUrl(uniqueFrameId);
			siteCoach.ShowBlockNotifyDialog(blockData);
		}

		private string FindCurrentUrl(string uniqueFrameId)
		{
			string currentUrl;

			// An unknown frame is stored as "about:blank" and returned, so later lookups find an
			// entry.
			if (!frameToUrl.TryGetValue(uniqueFrameId, out currentUrl)) {
				currentUrl = "about:blank";
				frameToUrl.Add(uniqueFrameId, currentUrl);
			}

			return currentUrl;
		}

		private void SetCurrentUrl(IWebView view, string frameId, string url)
		{
			string uniqueFrameId = MakeFrameIdentifier(view, frameId);
			frameToUrl[uniqueFrameId] = url;
		}

		/// <summary>
		/// For example, view ID 3 and frame "main" give "3:main".
		/// </summary>
		private string MakeFrameIdentifier(IWebView view, string frameId)
		{
			return string.Format("{0}:{1}", view.ID, frameId);
		}
	}
}
