/*
 * Runs SQL text on PostgreSQL via Npgsql, each call using a new connection built from the stored
 * string: queries come back as a DataTable, commands as the affected-row count.
 */
using System.Data;
using Npgsql;

namespace sysBaseDAL.common
{
    public class sqlHelper
    {
        private string connectionString;

        public sqlHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataTable getTableData(string sql)
        {
            DataTable dt = new DataTable();
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(sql, connectionString))
            {
                // Fill opens and closes the connection itself when it is not already open.
                da.Fill(dt);
            }
            return dt;
        }

        public int commExec(string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
