/*
 * Scope over the connection that k_TransactionManager.Instance hands out. The constructor opens it
 * through OpenConnection, and Dispose calls CloseConnection once, so every instance should be
 * disposed, typically in a using block, to keep opens and closes paired. Commands created or
 * prepared here get this connection and the manager's current transaction.
 */
using System;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// Predstavlja SQL konekciju.
	/// </summary>
	public class k_SqlCon : IDisposable
	{
		/// <summary>
		/// Predstavlja SQL konekciju.
		/// </summary>
		public k_SqlCon()
		{
			// The manager is captured once, so CreateCommand, CurrentTransaction and Dispose all
			// talk to the same manager.
			mk_Manager = k_TransactionManager.Instance;
			Connection = mk_Manager.OpenConnection();
		}

		/// <summary>
		/// Override-ani destruktor tako da pozove Dispose().
		/// </summary>
		~k_SqlCon()
		{
			// The finalizer passes false, so CloseConnection runs only on an explicit Dispose.
			Dispose(false);
		}

		/// <summary>
		/// Zatvaranje i destrukcija objekta.
		/// </summary>
		/// <param name="ab_Disposing">Dispose() je pozvan.</param>
		protected virtual void Dispose(bool ab_Disposing)
		{
			// The flag makes Dispose idempotent: a second call does not close again.
			if (!mb_Disposed && ab_Disposing)
				mk_Manager.CloseConnection();
			mb_Disposed = true;
		}

		/// <summary>
		/// Oslobadja konekcije i druge po pozivu resurse.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// The finalizer is suppressed because the close has already run.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Kreira SQL komandu.
		/// </summary>
		/// <returns>Kreirana SQL komanda.</returns>
		public SqlCommand CreateCommand()
		{
			return CreateCommand(null);
		}

		/// <summary>
		/// Pripremi komandu za izvršavanje.
		/// </summary>
		public void PrepareCommand(SqlCommand ak_Command)
		{
			// Use this for commands built elsewhere, so they run on this connection and inside the
			// current transaction.
			ak_Command.Connection = Connection;
			ak_Command.Transaction = mk_Manager.CurrentTransaction;
		}

		/// <summary>
		/// Kreira SQL komandu sa mogućnošću specificiranja kommandnog sužatsa.
		/// </summary>
		/// <param name="as_Text">Komadni sadražaj.</param>
		/// <returns>Kreirana SQL komanda.</returns>
		public SqlCommand CreateCommand(string as_Text)
		{
			SqlCommand k_SqlCom = new SqlCommand();
			k_SqlCom.Connection = Connection;
			// The transaction is read at creation time; a transaction started afterwards is not
			// attached to this command.
			k_SqlCom.Transaction = mk_Manager.CurrentTransaction;

			// With null, CommandText is left unset for the caller to fill.
			if (as_Text != null)
				k_SqlCom.CommandText = as_Text;

			return k_SqlCom;
		}

		/// <summary>
		/// Trenutna transakcija.
		/// </summary>
		public SqlTransaction CurrentTransaction
		{
			get
			{
				// Reads the manager's transaction live, so it reflects Begin and Commit calls made
				// after this object was created.
				return mk_Manager.CurrentTransaction;
			}
		}

		/// <summary>
		/// Unutarnji upravljac.
		/// </summary>
		internal k_TransactionManager mk_Manager;

		/// <summary>
		/// Aktuelna SQL konekcija.
		/// </summary>
		public readonly SqlConnection Connection;

		/// <summary>
		/// Indikacija dispose-ing objekta.
		/// </summary>
		private bool mb_Disposed;
	}
}
