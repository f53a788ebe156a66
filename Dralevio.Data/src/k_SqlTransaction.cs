/*
 * Connection scope that also runs a transaction through the shared k_TransactionManager. Begin
 * starts a transaction unless this object already has one open, Commit or Rollback ends it exactly
 * once, and Dispose rolls back if neither was called. mb_Completed is true whenever this object
 * has no open transaction.
 */
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// SQL transaction.
	/// </summary>
	public class k_SqlTransaction : k_SqlCon
	{
		/// <summary>
		/// Transakcija koja automatski pocinje.
		/// </summary>
		public k_SqlTransaction()
			: this(false)
		{
		}

		/// <summary>
		/// Kreira instancu SQL transakcije specificretei parametrom za način rada.
		/// </summary>
		/// <param name="ab_ManualBegin">
		/// Parametar false -> automatski start transakcije.
		/// </param>
		public k_SqlTransaction(bool ab_ManualBegin)
		{
			// Starting as completed is what allows Begin to start the first transaction.
			mb_Completed = true;

			// With false, the transaction starts right away; with true, the caller must call
			// Begin.
			if (!ab_ManualBegin)
			{
				try
				{
					Begin();
				}
				catch
				{
					// The caller never gets this object to dispose, so the base connection is closed here.
					Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Započinje novu transakciju.
		/// </summary>
		public void Begin()
		{
			if (mb_Completed)
			{
				mk_Manager.StartTransaction();
				mb_Completed = false;
			}
		}

		/// <summary>
		/// Izvrsava i pokusava da primeni sve komande/zahteve/naredbe na bazu podataka
		/// koje su sadrzane u transakciji.
		/// </summary>
		public void Commit()
		{
			if (!mb_Completed)
			{
				// The flag is set before EndTransaction, so if ending throws, a later Commit,
				// Rollback or Dispose does not try again.
				mb_Completed = true;
				mk_Manager.EndTransaction(true);
			}
		}

		/// <summary>
		/// Otkazuje sve komande/zahteve/naredbe koje su sadrzane u
		/// transakciji tako da ne budu pokusane da se primene na DB.
		/// </summary>
		public void Rollback()
		{
			if (!mb_Completed)
			{
				mb_Completed = true;
				mk_Manager.EndTransaction(false);
			}
		}

		/// <summary>
		/// Zatvaranje i destrukcija objekta.
		/// </summary>
		/// <param name="ab_Disposing">Dispose() je pozvan.</param>
		protected override void Dispose(bool ab_Disposing)
		{
			try
			{
				if (!mb_Disposed)
				{
					// Only an explicit Dispose rolls back; the finalizer path leaves the manager
					// untouched.
					if (ab_Disposing && !mb_Completed)
						Rollback();
				}

				mb_Disposed = true;
			}
			finally
			{
				// The finally block makes the base class close the connection even if the rollback
				// throws. The base class keeps its own private disposed flag.
				base.Dispose(ab_Disposing);
			}
		}

		/// <summary>
		/// Indikacija da li je transakcija izvršena.
		/// </summary>
		protected bool mb_Completed;

		/// <summary>
		/// Indikacija da li je objekat disposed.
		/// </summary>
		private bool mb_Disposed;
	}
}
