/*
 * Manages a per-app browser cache folder under the common application data directory and clears
 * selected parts of it according to the "logout" section of the legacy JSON config. The
 * constructor resolves dependencies and reads the clear flags. EnsureCache must run before
 * ClearCache, because it sets CachePath and the cache manager. At startup,
 * EnsureCacheWasProperlyDeleted compares a "success.txt" marker with the current flag set and
 * clears again when the marker is missing or differs. ClearCache writes that marker after clearing
 * at app exit, or when it skips clearing in screensaver cases.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts.Cache;
using System;
using System.IO;

namespace GarmeVan.WebViewApp
{
	internal class Cache
	{
		private JObject config;

		private IUnityContainer container;

		private IApplicationConfig applicationConfig;

		private ICacheManager cacheManager;

		private bool clearCacheWebSql;

		private bool clearCacheIndexedDB;

		private bool clearCacheLocalStorage;

		private bool clearCacheApplicationCache;

		private bool clearCacheTempFiles;

		private bool clearCacheCertificates;

		private bool clearCookies;

		private bool clearCacheOnScreenSaverActivate;

		private bool clearAuthentication;

		public string CachePath
		{
			get;
			private set;
		}

		private IAppInfo appInfo;

		private ILog logger;

		public Cache(IUnityContainer container)
		{
			this.container = container;
			config = container.Resolve<IGarmeVanLegacyConfig>().Config;
			applicationConfig = container.Resolve<IApplicationConfig>();
			appInfo = container.Resolve<IAppInfo>();
			logger = container.Resolve<ILog>();
			// When the config has no "logout" or screensaver sections, every flag stays false and
			// GetCacheTypeFromConfig yields None.
			ReadLogoutConfig();
		}

		public void EnsureCache()
		{
			string appFolder = applicationConfig.Get("app.folder", "WebApp");
			string appName = applicationConfig.Get("app.name", "Standalone");
			string appsCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRALEVIO\\GarmeVan\\cache\\apps\\");
			// With the default settings, this resolves to "...\cache\apps\WebApp\Standalone".
			CachePath = Path.Combine(appsCachePath, appFolder, appName);
			if (!Directory.Exists(CachePath))
			{
				Directory.CreateDirectory(CachePath);
			}
			// Both the authentication manager and the cache manager are given CachePath, so they
			// work on this app's folder only.
			cacheManager = container.Resolve<ICacheManager>(new ResolverOverride[2]
			{
				new ParameterOverride("authManager", container.Resolve<IAuthenticationManager>(new ResolverOverride[1]
				{
					new ParameterOverride("baseDir", CachePath)
				})),
				new ParameterOverride("cachePath", CachePath)
			});
			// Runs last because it may call ClearCache, which needs cacheManager and CachePath set
			// above.
			EnsureCacheWasProperlyDeleted();
		}

		private void ReadLogoutConfig()
		{
			if (config["screensaver"] != null && config["screensaver"]["onScreensaverActivate"] != null)
			{
				clearCacheOnScreenSaverActivate = (bool)config["screensaver"]["onScreensaverActivate"]["logout"];
			}
			JToken logoutConfig = config["logout"];
			if (logoutConfig != null)
			{
				JObject clearCacheConfig = (JObject)logoutConfig["clearCache"];
				clearCacheWebSql = (bool)clearCacheConfig["webSql"];
				clearCacheIndexedDB = (bool)clearCacheConfig["indexedDB"];
				clearCacheLocalStorage = (bool)clearCacheConfig["localStorage"];
				clearCacheApplicationCache = (bool)clearCacheConfig["applicationCache"];
				clearCacheTempFiles = (bool)clearCacheConfig["tempFiles"];
				clearCacheCertificates = (bool)clearCacheConfig["certificates"];
				clearCookies = (bool)logoutConfig["clearCookies"];
				// Authentication clearing follows the tempFiles flag rather than a key of its own.
				clearAuthentication = clearCacheTempFiles;
			}
		}

		public void ClearCache(bool isAfterCefAppExit, bool quitBecauseOfScreenSaver = false)
		{
			try
			{
				CacheType cacheTypeFromConfig = GetCacheTypeFromConfig();
				// Unless screensaver activation is configured to log out, a screensaver quit, or a
				// screensaver-mode run before exit, only writes the marker. The next startup check
				// then finds a matching marker and leaves the data alone.
				if (!clearCacheOnScreenSaverActivate)
				{
					if (quitBecauseOfScreenSaver)
					{
						CreateSuccessFile(cacheTypeFromConfig);
						return;
					}
					if (!isAfterCefAppExit && appInfo.StartMode == "screensaver")
					{
						CreateSuccessFile(cacheTypeFromConfig);
						return;
					}
				}
				// The log line is skipped for None, but DeleteCache is still called with that
				// value.
				if (cacheTypeFromConfig != CacheType.None)
				{
					string appFolder = applicationConfig.Get("app.folder", "WebApp");
					string appName = applicationConfig.Get("app.name", "Standalone");
					logger.Log(LogType.GarmeVan, LogLevel.Info, "GarmeVanNG", $"Clearing cache for '{appFolder + "/" + appName}'");
				}
				cacheManager.DeleteCache(cacheTypeFromConfig);
				DeleteCacheFolder();
				// Clears started by the startup check pass false, so they write no marker; the
				// next exit clear writes one.
				if (isAfterCefAppExit)
				{
					CreateSuccessFile(cacheTypeFromConfig);
				}
			}
			catch
			{
			}
		}

		private void CreateSuccessFile(CacheType cacheTypes)
		{
			// The marker holds the flag set as its integer value, and the startup check compares
			// it as a string.
			File.WriteAllText(Path.Combine(CachePath, "success.txt"), ((int)cacheTypes).ToString());
		}

		private CacheType GetCacheTypeFromConfig()
		{
			CacheType cacheType = CacheType.None;
			if (clearAuthentication)
			{
				cacheType |= CacheType.Authentication;
			}
			if (clearCookies)
			{
				cacheType |= CacheType.Cookies;
			}
			if (clearCacheIndexedDB)
			{
				cacheType |= CacheType.IndexedDB;
			}
			if (clearCacheLocalStorage)
			{
				cacheType |= CacheType.LocalStorage;
			}
			if (clearCacheWebSql)
			{
				cacheType |= CacheType.WebDB;
			}
			if (clearCacheTempFiles)
			{
				cacheType |= CacheType.TempFiles;
			}
			return cacheType;
		}

		private void DeleteCacheFolder()
		{
			if (!clearCacheTempFiles)
			{
				return;
			}
			// Matching is by substring of the full path, so any file whose path contains one of
			// these names survives, for example "Cookies-journal".
			string[] filesToKeep = new string[3]
			{
				"Cookies",
				"Cookies-journal",
				"Authentication.db"
			};
			// Only top-level files are listed here; subfolders are handled by the named deletions
			// below.
			foreach (string file in Directory.GetFiles(CachePath))
			{
				bool keep = false;
				foreach (string fileToKeep in filesToKeep)
				{
					if (file.IndexOf(fileToKeep) != -1)
					{
						keep = true;
					}
				}
				if (!keep)
				{
					File.Delete(file);
				}
			}
			// Only these four named subfolders are removed, each recursively. Any other subfolder
			// stays.
			string gpuCacheFolder = Path.Combine(CachePath, "GPUCache");
			if (Directory.Exists(gpuCacheFolder))
			{
				Directory.Delete(gpuCacheFolder, recursive: true);
			}
			string dictionariesFolder = Path.Combine(CachePath, "Dictionaries");
			if (Directory.Exists(dictionariesFolder))
			{
				Directory.Delete(dictionariesFolder, recursive: true);
			}
			string fileSystemFolder = Path.Combine(CachePath, "File System");
			if (Directory.Exists(fileSystemFolder))
			{
				Directory.Delete(fileSystemFolder, recursive: true);
			}
			string cacheFolder = Path.Combine(CachePath, "Cache");
			if (Directory.Exists(cacheFolder))
			{
				Directory.Delete(cacheFolder, recursive: true);
			}
		}

		private void EnsureCacheWasProperlyDeleted()
		{
			try
			{
				if (Directory.Exists(CachePath))
				{
					CacheType cacheTypeFromConfig = GetCacheTypeFromConfig();
					string successFilePath = Path.Combine(CachePath, "success.txt");
					// A missing marker means the last run did not finish an exit clear, so
					// clearing is done now.
					if (!File.Exists(successFilePath))
					{
						ClearCache(isAfterCefAppExit: false);
					}
					else if (File.ReadAllText(successFilePath) == ((int)cacheTypeFromConfig).ToString())
					{
						// A matching marker is consumed, so each later start needs a fresh marker
						// from the next exit. A differing value, such as after the flags were
						// changed in config, falls through to another clear.
						File.Delete(successFilePath);
					}
					else
					{
						ClearCache(isAfterCefAppExit: false);
					}
				}
			}
			catch
			{
			}
		}
	}
}
