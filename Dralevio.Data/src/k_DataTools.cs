/*
 * Static holder for the process-wide IDbDataProvider, which k_DataComponent sets and clears, plus
 * a helper that returns a SqlConnection from it.
 */
using System.Data.SqlClient;
using System.Data.Common;
using System.Configuration;
using System.Configuration.Provider;

namespace Dralevio.Data
{
	#region class: k_DataTools

	/// <summary>
	/// This class groups a few tools together.
	/// </summary>
	public class k_DataTools
	{
		/// <summary>
		/// <see cref="DbDataProvider"/>
		/// </summary>
		private static IDbDataProvider mk_DbDataProvider;

		/// <summary>
		/// Gets/sets the currently selected <see cref="IDbDataProvider"/>.
		/// </summary>
		public static IDbDataProvider DbDataProvider
		{
			get
			{
				return mk_DbDataProvider;
			}

			set
			{
				mk_DbDataProvider = value;
			}
		}

		/// <summary>
		/// Terminates the data tools.
		/// </summary>
		public static void Terminate()
		{
			// After this, CreateConnection throws until a provider is set again.
			DbDataProvider = null;
		}

		/// <summary>
		/// Creates a SqlConnection using the currently selected database
		/// connection information.
		/// </summary>
		/// <returns>A new <see cref="SqlConnection"/>.</returns>
		public static SqlConnection CreateConnection()
		{
			// A missing provider is reported as a configuration error rather than as a null
			// dereference.
			if (DbDataProvider == null)
				throw new ConfigurationErrorsException(
					"DbDataProvider missing");

			// The cast throws InvalidCastException when the provider's connection is not a
			// SqlConnection, for example with an Odbc setting. The connection comes back unopened.
			return (SqlConnection) mk_DbDataProvider.CreateConnection();
		}
	}
	#endregion
}
