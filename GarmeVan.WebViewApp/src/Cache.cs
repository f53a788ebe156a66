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
			ReadLogoutConfig();
		}

		public void EnsureCache()
		{
			string value = applicationConfig.Get("app.folder", "WebApp");
			string value2 = applicationConfig.Get("app.name", "Standalone");
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRALEVIO\\GarmeVan\\cache\\apps\\");
			CachePath = Path.Combine(path, value, value2);
			if (!Directory.Exists(CachePath))
			{
				Directory.CreateDirectory(CachePath);
			}
			cacheManager = container.Resolve<ICacheManager>(new ResolverOverride[2]
			{
				new ParameterOverride("authManager", container.Resolve<IAuthenticationManager>(new ResolverOverride[1]
				{
					new ParameterOverride("baseDir", CachePath)
				})),
				new ParameterOverride("cachePath", CachePath)
			});
			EnsureCacheWasProperlyDeleted();
		}

		private void ReadLogoutConfig()
		{
			if (config["screensaver"] != null && config["screensaver"]["onScreensaverActivate"] != null)
			{
				clearCacheOnScreenSaverActivate = (bool)config["screensaver"]["onScreensaverActivate"]["logout"];
			}
			JToken jToken = config["logout"];
			if (jToken != null)
			{
				JObject jObject = (JObject)jToken["clearCache"];
				clearCacheWebSql = (bool)jObject["webSql"];
				clearCacheIndexedDB = (bool)jObject["indexedDB"];
				clearCacheLocalStorage = (bool)jObject["localStorage"];
				clearCacheApplicationCache = (bool)jObject["applicationCache"];
				clearCacheTempFiles = (bool)jObject["tempFiles"];
				clearCacheCertificates = (bool)jObject["certificates"];
				clearCookies = (bool)jToken["clearCookies"];
				clearAuthentication = clearCacheTempFiles;
			}
		}

		public void ClearCache(bool isAfterCefAppExit, bool quitBecauseOfScreenSaver = false)
		{
			try
			{
				CacheType cacheTypeFromConfig = GetCacheTypeFromConfig();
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
				if (cacheTypeFromConfig != CacheType.None)
				{
					string value = applicationConfig.Get("app.folder", "WebApp");
					string value2 = applicationConfig.Get("app.name", "Standalone");
					logger.Log(LogType.GarmeVan, LogLevel.Info, "GarmeVanNG", $"Clearing cache for '{value + "/" + value2}'");
				}
				cacheManager.DeleteCache(cacheTypeFromConfig);
				DeleteCacheFolder();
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
			string[] array = new string[3]
			{
				"Cookies",
				"Cookies-journal",
				"Authentication.db"
			};
			foreach (string text in Directory.GetFiles(CachePath))
			{
				bool flag = false;
				foreach (string value in array)
				{
					if (text.IndexOf(value) != -1)
					{
						flag = true;
					}
				}
				if (!flag)
				{
					File.Delete(text);
				}
			}
			string path = Path.Combine(CachePath, "GPUCache");
			if (Directory.Exists(path))
			{
				Directory.Delete(path, recursive: true);
			}
			string path2 = Path.Combine(CachePath, "Dictionaries");
			if (Directory.Exists(path2))
			{
				Directory.Delete(path2, recursive: true);
			}
			string path3 = Path.Combine(CachePath, "File System");
			if (Directory.Exists(path3))
			{
				Directory.Delete(path3, recursive: true);
			}
			string path4 = Path.Combine(CachePath, "Cache");
			if (Directory.Exists(path4))
			{
				Directory.Delete(path4, recursive: true);
			}
		}

		private void EnsureCacheWasProperlyDeleted()
		{
			try
			{
				if (Directory.Exists(CachePath))
				{
					CacheType cacheTypeFromConfig = GetCacheTypeFromConfig();
					string path = Path.Combine(CachePath, "success.txt");
					if (!File.Exists(path))
					{
						ClearCache(isAfterCefAppExit: false);
					}
					else if (File.ReadAllText(path) == ((int)cacheTypeFromConfig).ToString())
					{
						File.Delete(path);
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
