/*
 * Runs SQL Server commands using static settings assigned elsewhere. Readers, non-queries and bulk
 * copy each open a new connection from ConString, while GetDataTable fills from the shared
 * connection property. SqlBulkInsert first queries the destination through GetDataTable to learn
 * its columns, then bulk copies only the matching ones.
 */
using System.Data;
using System.Data.SqlClient;

namespace WelriFen.Data
{
    public class DataContext
    {
        public static SqlConnection connection { get; set; }
        public static string ConString { get; set; }
        /// <summary>
        /// The reader is opened with CommandBehavior.CloseConnection and returned live, so the
        /// caller must dispose it to release the connection. Disposing the command at the end of
        /// the using block does not close the connection.
        /// </summary>
        public SqlDataReader GetDataReader(string str)
        {
            SqlDataReader rdr;
            using (SqlCommand cmd = new SqlCommand(str, new SqlConnection(ConString)))
            {
                cmd.Connection.Open();
                try
                {
                    rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch
                {
                    // If ExecuteReader throws, no reader owns the open connection yet, so it is
                    // disposed here before rethrowing.
                    cmd.Connection.Dispose();
                    throw;
                }
            }
            return rdr;
        }

        public int ExecuteQuery(string str)
        {
            int rowAffected;
            using (SqlConnection con = new SqlConnection(ConString))
            using (SqlCommand cmd = new SqlCommand(str, con))
            {
                // A freshly created connection is always Closed, so this check always opens it.
                if (cmd.Connection.State == ConnectionState.Closed)
                {
                    cmd.Connection.Open();
                }
                rowAffected = cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            return rowAffected;
        }

        public int ExecuteQuery(string str, SqlParameter[] parameters)
        {
            int rowAffected;
            using (SqlConnection con = new SqlConnection(ConString))
            using (SqlCommand cmd = new SqlCommand(str, con))
            {
                // A null parameter array is allowed and runs the text with no parameters.
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                if (cmd.Connection.State == ConnectionState.Closed)
                {
                    cmd.Connection.Open();
                }
                rowAffected = cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            return rowAffected;
        }

        public DataTable GetDataTable(string str)
        {

            DataTable dt = new DataTable();
            // Uses the shared static connection, not ConString, so connection must be set first.
            // SqlDataAdapter.Fill opens it if it is closed and closes it again afterwards.
            using (SqlDataAdapter da = new SqlDataAdapter(str, connection))
            {
                da.Fill(dt);
            }
            return dt;
        }

        public void SqlBulkInsert(DataTable ldt, string lTableName, string lStr)
        {
            // lStr is a query whose result columns describe the destination. For example, source
            // columns A, B and C against a result with A and C maps A and C by name, and B is left
            // out of the copy.
            DataTable DestData = GetDataTable(lStr);

            using (SqlBulkCopy lSlkCpy = new SqlBulkCopy(ConString))
            {
                for (int i = 0; i < ldt.Columns.Count; i++)
                {
                    string Colname = ldt.Columns[i].ToString();
                    if (DestData.Columns.Contains(Colname))
                    {
                        int Colindex = DestData.Columns.IndexOf(Colname);
                        string destColname = DestData.Columns[Colindex].ToString();
                        lSlkCpy.ColumnMappings.Add(destColname, destColname);
                    }
                }
                lSlkCpy.DestinationTableName = lTableName;
                lSlkCpy.WriteToServer(ldt);
            }
        }
    }
}
