/*
 * Two stored-procedure wrappers. One reads a user's session key for a user and group from the
 * WEBADMIN database. The other inserts a fund withdrawal alert row into the PG database. Each
 * opens its own DataFetcher, makes one call and closes it.
 */
using System;
using FT.GenericBL;
using GenericDBManipulation;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        /// <summary>The user's current session key: the one the latest sign-in recorded.</summary>
        public static string GetSessionId(string strUserId, string strGroupId, int intSessionType)
        {
            int rowsAffected = 0;
            string strErrMsg = string.Empty;
            DataFetcher df = new DataFetcher(GenericConfigManager.WEBADMIN_CONN_STRING);
            object objKey = df.ExecuteScalar(DataFetcher.ToExec("stp_GetSessionId", strUserId, strGroupId), ref rowsAffected, ref strErrMsg);
            df.CloseConnection();
            // A null or DBNull result gives an empty string.
            return Convert.ToString(objKey);
        }
    }
}

namespace FT.eBuzzBL
{
    public static class Message
    {
        /// <summary>Queues the fund withdrawal alert to the client.</summary>
        public static void SendFundWithdraw(string strClientId, string strGroupId, string strProduct, string strAmount, string strDate, string strStatus, string strRequestId)
        {
            int rowsAffected = 0;
            string strErrMsg = string.Empty;
            DataFetcher df = new DataFetcher(GenericConfigManager.PG_CONN_STRING);
            // The arguments reach the procedure in this order; amount and date are passed on as
            // the strings given.
            df.ExecuteQuery(DataFetcher.ToExec("stp_InsertFundWithdrawAlert", strClientId, strGroupId, strProduct, strAmount, strDate, strStatus, strRequestId), ref rowsAffected, ref strErrMsg);
            df.CloseConnection();
        }
    }
}
