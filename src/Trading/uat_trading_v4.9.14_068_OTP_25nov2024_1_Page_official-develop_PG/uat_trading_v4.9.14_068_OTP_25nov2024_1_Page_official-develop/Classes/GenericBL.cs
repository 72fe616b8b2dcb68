/*
 * Reads site settings from appSettings and wraps a few stored procedures. Every typed setting goes
 * through GetValue, and ToDictionary turns comma lists into lookups. Each procedure wrapper opens
 * a DataFetcher on a connection string from the settings, makes one call and closes the connection
 * before returning, so callers never hold a connection. ErrorLog passes messages to LogWriter
 * under the module name ErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using GenericDBManipulation;

namespace FT.GenericBL
{
    /// <summary>Settings of the site, read from the appSettings of Web.config.</summary>
    public static class GenericConfigManager
    {
        /// <summary>
        /// A missing key gives an empty string instead of null, so callers can compare or
        /// concatenate without a null check.
        /// </summary>
        internal static string GetValue(string strKey)
        {
            return ConfigurationManager.AppSettings[strKey] ?? string.Empty;
        }

        /// <summary>"A, b" as the keys "A" and "B".</summary>
        internal static Dictionary<string, string> ToDictionary(string strList)
        {
            Dictionary<string, string> dictValues = new Dictionary<string, string>();
            // strList must not be null, or Split throws; empty input or a list like ",," gives an
            // empty dictionary.
            foreach (string strValue in strList.Split(','))
            {
                if (strValue.Trim() != string.Empty)
                {
                    // Entries that differ only in case share a key, and the later one wins: "a, A"
                    // leaves a single key A with value A.
                    dictValues[strValue.Trim().ToUpper()] = strValue.Trim();
                }
            }
            return dictValues;
        }

        /// <summary>
        /// A new dictionary is built on each read, so changes made to it are not kept.
        /// </summary>
        public static Dictionary<string, string> SSO_PRODUCT_LIST { get { return ToDictionary(GetValue("SSO_PRODUCT_LIST")); } }
        public static string PG_CONN_STRING { get { return GetValue("PG_CONN_STRING"); } }
        public static string WEBADMIN_CONN_STRING { get { return GetValue("WEBADMIN_CONN_STRING"); } }
    }

    public static class ConfigManager
    {
        public static string AUTHENTICATE_BUTTON_CAPTION { get { return GenericConfigManager.GetValue("AUTHENTICATE_BUTTON_CAPTION"); } }
    }

    public static class PGConfigManager
    {
        public static string PG_ConfigurableSelectProductDisplayNameForToClientAcnt { get { return GenericConfigManager.GetValue("PG_ConfigurableSelectProductDisplayNameForToClientAcnt"); } }
        public static string PG_DynamicBankSelectionKeyForToClientAcnt { get { return GenericConfigManager.GetValue("PG_DynamicBankSelectionKeyForToClientAcnt"); } }
        public static string PG_DisplayProductsMappingAccToBrokerAcc { get { return GenericConfigManager.GetValue("PG_DisplayProductsMappingAccToBrokerAcc"); } }
        public static string PG_ALLOW_NON_SYSTEM_PRODUCT { get { return GenericConfigManager.GetValue("PG_ALLOW_NON_SYSTEM_PRODUCT"); } }
        public static string PG_EXCHANGES_ALLOWED { get { return GenericConfigManager.GetValue("PG_EXCHANGES_ALLOWED"); } }
        public static string PG_FUNDTRANSFER_IPO_OR_MF_PRODUCT_DISPLAY { get { return GenericConfigManager.GetValue("PG_FUNDTRANSFER_IPO_OR_MF_PRODUCT_DISPLAY"); } }
        public static string PG_ALLOWEDBANKS { get { return GenericConfigManager.GetValue("PG_ALLOWEDBANKS"); } }
    }

    public static class MFConfigManager
    {
        /// <summary>
        /// Only the exact, case-sensitive value ON turns this on; "on", a missing key or anything
        /// else gives false.
        /// </summary>
        public static bool IS_ONLY_RTA_DIRECT_TRANSFER_MODE { get { return GenericConfigManager.GetValue("IS_ONLY_RTA_DIRECT_TRANSFER_MODE") == "ON"; } }
    }

    public static class MsgManager
    {
        public static string GetMsgCodeValue(string strMsgCode)
        {
            int rowsAffected = 0;
            string strErrMsg = string.Empty;
            DataFetcher df = new DataFetcher(GenericConfigManager.WEBADMIN_CONN_STRING);
            object objValue = df.ExecuteScalar(DataFetcher.ToExec("stp_GetMsgCodeValue", strMsgCode), ref rowsAffected, ref strErrMsg);
            df.CloseConnection();
            // A null or DBNull scalar comes back as an empty string.
            return Convert.ToString(objValue);
        }
    }

    public static class GenericMethods
    {
        /// <summary>The module's disclaimer: column 0 the module, column 1 the text.</summary>
        public static DataTable GetDisclaimerDetails(string strModule)
        {
            int rowsAffected = 0;
            string strErrMsg = string.Empty;
            DataFetcher df = new DataFetcher(GenericConfigManager.WEBADMIN_CONN_STRING);
            DataTable dtDisclaimer = df.ExecuteTable(DataFetcher.ToExec("stp_GetDisclaimerDetails", strModule), ref rowsAffected, ref strErrMsg, 0);
            df.CloseConnection();
            // A null result becomes an empty table with no columns, so callers reading column 0
            // must check Rows.Count first.
            return dtDisclaimer ?? new DataTable();
        }

        /// <summary>"A, B" as "'A','B'", for an IN (...) filter.</summary>
        public static string FormatStringinInQueryFormat(string strValues)
        {
            // Goes through ToDictionary, so blanks are dropped and case duplicates merged: "a, b,
            // A" becomes 'A','b', and empty input becomes ''.
            return "'" + string.Join("','", new List<string>(GenericConfigManager.ToDictionary(strValues).Values)) + "'";
        }
    }

    public static class ErrorLog
    {
        public static void WriteLog(string strPageName, string strMethodName, string strErrMsg)
        {
            // Every error entry goes to the ErrorLog module's daily file.
            LogWriter.WriteLog(strPageName, strMethodName, strErrMsg, "ErrorLog");
        }
    }
}
