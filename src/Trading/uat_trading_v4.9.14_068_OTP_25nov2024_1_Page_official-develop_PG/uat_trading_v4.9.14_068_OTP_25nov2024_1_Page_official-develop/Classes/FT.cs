/*
 * Shared helpers for the site's pages. A page base class exposes a configured error title and
 * whether the signed-in user is flagged inactive. SessionManager reads that user back from the
 * ASP.NET session, where the sign-in handler stored it under the LoggedinUser key; nothing in this
 * file writes it. Utility guesses a tablet from the user agent and builds stylesheet links.
 * LogWriter appends lines to one file per module per day.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using FT.TradingBL;

namespace FT
{
    public class BasePage : System.Web.UI.Page
    {
        public string ErrorMessageTitle
        {
            get { return GenericBL.GenericConfigManager.GetValue("ERROR_MESSAGE_TITLE"); }
        }

        public bool IsInactiveUser
        {
            // False both when nobody is signed in and when the user is active.
            get { return SessionManager.GetLoggedinUser != null && SessionManager.GetLoggedinUser.Inactive; }
        }
    }

    public static class SessionManager
    {
        /// <summary>
        /// Internal so the sign-in handler stores the user under the same key this property reads.
        /// </summary>
        internal const string LOGGEDIN_USER = "LoggedinUser";

        /// <summary>The user that the sign-in put into the session; null when nobody is signed in.</summary>
        public static User GetLoggedinUser
        {
            // The cast throws if the session holds something other than a User under this key.
            get { return (User)HttpContext.Current.Session[LOGGEDIN_USER]; }
        }
    }

    public static class Utility
    {
        public static bool IsTabletDevice()
        {
            string strAgent = Convert.ToString(HttpContext.Current.Request.UserAgent);
            // Android counts as a tablet only without "Mobile" in the agent, so an agent with both
            // words gives false.
            return strAgent.Contains("iPad") || strAgent.Contains("Tablet") || (strAgent.Contains("Android") && !strAgent.Contains("Mobile"));
        }

        public static string IncludeCSS(string strName)
        {
            // "main" gives a link to Styles/main.css, resolved by VirtualPathUtility against the
            // application root.
            return "<link href=\"" + VirtualPathUtility.ToAbsolute("~/Styles/" + strName + ".css") + "\" rel=\"stylesheet\" type=\"text/css\" />";
        }
    }

    public static class LogWriter
    {
        /// <summary>
        /// A single lock for every module, so concurrent requests in this process never interleave
        /// their appends.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>Appends a line to the module's log of the day, in the folder LOG_FOLDER of Web.config.</summary>
        public static void WriteLog(string strPageName, string strMethodName, string strMessage, string strModule)
        {
            string strFolder = HostingEnvironment.MapPath(GenericBL.GenericConfigManager.GetValue("LOG_FOLDER"));
            lock (objLock)
            {
                Directory.CreateDirectory(strFolder);
                // The file name is the module, an underscore and the local date as yyyyMMdd, so
                // each day starts a new file.
                File.AppendAllText(Path.Combine(strFolder, strModule + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + strPageName + " | " + strMethodName + " | " + strMessage + Environment.NewLine);
            }
        }
    }
}
