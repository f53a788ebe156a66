using System;
using System.Threading;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// Provides centralized transaction management for MSSQL DataAccess.
	/// Manages a transaction count, used by classes accessing data for transaction control.
	/// The first time a transaction is started, a connection is opened.
	/// Each nested transaction start increments a counter. 
	/// Calls to rollback and commit are only performed when the counter reach 0, at which
	/// point the connection is closed.
	/// 
	/// Since one instance of this class is created for each thread, it should always be
	/// accessed through the Instance attribute i.e.:
	/// k_TransactionManager lk_TransMgr = k_TransactionManager.Instance;
	/// 
	/// The first time the Instance attrubute is used, a unique instance is created for
	/// the current thread and the instance is stored with the thread using thread
	/// local storage (Thread.SetData). The instance is reference using Thread.GetData.
	/// </summary>
	internal class k_TransactionManager
	{
		#region Member Variables...
		protected SqlConnection mk_Connection;
		protected SqlTransaction mk_Transaction;
		protected int mi_NestingLevel;
		protected int mi_ConRefCount;
		private bool mb_ForceRollback;
		// Store the LocalDataStoreSlot key for the current thread
		static LocalDataStoreSlot mk_DataSlot = Thread.AllocateDataSlot();
		#endregion
		#region Constructors etc...
		/// <summary>
		/// Singleton pattern implementation. Every thread has its own instance stored as thread
		/// local data. Each thread has its own transactions and connection.
		/// </summary>
		public static k_TransactionManager Instance
		{
			get
			{
				// Attempt to retrive the data from the current thread ...
				k_TransactionManager lk_Instance = Thread.GetData(mk_DataSlot) as k_TransactionManager;
				// if we failed to get the data instance not 'null' ...
				if(lk_Instance == null)
				{
					// create a new object to align with this thread ...
					lk_Instance = new k_TransactionManager();
					// now store data with this thread ...
					Thread.SetData(mk_DataSlot, lk_Instance);
				}	
				// return the appropriate instance for the thread ...
				return lk_Instance;
			}
		}

		/// <summary>
		/// Constructor sets the connection object and initializes other members.
		/// </summary>
		/// <param name="ak_Connection">The connection used for all transactions of this instance</param>
		protected  k_TransactionManager(SqlConnection ak_Connection)
		{
			mi_NestingLevel = 0;
			mk_Connection = ak_Connection;
		}
		
		protected k_TransactionManager()
		{
			mi_NestingLevel = 0;
			mk_Connection = k_DataTools.CreateConnection();
		}
		#endregion
		#region Public methods...
		/// <summary>
		/// Starts a new transaction.
		/// If this is the first transaction in a nested sequence:
		/// a). open the connection and set the reference count to one
		/// b) start a BEGIN TRANSACTION
		/// If this is a nested call:
		/// a) don't start a transaction
		/// b) increment the reference count
		/// </summary>
		public void StartTransaction()
		{
			// if this is the first transaction, open connection ...
			if(mi_NestingLevel==0)
			{
				// Always open the connection
				OpenConnection();
				
				mb_ForceRollback = false;
				// Start a transaction
				try
				{
					mk_Transaction = mk_Connection.BeginTransaction();
				}
				catch
				{
					CloseConnection();
					throw;
				}
			}
			// Increment the "nested level"
			mi_NestingLevel++;
		}

		/// <summary>
		/// Ends a transaction.
		/// If this is the last nested call (i.e. last nested level) 
		/// a). perform the necessary commit or rollback tasks
		/// b). clean up the references required for our implementation
		/// If this is a nested call...
		/// a). determine if the reference counter unded 0
		/// b). if it is 0, perform the commit or rollback
		/// </summary>
		/// <param name="ab_Commit">Indicate if this a rollback or commit operation</param>
		public void EndTransaction(bool ab_Commit)
		{
			// ensure a transaction is active ...
			if(mi_NestingLevel == 0)
			{
				throw new InvalidOperationException("No current active transaction.");
			}
			// Decrement the number of nested transactions
			if(--mi_NestingLevel==0)
			{
				try
				{
					// Force rollback....
					if(ab_Commit && !mb_ForceRollback)
					{
						mk_Transaction.Commit();
					}
					else
					{
						try
						{
							mk_Transaction.Rollback();
						}
						catch(SqlException)
						{
							// try not to be noisy...
						}
					}
					// This support for nested transactions
					// we require a commit, but some interior part
					// demands a rollback
					if(ab_Commit && mb_ForceRollback)
					{
						throw new k_SqlTransactionException("Nested transaction demanded rollback");
					}
				}
				// clean up regardless of outcome of rollback/commit
				finally
				{
					mk_Transaction = null;
					// Always close the connection
					// so this instance is not connected to the database ...
					CloseConnection();
				}
			}
			else if(!ab_Commit)
			{
				mb_ForceRollback = true;
			}
		}

		/// <summary>
		/// Opens the connection if this is the only connection
		/// This allows us to share the connection across nested calls on this thread
		/// Use OpenConnection and CloseConnection for operations outside a transaction
		/// </summary>
		/// <returns>The opened connection</returns>
		public SqlConnection OpenConnection()
		{
			if(mi_ConRefCount == 0)
			{
				mk_Connection.Open();
			}
			// Increment the number of references to the connection
			mi_ConRefCount++;
			return mk_Connection;
		}
		/// <summary>
		/// Closes the connection if the last connection's reference has been closed
		/// </summary>
		public void CloseConnection()
		{
			if(mi_ConRefCount <=0)
			{
				throw new InvalidOperationException("Connection reference count is 0");
			}
			if(--mi_ConRefCount == 0)
			{
				mk_Connection.Close();
			}
		}

		public SqlTransaction CurrentTransaction
		{
    		get
			{
		     	return mk_Transaction;
    		}
		}
		#endregion
	}
}
