using System;
using System.Data.Common;
using Dralevio.Common;

namespace Dralevio.Data
{
	public interface IDbDataProvider
	{
		/// <summary>
		/// Default connection string name.
		/// </summary>
		String ConnectionName { get; }

		/// <summary>
		/// Returns the name of the provider.
		/// <remarks>
		///     Provider names are something the developer should be aware of if a helper method is
		///     not available for creating something like a DbConnection. Supposedly knowing the
		///     provider name allows developer to instantiate a connection by name, but this has
		///     not yet been experimented with.
		/// </remarks>
		/// </summary>
		String GetProviderName();

		/// <summary>
		/// Returns the name of the provider.
		/// <remarks>
		///     Provider names are something the developer should be aware of if a helper method is
		///     not available for creating something like a DbConnection. Supposedly knowing the
		///     provider name allows developer to instantiate a connection by name, but this has
		///     not yet been experimented with.
		/// </remarks>
		/// </summary>
		String GetProviderName(String as_ConnectionName);

		/// <summary>
		/// Returns a DbProviderFactory for the underlying database.
		/// <remarks>
		///     The provider returned by the default empty-string-parameter version of this method
		///     must be a valid defined provider. Depending on the default value in the app config,
		///     this will typically be a DDMS, but it could be a defined non-DDMS provider.
		/// </remarks>
		/// </summary>
	    DbProviderFactory GetFactory();

		/// <summary>
		/// Returns a DbProviderFactory for the underlying database.
		/// <remarks>
		///     The provider returned by the default empty-string-parameter version of this method
		///     must be a valid defined provider. Depending on the default value in the app config,
		///     this will typically be a DDMS, but it could be a defined non-DDMS provider.
		/// </remarks>
		/// </summary>
		DbProviderFactory GetFactory(String as_ConnectionName);

		/// <summary>
		/// Returns a connection string for the underlying database.
		/// <remarks>
		///     The connection string returned by the default empty-string-parameter version of
		///     this method must be a valid defined connection string. Depending on the default
		///     value in the app config, this will typically be a DDMS, but it could be a defined
		///     non-DDMS connection string.
		/// </remarks>
		/// </summary>
		String GetConnectionString();

		/// <summary>
		/// Returns a connection string for the underlying database.
		/// <remarks>
		///     The connection string returned by the default empty-string-parameter version of
		///     this method must be a valid defined connection string. Depending on the default
		///     value in the app config, this will typically be a DDMS, but it could be a defined
		///     non-DDMS connection string.
		/// </remarks>
		/// </summary>
		String GetConnectionString(String as_ConnectionName);

		/// <summary>
		/// Returns a DbConnection.
		/// <remarks>
		///     The value is returned for what should be the default connectionstring as defined
		///     in the config file. The DDMS is always defined with a connection string name of
		///     an empty string. If the default connection string defined in the config file is
		///     not the DDMS (e.g. SQL Server, OLE DB), this method will return an unopened
		///     connection that is non-DDMS.
		/// </remarks>
		/// </summary>
		DbConnection CreateConnection();

		/// <summary>
		/// Returns an unopened connection.
		/// <remarks>
		///     You can use this method if you use other data providers. The value is returned for
		///     the specific connection string if it is defined in the config file and, if not, it
		///     throws a <see cref="ConfigurationErrorsException"/> exception.
		/// </remarks>
		/// </summary>
		DbConnection CreateConnection(String as_ConnectionName);
	}
}
