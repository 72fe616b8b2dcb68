// Stand-in for the trading site's sign-in service, which is not rebuilt: no password.
// SignIn.ashx?UserId=..&GroupId=..&Product=.. signs that user in, records a new session key for the user
// and opens the transfer page; an unknown user is refused.
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using FT.GenericBL;
using FT.TradingBL;
using GenericDBManipulation;

namespace FT.Stubs
{
    /// <summary>
    /// IRequiresSessionState gives the handler a writable session, which it needs to store the
    /// user.
    /// </summary>
    public class SignIn : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string strUserId = Convert.ToString(context.Request["UserId"]);
            string strGroupId = Convert.ToString(context.Request["GroupId"]);
            int rowsAffected = 0;
            string strErrMsg = string.Empty;
            DataFetcher df = new DataFetcher(GenericConfigManager.WEBADMIN_CONN_STRING);
            // The profile is looked up by user and group; no rows means the pair is unknown.
            DataTable dtUser = df.ExecuteTable(DataFetcher.ToExec("stp_GetUserProfile", strUserId, strGroupId), ref rowsAffected, ref strErrMsg, 0);
            if (dtUser == null || dtUser.Rows.Count == 0)
            {
                // The connection is closed on this early return too, before the 403 is sent.
                df.CloseConnection();
                context.Response.StatusCode = 403;
                context.Response.Write("Unknown user.");
                return;
            }
            // A fresh key for every sign-in; format N gives 32 hex digits without dashes.
            string strKey = Guid.NewGuid().ToString("N");
            // The same key is stored in the session below as SessionID.
            df.ExecuteQuery(DataFetcher.ToExec("stp_InsertUserSession", strUserId, strGroupId, strKey), ref rowsAffected, ref strErrMsg);
            df.CloseConnection();

            DataRow drUser = dtUser.Rows[0];
            User objUser = new User();
            objUser.UserId = strUserId;
            objUser.GroupId = strGroupId;
            objUser.UserCode = Convert.ToString(drUser["sUserCode"]);
            objUser.ManagerVersion = Convert.ToString(drUser["sManagerVersion"]);
            // Direct casts, so a NULL in any of these three columns throws InvalidCastException.
            objUser.OdinUser = (bool)drUser["bOdinUser"];
            objUser.LoginThroughOdin = (bool)drUser["bLoginThroughOdin"];
            objUser.Inactive = (bool)drUser["bInactive"];
            objUser.MktSegmentsAllowed = GenericConfigManager.ToDictionary(Convert.ToString(drUser["sMktSegmentsAllowed"]));
            objUser.ProductsAllowed = GenericConfigManager.ToDictionary(Convert.ToString(drUser["sProductsAllowed"]));
            objUser.UserInfo = new UserInfo();
            objUser.UserInfo.OCProfileDBConString = GenericConfigManager.GetValue("OC_PROFILE_CONN_STRING");

            // Clears anything a previous sign-in left in this session before the new user is
            // stored.
            context.Session.Clear();
            context.Session[SessionManager.LOGGEDIN_USER] = objUser;
            context.Session["Product"] = context.Request["Product"];
            context.Session["SessionID"] = strKey;
            // Passing false ends the request normally instead of aborting the thread, and the
            // relative path is resolved from the handler's location.
            context.Response.Redirect("AdminPages/transfertoclientaccount.aspx", false);
        }
    }
}
