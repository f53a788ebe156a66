/*
 * Turns named connection settings into ADO.NET provider factories and connections. The constructor
 * keeps the settings dictionary and looks up the default setting once. The parameterless members
 * use that stored setting, while the named overloads look the name up on every call and throw
 * ArgumentException when it is missing. Provider names are matched against fixed strings: a null
 * or empty name selects SqlClient, two providers are loaded by reflection, and any other name
 * gives a null factory, which CreateConnection turns into ArgumentException. Connections are
 * returned unopened, with only their connection string set.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;

namespace Dralevio.Data
{
	#region class: k_DbDataProvider

	/// <summary>
	/// An implementation of <see cref="IDbDataProvider"/>.
	/// </summary>
	public class k_DbDataProvider : IDbDataProvider
	{
		#region constructor

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="ak_ConnectionStringSettings"><see cref="IDictionary{TKey,TValue}"/> with connection definitions.</param>
		/// <param name="as_ConnectionName">The name of the default connection.</param>
		public k_DbDataProvider(
			IDictionary<string,k_ConnectionStringSetting>
				ak_ConnectionStringSettings, string as_ConnectionName)
		{
			// Both arguments are required, but the default name does not have to exist in the
			// dictionary.
			if (ak_ConnectionStringSettings == null)
				throw new ArgumentNullException(
				"ak_ConnectionStringSettings");

			if (as_ConnectionName == null)
				throw new ArgumentNullException("as_ConnectionName");

			// The dictionary is kept by reference, so entries added to it later are found by the
			// named overloads.
			mk_ConnectionStringSettings = ak_ConnectionStringSettings;
			ms_ConnectionName = as_ConnectionName;
			// If the default name is absent, TryGetValue leaves mk_ConnectionSetting null and no
			// exception is thrown here; the failure shows up only when a parameterless member
			// reads that field.
			mk_ConnectionStringSettings.TryGetValue(
				as_ConnectionName, out mk_ConnectionSetting);
		}
		#endregion

		#region methods

		/// <summary>
		/// Gets the <see cref="k_ConnectionStringSetting"/> with the specified
		/// name.
		/// </summary>
		/// <param name="as_ConnectionName">Name of connection settings.</param>
		/// <returns>
		/// The specified <see cref="k_ConnectionStringSetting"/>.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// If the name was not found in the configuration.
		/// </exception>
		private k_ConnectionStringSetting GetConnectionStringSetting(
			string as_ConnectionName)
		{
			k_ConnectionStringSetting k_Setting;

			// This is the single lookup behind every named overload, so all of them report an
			// unknown name with the same ArgumentException.
			if (!mk_ConnectionStringSettings.TryGetValue(as_ConnectionName,
				out k_Setting))
				throw new ArgumentException(
					"Could not find connection with the name \"" +
						as_ConnectionName + "\".");

			return k_Setting;
		}

		/// <summary>
		/// Maps a provider invariant name to its factory. It returns null, rather than throwing,
		/// for names it does not know, and each caller decides what to do with that.
		/// </summary>
		private DbProviderFactory GetFactoryByName(string as_ProviderName)
		{
			switch (as_ProviderName)
			{
				// The SqlClient, Odbc and OleDb factories are referenced directly, and their
				// shared Instance singletons are returned.
				case "System.Data.SqlClient":
					return SqlClientFactory.Instance;
				case "System.Data.Odbc":
					return OdbcFactory.Instance;
				case "System.Data.OleDb":
					return OleDbFactory.Instance;
				case "System.Data.OracleClient":
					// Activator.CreateInstance(assembly, type) loads the assembly by name and
					// returns an ObjectHandle, and Unwrap yields the factory. A new factory object
					// is created on every call, and an assembly that cannot be loaded throws
					// instead of returning null.
					return (DbProviderFactory)
						Activator.CreateInstance("System.Data.OracleClient",
						"System.Data.OracleClient.OracleClientFactory").
							Unwrap();
				case "System.Data.SQLite":
					return (DbProviderFactory)
						Activator.CreateInstance("System.Data.SQLite",
						"System.Data.SQLite.SQLiteFactory").
							Unwrap();
				// A missing provider name falls back to SqlClient, which agrees with the name that
				// GetProviderName reports for the same setting.
				case null:
				case "":
					return SqlClientFactory.Instance;
				// Unknown names end here, so GetFactory can return null, while CreateConnection
				// converts null into an exception.
				default:
					return null;
			}
		}

		/// <summary>
		/// Creates a connection from the specified
		/// <see cref="k_ConnectionStringSetting"/>.
		/// </summary>
		/// <param name="ak_ConnectionStringSetting">
		/// Settings of the connection.
		/// </param>
		/// <returns>
		/// The connection.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// If the data provider is not supported.
		/// </exception>
		private DbConnection CreateConnection(
			k_ConnectionStringSetting ak_ConnectionStringSetting)
		{
			// A null setting, for example the default one when its name was not found, fails here
			// with a null dereference.
			DbProviderFactory k_Factory = GetFactoryByName(
				ak_ConnectionStringSetting.ProviderName);

			// An unsupported provider becomes an ArgumentException that names the provider.
			if (k_Factory == null)
				throw new ArgumentException(
					"Could not get provider \"" +
						ak_ConnectionStringSetting.ProviderName + "\".");

			// The connection is not opened; the caller owns it and must open and dispose it.
			DbConnection k_Con = k_Factory.CreateConnection();
			k_Con.ConnectionString = ak_ConnectionStringSetting.ConnectionString;

			return k_Con;
		}

		/// <summary>
		/// Gets the name of the data provider from the specified
		/// <see cref="k_ConnectionStringSetting"/>.
		/// </summary>
		/// <param name="ak_ConnectionStringSetting">
		/// Settings of the connection.
		/// </param>
		/// <returns>The name of the data provider.</returns>
		private string GetProviderName(
			k_ConnectionStringSetting ak_ConnectionStringSetting)
		{
			// Returns "System.Data.SqlClient" for a null or empty ProviderName, so callers see the
			// same provider that GetFactoryByName picks.
			if (string.IsNullOrEmpty(
				ak_ConnectionStringSetting.ProviderName) == true)
				return "System.Data.SqlClient";

			return ak_ConnectionStringSetting.ProviderName;
		}
		#endregion

		#region IDbDataProvider Members

		/// <summary>
		/// Gets the name of the currently selected connection.
		/// </summary>
		/// <returns>The name of the currently selected connection.</returns>
		public string ConnectionName
		{
			get
			{
				return ms_ConnectionName;
			}
		}

		/// <summary>
		/// Creates a connection using the currently set default
		/// connection.
		/// </summary>
		/// <returns>The connection.</returns>
		public DbConnection CreateConnection()
		{
			// Uses the setting captured in the constructor; renaming the default later is not
			// possible because ms_ConnectionName is only set there.
			return CreateConnection(mk_ConnectionSetting);
		}

		/// <summary>
		/// Creates a connection from the specified connection.
		/// </summary>
		/// <param name="as_ConnectionName">Connection name.</param>
		/// <returns>The connection.</returns>
		/// <exception cref="ArgumentException">
		/// If database connection <paramref name="as_ConnectionName"/> was not
		/// found in config file.
		/// </exception>
		public DbConnection CreateConnection(string as_ConnectionName)
		{
			// Throws ArgumentException for an unknown name before any factory is looked up.
			k_ConnectionStringSetting k_ConSetting =
				GetConnectionStringSetting(as_ConnectionName);
			return CreateConnection(k_ConSetting);
		}

		/// <summary>
		/// Gets the connection string for the currently selected database
		/// connection.
		/// </summary>
		/// <returns>The connection string.</returns>
		public string GetConnectionString()
		{
			// Reads the stored default setting directly, without checking whether it was found.
			return mk_ConnectionSetting.ConnectionString;
		}

		/// <summary>
		/// Gets the connection string for connection with
		/// <paramref name="as_ConnectionName"/>.
		/// </summary>
		/// <param name="as_ConnectionName">Connection name.</param>
		/// <returns>The connection string.</returns>
		public string GetConnectionString(string as_ConnectionName)
		{
			// The named lookup throws ArgumentException for an unknown name, so this never returns
			// a string for a missing connection.
			return GetConnectionStringSetting(as_ConnectionName).
				ConnectionString;
		}

		/// <summary>
		/// Gets the <see cref="DbProviderFactory"/> for the provider of the
		/// currently selected connection.
		/// </summary>
		/// <returns>
		/// The specified <see cref="DbProviderFactory"/>, or <c>null</c> if the
		/// provider is not supported.
		/// </returns>
		public DbProviderFactory GetFactory()
		{
			// Returns null when the default setting names an unsupported provider.
			return GetFactoryByName(mk_ConnectionSetting.ProviderName);
		}

		/// <summary>
		/// Gets the <see cref="DbProviderFactory"/> for the provider of the specified
		/// connection.
		/// </summary>
		/// <param name="as_ConnectionName">Connection name.</param>
		/// <returns>
		/// The specified <see cref="DbProviderFactory"/>, or <c>null</c> if the
		/// provider is not supported.
		/// </returns>
		public DbProviderFactory GetFactory(string as_ConnectionName)
		{
			k_ConnectionStringSetting k_ConSetting =
				GetConnectionStringSetting(as_ConnectionName);
			// An unknown name throws, but a known name with an unsupported provider returns null.
			return GetFactoryByName(k_ConSetting.ProviderName);
		}

		/// <summary>
		/// Gets the data provider name for the currently selected connection.
		/// When the name is empty the "System.Data.SqlClient" is returned.
		/// </summary>
		/// <returns>The data provider name.</returns>
		public string GetProviderName()
		{
			// Applies the SqlClient fallback to the default setting.
			return GetProviderName(mk_ConnectionSetting);
		}

		/// <summary>
		/// Gets the data provider name for the specified connection.
		/// When the name is empty the "System.Data.SqlClient" is returned.
		/// </summary>
		/// <param name="as_ConnectionName">Connection name.</param>
		/// <returns>The specified data provider name.</returns>
		public string GetProviderName(string as_ConnectionName)
		{
			k_ConnectionStringSetting k_ConSetting =
				GetConnectionStringSetting(as_ConnectionName);
			// Applies the SqlClient fallback to the named setting after the lookup has checked
			// that it exists.
			return GetProviderName(k_ConSetting);
		}
		#endregion

		#region Private/protected data.

		/// <summary>
		/// <see cref="IDictionary{TKey,TValue}"/> with connection definitions.
		/// </summary>
		private IDictionary<string,k_ConnectionStringSetting>
			mk_ConnectionStringSettings;

		/// <summary>
		/// The name of the default connection.
		/// </summary>
		private string ms_ConnectionName;

		/// <summary>
		/// Current <see cref="k_ConnectionStringSetting"/>.
		/// </summary>
		private k_ConnectionStringSetting mk_ConnectionSetting;
		#endregion
	}
	#endregion
}
