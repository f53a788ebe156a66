/*
 * Startup component that builds a k_DbDataProvider from a connection-string configuration element
 * and registers it as IDbDataProvider. It also stores the provider in the static
 * k_DataTools.DbDataProvider and copies the per-table cache settings into the k_SchemaCache
 * singleton. The static load flag and the global provider are shared by all instances, so loading
 * the component twice replaces the provider and only produces a trace warning. Dispose clears the
 * provider and the flag but leaves the cache settings in k_SchemaCache. The nested k_Arguments is
 * the XML form of the component's arguments, and k_ConnectionSettings says where the connection
 * strings are and which one is the default.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Data
{
	/// <summary>
	/// Component that sets up the data provider and cache settings.
	/// </summary>
	[ComponentConfigurationType(typeof(k_DataComponent.k_Arguments))]
	public class k_DataComponent : k_Component<k_DataComponent.k_Arguments>
	{
		/// <summary>
		/// Indicates whether the component is loaded.
		/// </summary>
		private static bool mb_IsLoaded;

		/// <summary>
		/// Initializes the component.
		/// </summary>
		/// <param name="ak_SvLocator">Service locator.</param>
		/// <param name="ak_Arguments">Component arguments.</param>
		public override void Initialize(IServiceLocator ak_SvLocator,
			object ak_Arguments)
		{
			// A repeated load is allowed; it only logs a warning, and the assignments below
			// overwrite the previous global provider.
			if (mb_IsLoaded)
				Trace.TraceWarning("DataComponent loaded more than once. " +
					"This component sets the global static SQL connection string!!!");

			// Checked before the base call so that missing arguments are reported as an
			// ArgumentNullException.
			if (ak_Arguments == null)
				throw new ArgumentNullException("ak_Arguments");

			// mk_Settings and mk_SvLocator are inherited members, and this method reads them only
			// after this call.
			base.Initialize(ak_SvLocator, ak_Arguments);

			k_ConnectionSettings k_ConSettings = mk_Settings.ConnectionSettings;
			// The Items dictionary is handed to the provider by reference, and
			// DefaultConnectionName is used to pick the default setting.
			k_DbDataProvider k_Provider = new k_DbDataProvider(
				ak_SvLocator.GetConfigurationElement<k_ConnectionStringSettings>(
					k_ConSettings.ConfigurationName,
					k_ConSettings.ConfigurationPath).Items,
				k_ConSettings.DefaultConnectionName);

			TryRegister<IDbDataProvider>(k_Provider);
			// Sets the process-wide provider that k_DataTools.CreateConnection uses.
			k_DataTools.DbDataProvider = k_Provider;
			mb_IsLoaded = true;

			// A null CacheSettings array makes foreach throw. Entries are keyed by TableName, so a
			// table listed twice keeps the last entry because AddCacheSettings overwrites by key.
			foreach (k_CacheSettings k_Cache in mk_Settings.CacheSettings)
				k_SchemaCache.Instance.AddCacheSettings(k_Cache.TableName,
					k_Cache);
		}

		/// <summary>
		/// Releases the component.
		/// </summary>
		public override void Dispose()
		{
			// Undoes registration and the global provider; cache settings already given to
			// k_SchemaCache stay in place.
			UnregisterServices(false);
			k_DataTools.DbDataProvider = null;
			mb_IsLoaded = false;
			mk_Settings = null;
			mk_SvLocator = null;
		}

		/// <summary>
		/// Component arguments.
		/// </summary>
		[ConfigurationElement]
		[XmlRoot("Arguments",
			Namespace = "http://schemas.dralevio.example/Pcf/LoaderConfig/2006")]
		public class k_Arguments : IXmlSerializable
		{
			/// <summary>
			/// Connection settings.
			/// </summary>
			[ConfigurationProperty]
			public k_ConnectionSettings ConnectionSettings
			{
				get
				{
					return mr_ConnectionSettings;
				}
				set
				{
					mr_ConnectionSettings = value;
				}
			}

			/// <summary>
			/// Caching settings.
			/// </summary>
			[ConfigurationProperty]
			[ConfigurationList("Cache")]
			public k_CacheSettings[] CacheSettings
			{
				get
				{
					return mk_CacheSettings;
				}
				set
				{
					mk_CacheSettings = value;
				}
			}

			#region IXmlSerializable Members

			public XmlSchema GetSchema()
			{
				return null;
			}

			public void ReadXml(XmlReader ak_Reader)
			{
				k_XmlElementReader k_Reader = new k_XmlElementReader(ak_Reader);

				// GetType() makes the processor work on the runtime type of the arguments object.
				new k_ConfigurationElementProcessor(GetType(), null).Read(this,
					k_Reader);
			}

			public void WriteXml(XmlWriter ak_Writer)
			{
				k_ConfigurationElementProcessor k_Proc =
					new k_ConfigurationElementProcessor(GetType(), null);

				k_XmlElementWriter k_Writer = new k_XmlElementWriter(ak_Writer);

				k_Proc.Write(this, k_Writer);
			}

			#endregion

			/// <summary>
			/// Stays null until configuration reading fills it; Initialize reads it without a
			/// check.
			/// </summary>
			private k_ConnectionSettings mr_ConnectionSettings;

			private k_CacheSettings[] mk_CacheSettings;
		}

		/// <summary>
		/// Connection settings of the component.
		/// </summary>
		[ConfigurationElement]
		public class k_ConnectionSettings
		{
			/// <summary>
			/// Name of the configuration element with connection strings.
			/// </summary>
			[ConfigurationProperty]
			public string ConfigurationName { get; set; }

			/// <summary>
			/// Path of the configuration with connection strings.
			/// </summary>
			[ConfigurationProperty]
			public string ConfigurationPath { get; set; }

			/// <summary>
			/// Name of the default connection.
			/// </summary>
			[ConfigurationProperty]
			public string DefaultConnectionName { get; set; }
		}
	}
}
