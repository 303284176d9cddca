/*
 * Declares the contract for a SQL Server helper: opening a connection, running commands, counting
 * rows, calling procedures, and returning scalars, readers, DataSets and DataTables, plus bulk
 * insert.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace TPDeliverySync
{
    interface ISqlf
    {
        bool Connect();
        bool ExecuteQuery(string sql);
        /// <summary>
        /// The transaction is passed by ref so the command can join one the caller already holds.
        /// lRecordsAffected defaults to zero.
        /// </summary>
        bool ExecuteQuery(string lstr, ref SqlTransaction lTrn, long lRecordsAffected = 0);
        int RecordCount(string str, ref SqlTransaction lTrn);
        DataSet ExecuteProc(string CommText, SqlParameter[] SqlParam);
        string GetDate(string str);
        string ExecuteScalar(string str);
        int RecordCount(string str);
        DataSet ExecuteCmd(string sql);
        SqlDataReader ExecuteDataReader(string Sql);
        DataTable ExecuteDataTable(string sql);
        void SqlBulkInsert(DataTable ldt, string lTableName, string lStr);
    }
}
