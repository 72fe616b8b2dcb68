// Stand-in for Microsoft Enterprise Library's Data Access Application Block, which no package serves:
// only the two calls this site makes, written from its callers, handing on to MySqlConnector.
using System.Data;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string strConnectionString;

        internal Database(string connectionString)
        {
            strConnectionString = connectionString;
        }

        /// <summary>Runs the procedure with the values as its parameters, in order; each result set is a table.</summary>
        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            DataSet dsResult = new DataSet();
            using (MySqlConnection objConnection = new MySqlConnection(strConnectionString))
            using (MySqlCommand cmd = new MySqlCommand("", objConnection))
            {
                string[] strNames = new string[parameterValues.Length];
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    strNames[i] = "@p" + i;
                    cmd.Parameters.AddWithValue(strNames[i], parameterValues[i]);
                }
                cmd.CommandText = "CALL " + storedProcedureName + "(" + string.Join(", ", strNames) + ")";
                new MySqlDataAdapter(cmd).Fill(dsResult);
            }
            return dsResult;
        }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }
}
