/*
 * Turns "Exec name 'a', 'b'" command strings into MySQL "CALL name('a', 'b')" statements and runs
 * them over one connection that is kept open between calls. Each public Execute method hands a
 * lambda to the private Execute, which resets the ref outputs, rewrites the command, opens the
 * connection if needed and runs the lambda. A MySqlException is caught there: its number goes into
 * rowsAffected and its message into strErrMsg. ExecuteTable builds on ExecuteDataSet, and ToExec
 * builds the command strings that Execute rewrites.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace GenericDBManipulation
{
    /// <summary>
    /// Runs the site's T-SQL commands ("Exec name 'a', 'b'") on the database, sent as "CALL name('a', 'b')".
    /// The ref int is 0 on success, the error number on a database error, with its message in the ref string.
    /// </summary>
    public class DataFetcher
    {
        /// <summary>
        /// One connection is shared by every call; Execute opens it on first use, and it stays open
        /// until CloseConnection.
        /// </summary>
        private readonly MySqlConnection objConnection;

        public DataFetcher(string strConnectionString)
        {
            objConnection = new MySqlConnection(strConnectionString);
        }

        public bool IsConnected
        {
            get { return objConnection.State == ConnectionState.Open; }
        }

        public object ExecuteScalar(string strCommand, ref int rowsAffected, ref string strErrMsg)
        {
            object objResult = null;
            // The lambda writes to the captured local so the value comes back out of Execute;
            // after a database error it is still null.
            Execute(strCommand, ref rowsAffected, ref strErrMsg, cmd => objResult = cmd.ExecuteScalar());
            return objResult;
        }

        public DataSet ExecuteDataSet(string strCommand, ref int rowsAffected, ref string strErrMsg)
        {
            DataSet dsResult = new DataSet();
            // Fill adds one table per result set; if the call fails, the caller still gets a
            // DataSet, with no tables when nothing was read.
            Execute(strCommand, ref rowsAffected, ref strErrMsg, cmd => new MySqlDataAdapter(cmd).Fill(dsResult));
            return dsResult;
        }

        public DataTable ExecuteTable(string strCommand, ref int rowsAffected, ref string strErrMsg, int intTableIndex)
        {
            DataSet dsResult = ExecuteDataSet(strCommand, ref rowsAffected, ref strErrMsg);
            // An index past the last table gives null rather than throwing: index 1 with a single
            // result set returns null.
            return dsResult.Tables.Count > intTableIndex ? dsResult.Tables[intTableIndex] : null;
        }

        public int ExecuteQuery(string strCommand, ref int rowsAffected, ref string strErrMsg)
        {
            int intRows = 0;
            // The return value is ExecuteNonQuery's count, or 0 on error, so a failure shows only
            // through rowsAffected and strErrMsg.
            Execute(strCommand, ref rowsAffected, ref strErrMsg, cmd => intRows = cmd.ExecuteNonQuery());
            return intRows;
        }

        public void CloseConnection()
        {
            objConnection.Close();
        }

        /// <summary>"Exec name 'a', 'b'" with each value's quotes doubled.</summary>
        internal static string ToExec(string strProcedure, params string[] strValues)
        {
            // ToExec("p", "a", "O'Brien") gives "Exec p 'a', 'O''Brien'", and a null value becomes
            // ''. With no values, string.Join gives "" and the result is "Exec p ''".
            return "Exec " + strProcedure + " '" + string.Join("', '", Array.ConvertAll(strValues, s => (s ?? "").Replace("'", "''"))) + "'";
        }

        private void Execute(string strCommand, ref int rowsAffected, ref string strErrMsg, Action<MySqlCommand> run)
        {
            // Reset first, so a successful call leaves 0 and "" in the ref outputs.
            rowsAffected = 0;
            strErrMsg = "";
            // "Exec p 'a', 'b'" becomes "CALL p('a', 'b')" and "exec p" becomes "CALL p()".
            // Singleline lets the arguments span lines, and text not starting with exec passes
            // unchanged.
            string strCall = Regex.Replace(strCommand, @"^\s*exec\s+(\w+)\s*(.*)$", "CALL $1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            try
            {
                if (!IsConnected)
                {
                    objConnection.Open();
                }
                using (MySqlCommand cmd = new MySqlCommand(strCall, objConnection))
                {
                    run(cmd);
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught here; any other exception reaches the caller with
                // the outputs already reset.
                rowsAffected = ex.Number;
                strErrMsg = ex.Message;
                FT.LogWriter.WriteLog("DataFetcher", "Execute", ex.Message + " : " + strCall, "DB");
            }
        }
    }
}
