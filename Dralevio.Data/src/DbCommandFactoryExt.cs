#region Using

using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

#endregion

namespace Dralevio.Data {
    /// <summary>DbCommandFactory with extensions.</summary>
    public static class DbCommandFactoryExt {
        /// <summary>Permet de créer une connexion en passant la connectionString en paramétre</summary>
        /// <param name="ak_DbProviderFactory">DbProviderFactory used to create the connection</param>
        /// <param name="as_ConnectionString">Connection string</param>
        /// <returns>DbConnection created from factory</returns>
        public static DbConnection CreateConnection(this DbProviderFactory ak_DbProviderFactory, string as_ConnectionString) {
            DbConnection connection = ak_DbProviderFactory.CreateConnection();
            connection.ConnectionString = as_ConnectionString;
            return connection;
        }

        /// <summary>Permet de créer une connexion en passant la connectionString en paramétre et l'ouvre</summary>
        /// <param name="ak_DbProviderFactory">DbProviderFactory used to create the connection</param>
        /// <param name="as_ConnectionString">Connection string</param>
        /// <returns>DbConnection created from factory</returns>
        public static DbConnection OpenConnection(this DbProviderFactory ak_DbProviderFactory, string as_ConnectionString) {
            DbConnection connection = ak_DbProviderFactory.CreateConnection();
            connection.ConnectionString = as_ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>Permet de créer une commande</summary>
        /// <param name="ak_DbProviderFactory">DbProviderFactory used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>DbCommand created from factory</returns>
        public static DbCommand CreateCommand(this DbProviderFactory ak_DbProviderFactory, string as_CommandText) {
            DbCommand command = ak_DbProviderFactory.CreateCommand();
            command.CommandText = as_CommandText;
            return command;
        }

        /// <summary>Permet de créer une commande</summary>
        /// <param name="ak_DbTransaction">DbTransaction used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>DbCommand created from factory</returns>
        public static DbCommand CreateCommand(this DbTransaction ak_DbTransaction, string as_CommandText) {
            DbCommand command = ak_DbTransaction.Connection.CreateCommand(as_CommandText);
            command.Transaction = ak_DbTransaction;
            return command;
        }

        /// <summary>Permet de créer une commande</summary>
        /// <param name="ak_DbTransaction">DbTransaction used to create the command</param>
        /// <returns>DbCommand created from factory</returns>
        public static DbCommand CreateCommand(this DbTransaction ak_DbTransaction) {
            DbCommand command = ak_DbTransaction.Connection.CreateCommand();
            command.Transaction = ak_DbTransaction;
            return command;
        }

        /// <summary>Permet de créer une commande</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>DbCommand created from factory</returns>
        public static DbCommand CreateCommand(this DbConnection ak_DbConnection, string as_CommandText) {
            DbCommand command = ak_DbConnection.CreateCommand();
            command.CommandText = as_CommandText;
            return command;
        }

        /// <summary>Permet de créer une commande</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandFormat">Command template</param>
        /// <param name="ak_Params">Parameters to format</param>
        /// <returns>DbCommand created from factory</returns>
        public static DbCommand CreateCommand(this DbConnection ak_DbConnection, string as_CommandFormat, params object[] ak_Params) {
            return ak_DbConnection.CreateCommand(string.Format(as_CommandFormat, ak_Params));
        }

        /// <summary>Permet d'exécuter rapidement une requête ayant comme résultat une seule ligne avec une seule colonne.</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The object returned by the query</returns>
        public static object ExecuteScalar(this DbConnection ak_DbConnection, string as_CommandText) {
            using (DbCommand cmd = ak_DbConnection.CreateCommand(as_CommandText)) {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Permet d'exécuter rapidement une requête ayant comme résultat une seule ligne avec une seule colonne.</summary>
        /// <param name="ak_DbTransaction">DbTransaction used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The object returned by the query</returns>
        public static object ExecuteScalar(this DbTransaction ak_DbTransaction, string as_CommandText) {
            using (DbCommand cmd = ak_DbTransaction.CreateCommand(as_CommandText)) {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Permet d'exécuter rapidement une requête ayant comme résultat une seule ligne avec une seule colonne.</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The object returned by the query</returns>
        public static object ExecuteScalar(this k_SqlCon ak_DbConnection, string as_CommandText) {
            using (SqlCommand cmd = ak_DbConnection.CreateCommand(as_CommandText)) {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Permet d'exécuter rapidement une requête sans résultat.</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The number of rows affected</returns>
        public static int ExecuteNonQuery(this DbConnection ak_DbConnection, string as_CommandText) {
            using (DbCommand cmd = ak_DbConnection.CreateCommand(as_CommandText)) {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Permet d'exécuter rapidement une requête sans résultat.</summary>
        /// <param name="ak_DbTransaction">DbTransaction used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The number of rows affected</returns>
        public static int ExecuteNonQuery(this DbTransaction ak_DbTransaction, string as_CommandText) {
            using (DbCommand cmd = ak_DbTransaction.CreateCommand(as_CommandText)) {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Permet d'exécuter rapidement une requête sans résultat.</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_CommandText">Command's text</param>
        /// <returns>The number of rows affected</returns>
        public static int ExecuteNonQuery(this k_SqlCon ak_DbConnection, string as_CommandText) {
            using (SqlCommand cmd = ak_DbConnection.CreateCommand(as_CommandText)) {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Permet de créer rapidement une commande pour une procédure storée</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_ProcName">Stored Procedure's name</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreateProcCommand(this DbConnection ak_DbConnection, string as_ProcName) {
            DbCommand command = ak_DbConnection.CreateCommand(as_ProcName);
            command.CommandType = CommandType.StoredProcedure;
            command.AddParameter("RETURN_VALUE", DbType.Int32, ParameterDirection.ReturnValue);
            return command;
        }

        /// <summary>Permet de créer rapidement une commande pour une procédure storée</summary>
        /// <param name="ak_DbTransaction">DbTransaction used to create the command</param>
        /// <param name="as_ProcName">Stored Procedure's name</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreateProcCommand(this DbTransaction ak_DbTransaction, string as_ProcName) {
            DbCommand command = ak_DbTransaction.CreateCommand(as_ProcName);
            command.CommandType = CommandType.StoredProcedure;
            command.AddParameter("RETURN_VALUE", DbType.Int32, ParameterDirection.ReturnValue);
            return command;
        }

        /// <summary>Permet de créer rapidement une commande pour une procédure storée</summary>
        /// <param name="ak_DbConnection">DbConnection used to create the command</param>
        /// <param name="as_ProcName">Stored Procedure's name</param>
        /// <returns>A ready to run command</returns>
        public static SqlCommand CreateProcCommand(this k_SqlCon ak_DbConnection, string as_ProcName) {
            SqlCommand command = ak_DbConnection.CreateCommand(as_ProcName);
            command.CommandType = CommandType.StoredProcedure;
            command.AddParameter("RETURN_VALUE", DbType.Int32, ParameterDirection.ReturnValue);
            return command;
        }

        private static string CreatePagingCommandText(string as_Query, string as_OrderBy, int ai_Index, int ai_PageSize) {
            if(string.IsNullOrEmpty(as_Query) || string.IsNullOrEmpty(as_OrderBy)) {
                throw new ArgumentNullException();
            }

            return string.Format(@"SELECT @TotalCount = COUNT(*)
FROM (
	{0}
) Tbl1;

SELECT *
FROM (
	SELECT * , ROW_NUMBER() OVER(ORDER BY {1}) AS RowNumber
	FROM (
		{0}
	) Tbl2
) Tbl1
WHERE Tbl1.RowNumber BETWEEN {2} AND {3}
ORDER BY Tbl1.RowNumber",
                                 as_Query, as_OrderBy, ai_Index + 1, ai_PageSize != 0 ? (ai_Index + ai_PageSize).ToString() : "@TotalCount");
        }

        private static string CreatePagingCommandText(string as_Columns, string as_Table, string as_Where, string as_KeyColumn, string as_Type, int ai_Index, int ai_PageSize) {
            var sqlQuery = new StringBuilder();
            sqlQuery.AppendFormat("DECLARE @MinKey {0};", as_Type);
            sqlQuery.AppendFormat("SELECT @TotalCount = COUNT(*) FROM ");
            sqlQuery.Append(as_Table);
            if(!string.IsNullOrEmpty(as_Where)) {
                sqlQuery.Append(" WHERE ");
                sqlQuery.Append(as_Where);
            }
            sqlQuery.Append(";");

            if(ai_PageSize > 0) {
                if(ai_Index > 0) {
                    sqlQuery.AppendFormat("SET ROWCOUNT {0}; ", ai_Index + 1);
                    sqlQuery.Append("SELECT @MinKey = ");
                    sqlQuery.Append(as_KeyColumn);
                    sqlQuery.Append(" FROM ");
                    sqlQuery.Append(as_Table);
                    if(!string.IsNullOrEmpty(as_Where)) {
                        sqlQuery.Append(" WHERE ");
                        sqlQuery.Append(as_Where);
                    }
                    sqlQuery.Append(" ORDER BY ");
                    sqlQuery.Append(as_KeyColumn);
                    sqlQuery.Append(";");
                } else {
                    sqlQuery.AppendFormat("SELECT @MinKey = MIN({0}) FROM {1};", as_KeyColumn, as_Table);
                }

                sqlQuery.AppendFormat("SET ROWCOUNT {0};", ai_PageSize);
            }

            sqlQuery.Append("SELECT ");
            sqlQuery.Append(as_Columns);
            sqlQuery.Append(" FROM ");
            sqlQuery.Append(as_Table);
            var whereClause = new StringBuilder();
            if(ai_PageSize > 0) {
                whereClause.Append("(");
                whereClause.Append(as_KeyColumn);
                whereClause.Append(" >= @MinKey)");
            }
            if(as_Where != null && as_Where.Length > 0) {
                if(whereClause.Length > 0) {
                    whereClause.Append(" AND ");
                }
                whereClause.Append("(");
                whereClause.Append(as_Where);
                whereClause.Append(")");
            }
            if(whereClause.Length > 0) {
                sqlQuery.Append(" WHERE ");
                sqlQuery.Append(whereClause);
            }
            sqlQuery.Append(" ORDER BY ");
            sqlQuery.Append(as_KeyColumn);
            sqlQuery.Append(";");
            if(ai_PageSize > 0) {
                sqlQuery.Append("SET ROWCOUNT 0;");
            }
            return sqlQuery.ToString();
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Query">SQL Query to convert to get data paged</param>
        /// <param name="as_OrderBy">Order by for the query</param>
        /// <param name="ai_Index">index to get the correct page</param>
        /// <param name="ai_PageSize">size of a page</param>
        /// <returns>A ready to run command</returns>
        public static SqlCommand CreatePagingCommand(this k_SqlCon ak_DbConnection, string as_Query, string as_OrderBy, int ai_Index, int ai_PageSize) {
            SqlCommand sqlCommand = ak_DbConnection.CreateCommand(CreatePagingCommandText(as_Query, as_OrderBy, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Query">SQL Query to convert to get data paged</param>
        /// <param name="as_OrderBy">Order by for the query</param>
        /// <param name="ai_Index">index to get the correct page</param>
        /// <param name="ai_PageSize">size of a page</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreatePagingCommand(this DbConnection ak_DbConnection, string as_Query, string as_OrderBy, int ai_Index, int ai_PageSize) {
            DbCommand sqlCommand = ak_DbConnection.CreateCommand(CreatePagingCommandText(as_Query, as_OrderBy, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbTransaction">Transaction sur l'instance</param>
        /// <param name="as_Query">SQL Query to convert to get data paged</param>
        /// <param name="as_OrderBy">Order by for the query</param>
        /// <param name="ai_Index">index to get the correct page</param>
        /// <param name="ai_PageSize">size of a page</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreatePagingCommand(this DbTransaction ak_DbTransaction, string as_Query, string as_OrderBy, int ai_Index, int ai_PageSize) {
            DbCommand sqlCommand = ak_DbTransaction.CreateCommand(CreatePagingCommandText(as_Query, as_OrderBy, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Columns">Columns to retrieve from the query</param>
        /// <param name="as_Table">The table or view to retrieve data from</param>
        /// <param name="as_Where">Where clause to get the correct data filtered</param>
        /// <param name="as_KeyColumn">Key column for identity</param>
        /// <param name="as_Type">Type of the key column for working properly with everything</param>
        /// <param name="ai_Index">index of the page to display</param>
        /// <param name="ai_PageSize">size of the page to follow</param>
        /// <returns>A ready to run command</returns>
        public static SqlCommand CreatePagingCommand(this k_SqlCon ak_DbConnection, string as_Columns, string as_Table, string as_Where, string as_KeyColumn, string as_Type, int ai_Index, int ai_PageSize) {
            SqlCommand sqlCommand = ak_DbConnection.CreateCommand(CreatePagingCommandText(as_Columns, as_Table, as_Where, as_KeyColumn, as_Type, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Columns">Columns to retrieve from the query</param>
        /// <param name="as_Table">The table or view to retrieve data from</param>
        /// <param name="as_Where">Where clause to get the correct data filtered</param>
        /// <param name="as_KeyColumn">Key column for identity</param>
        /// <param name="ai_Index">index of the page to display</param>
        /// <param name="ai_PageSize">size of the page to follow</param>
        /// <returns>A ready to run command</returns>
        public static SqlCommand CreatePagingCommand(this k_SqlCon ak_DbConnection, string as_Columns, string as_Table, string as_Where, string as_KeyColumn, int ai_Index, int ai_PageSize) {
            return ak_DbConnection.CreatePagingCommand(as_Columns, as_Table, as_Where, as_KeyColumn, "int", ai_Index, ai_PageSize);
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Columns">Columns to retrieve from the query</param>
        /// <param name="as_Table">The table or view to retrieve data from</param>
        /// <param name="as_Where">Where clause to get the correct data filtered</param>
        /// <param name="as_KeyColumn">Key column for identity</param>
        /// <param name="as_Type">Type of the key column for working properly with everything</param>
        /// <param name="ai_Index">index of the page to display</param>
        /// <param name="ai_PageSize">size of the page to follow</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreatePagingCommand(this DbConnection ak_DbConnection, string as_Columns, string as_Table, string as_Where, string as_KeyColumn, string as_Type, int ai_Index, int ai_PageSize) {
            DbCommand sqlCommand = ak_DbConnection.CreateCommand(CreatePagingCommandText(as_Columns, as_Table, as_Where, as_KeyColumn, as_Type, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbTransaction">Transaction sur l'instance</param>
        /// <param name="as_Columns">Columns to retrieve from the query</param>
        /// <param name="as_Table">The table or view to retrieve data from</param>
        /// <param name="as_Where">Where clause to get the correct data filtered</param>
        /// <param name="as_KeyColumn">Key column for identity</param>
        /// <param name="as_Type">Type of the key column for working properly with everything</param>
        /// <param name="ai_Index">index of the page to display</param>
        /// <param name="ai_PageSize">size of the page to follow</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreatePagingCommand(this DbTransaction ak_DbTransaction, string as_Columns, string as_Table, string as_Where, string as_KeyColumn, string as_Type, int ai_Index, int ai_PageSize) {
            DbCommand sqlCommand = ak_DbTransaction.CreateCommand(CreatePagingCommandText(as_Columns, as_Table, as_Where, as_KeyColumn, as_Type, ai_Index, ai_PageSize));
            sqlCommand.AddParameter("@TotalCount", DbType.Int32, ParameterDirection.Output);
            return sqlCommand;
        }

        /// <summary>Permet de créer rapidement une commande paginée</summary>
        /// <param name="ak_DbConnection">Connexion à l'instance</param>
        /// <param name="as_Columns">Columns to retrieve from the query</param>
        /// <param name="as_Table">The table or view to retrieve data from</param>
        /// <param name="as_Where">Where clause to get the correct data filtered</param>
        /// <param name="as_KeyColumn">Key column for identity</param>
        /// <param name="ai_Index">index of the page to display</param>
        /// <param name="ai_PageSize">size of the page to follow</param>
        /// <returns>A ready to run command</returns>
        public static DbCommand CreatePagingCommand(this DbConnection ak_DbConnection, string as_Columns, string as_Table, string as_Where, string as_KeyColumn, int ai_Index, int ai_PageSize) {
            return ak_DbConnection.CreatePagingCommand(as_Columns, as_Table, as_Where, as_KeyColumn, "int", ai_Index, ai_PageSize);
        }
    }
}
