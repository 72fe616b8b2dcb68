/*
 * Runs a page where a logged-in user asks for funds to be transferred to a client account. On the
 * first (non-postback) load, Page_Load checks the session key according to the product type and
 * loads the disclaimer. It then fills the product list, either directly or through FillProducts,
 * which narrows products by market segment and by the user's OdinUser and LoginThroughOdin flags.
 * Picking a product, which SelectProductByDefault also does automatically, runs FillBankDropDown.
 * That method filters the session-cached bank mapping to the banks this user may withdraw to, then
 * CheckDefaultBank preselects a default bank and FillBankAcct lists its account numbers.
 * cmdSubmit_Click reserves a transfer request ID, inserts the request and sends a notification. A
 * timestamp token kept in Session["update"] and copied into ViewState at PreRender lets a submit
 * run only when it comes from the latest render.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Text;
using System.Collections.Generic;

using GenericDBManipulation;
using FT.TradingBL;
using FTWebControl;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.PaymentGateway
{
    /// <summary>
    /// Code-behind for the transfer-to-client-account form. Most state lives in Session and hidden
    /// fields, because instance fields are rebuilt on every request.
    /// </summary>
    public class TransferToClientAccount : BasePage, IRequiresSessionState
    {
        #region controls
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::UserControls_PopupHeader PopupHeader1;
        protected global::UserControls_PGNavigator PGMenus1;
        protected FTWebControl.FTWebLabel lblSelectExchange;
        protected System.Web.UI.WebControls.DropDownList cmbExchangesel;
        protected FTWebControl.FTWebLabel lblSelectBank;
        protected System.Web.UI.WebControls.DropDownList cmbBankSelection;
        protected System.Web.UI.HtmlControls.HtmlTableRow trBankSelection;
        protected FTWebControl.FTWebLabel lblSelBankAcct;
        protected System.Web.UI.WebControls.DropDownList ddlBankacct1;
        protected System.Web.UI.HtmlControls.HtmlTableRow trAccountNo;
        protected FTWebControl.FTWebLabel Label4;
        protected System.Web.UI.WebControls.TextBox txtAmount;
        protected FTWebControl.FTWebLabel Label5;
        protected System.Web.UI.WebControls.TextBox txtNarration;
        protected FTWebControl.FTWebLabel Label3;
        protected System.Web.UI.WebControls.TextBox txtDisclaimer;
        protected FTWebControl.FTWebButton cmdSubmit;
        protected FTWebControl.FTWebButton cmdClear;
        protected System.Web.UI.HtmlControls.HtmlTableCell lblMessage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdUserId;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdGroupId;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdProduct;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdTransactionId;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdKey;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidErrMsgTitle;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidDefaultBank;
        protected System.Web.UI.HtmlControls.HtmlGenericControl CustArea11;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        #endregion

        /// <summary>
        /// Shared connection to the payment-gateway database. Page_Load creates it on first load
        /// and cmdSubmit_Click creates it on submit. FillProducts uses this field, so it only works
        /// after Page_Load has assigned it.
        /// </summary>
        private DataFetcher df;
        /// <summary>
        /// Set in Page_Load from Session["UserID"]. The submit handler reads Session directly
        /// instead.
        /// </summary>
        private string sClientId;
        /// <summary>
        /// Trimmed narration for the current submit. It is cleared after every submit attempt and
        /// by the Clear button.
        /// </summary>
        private string strNarration = "";
        private string strAmount = "";
        /// <summary>
        /// Product, user, group and key values. They are filled only during the first load.
        /// Postback handlers read the hdProduct, hdUserId and hdGroupId hidden fields instead,
        /// because these fields are empty on later requests.
        /// </summary>
        private string strProduct;
        private string strUserId;
        private string strGroupId;
        private string strKey;
        /// <summary>
        /// Session ID computed fresh in Page_Load and compared against strKey, which holds the
        /// value stored in Session["SessionID"].
        /// </summary>
        private string strSessionKey = "";
        /// <summary>
        /// Filled lazily from SessionManager.GetLoggedinUser by FillBankAcct and FillProducts when
        /// it is null. Page_Load declares a local of the same name, which hides this field inside
        /// that method.
        /// </summary>
        private User objUser;
        #region otp
        protected System.Web.UI.WebControls.Label Label1;
        protected FTWebControl.FTWebLiteral lblPasswordToken;
        protected System.Web.UI.HtmlControls.HtmlInputPassword txtOtp;
        protected FTWebControl.FTWebButton btnAuth;
        protected FTWebControl.FTWebButton btnCancl;
        /// <summary>
        /// Message text looked up by the code "OTP1" when the page object is built. Page_Load shows
        /// it in Label1.
        /// </summary>
        protected string strOtpMsg = FT.GenericBL.MsgManager.GetMsgCodeValue("OTP1");

        #endregion
        /// <summary>
        /// Set on every load. It decides whether the four-argument ErrorLog redirects to the given
        /// page or to ErrorTablet.aspx.
        /// </summary>
        protected bool IsTabletRequest;
        protected bool bHideScrip = false;
        protected string strCSS = string.Empty;

        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Attached on every request, postbacks included, so each render copies the current
                // Session["update"] token into ViewState.
                this.PreRender += new EventHandler(TransferToClientAccount_PreRender);
                IsTabletRequest = FT.Utility.IsTabletDevice();
                strCSS = FT.Utility.IncludeCSS("Grid");

                Label1.Text = strOtpMsg;
                btnAuth.Text = FT.GenericBL.ConfigManager.AUTHENTICATE_BUTTON_CAPTION;
                int rowsAffected = 0;
                string strErrMsg = "";
                lblMessage.InnerText = "";
                // The error title and the cleared message label are reset on every request, so an
                // old message is not shown again after a postback.
                hidErrMsgTitle.Value = ErrorMessageTitle;

                // Everything below runs only on the first GET. On postbacks the dropdowns and
                // hidden fields keep their values through ViewState.
                if (!IsPostBack)
                {
                    StringBuilder debugTrace = new StringBuilder();
                    User objUser = SessionManager.GetLoggedinUser;

                    // Missing session values are filled from the logged-in user. SessionID is
                    // derived from the user and group IDs by GetSessionId with a last argument of
                    // 0, the same call used for strSessionKey below.
                    if (Session["UserID"] == null || Convert.ToString(Session["UserID"]) == "")
                    {
                        Session["UserID"] = objUser.UserId.Trim();
                    }
                    if (Session["GroupId"] == null || Convert.ToString(Session["GroupId"]) == "")
                    {
                        Session["GroupId"] = objUser.GroupId.Trim();
                    }
                    if (Session["SessionID"] == null || Convert.ToString(Session["SessionID"]) == "")
                    {
                        Session["SessionID"] = FT.iNetNet.CommonMethods.GetSessionId(Convert.ToString(Session["UserID"]), Convert.ToString(Session["GroupId"]), 0);
                    }
                    // The values are copied into hidden fields because the bank, account and
                    // template lookups on later postbacks read hdUserId, hdGroupId and hdProduct,
                    // not the instance fields.
                    hdUserId.Value = Convert.ToString(Session["UserID"]);
                    strUserId = hdUserId.Value;
                    debugTrace.Append("UserId passed is: ").Append(this.strUserId);

                    // Convert.ToString turns a missing Session["Product"] into an empty string, so
                    // the ToUpper calls below do not hit null. An empty product ends in the final
                    // rejecting branch.
                    hdProduct.Value = Convert.ToString(Session["Product"]);
                    strProduct = hdProduct.Value;
                    debugTrace.Append("Product passed is: ").Append(this.strProduct);

                    hdGroupId.Value = Convert.ToString(Session["GroupId"]);
                    strGroupId = hdGroupId.Value;
                    debugTrace.Append("GroupId passed is: ").Append(this.strGroupId);

                    // Get Key
                    hdKey.Value = Convert.ToString(Session["SessionID"]);
                    strKey = hdKey.Value;
                    debugTrace.Append("Key passed is: ").Append(this.strKey);

                    // Get the session for SSO
                    strSessionKey = FT.iNetNet.CommonMethods.GetSessionId(strUserId, strGroupId, 0);

                    #region Validate SSO Product
                    bool allowtotrade = true;
                    // For products listed in SSO_PRODUCT_LIST, a mismatch gets two more chances.
                    // CheckSessionDetails may return a stored session row that equals the key, or
                    // else a recomputed ID may match. Only if both fail is the request rejected.
                    if (FT.GenericBL.GenericConfigManager.SSO_PRODUCT_LIST.ContainsKey(strProduct.ToUpper()))
                    {
                        #region Check for key
                        if (strKey != strSessionKey)
                        {
                            // CheckSessionDetails returns the matching stored session ID, or the
                            // last one it read. For example, with stored sessions A, B and C and
                            // key B it returns B, so the check passes. With key D it returns C and
                            // the check moves on.
                            strSessionKey = CheckSessionDetails(objUser, hdKey.Value);
                            if (strKey != strSessionKey)
                            {
                                strSessionKey = FT.iNetNet.CommonMethods.GetSessionId(strUserId, strGroupId, 0);
                            }
                            if (strKey != strSessionKey)
                            {
                                strErrMsg = "Page Load: Session is invalid for " + strProduct.ToUpper() + " user.";
                                allowtotrade = false;
                            }
                        }
                        #endregion
                    }
                    #endregion
                    else if (strProduct.ToUpper().Equals("IPO") ||
                        strProduct.ToUpper().Equals("MUTUALFUND"))
                    {
                        allowtotrade = true;
                    }
                    else if (strProduct.Trim().ToUpper() == "NETNET" ||
                        strProduct.Trim().ToUpper() == "NETNETSL" ||
                        strProduct.Trim().ToUpper() == "NETNETSLEXE")
                    {
                        if (strKey != strSessionKey)
                        {
                            strErrMsg = "Page Load: Insecure Login attempted by NetNet user.";
                            allowtotrade = false;
                        }
                    }
                    else if (strProduct.Trim().ToUpper() == "SSO")
                    {
                        if (strKey != strSessionKey)
                        {
                            strErrMsg = "Page Load: Insecure Login attempted by SSO user.";
                            allowtotrade = false;
                        }
                    }
                    else if (FT.GenericBL.GenericConfigManager.SSO_PRODUCT_LIST.ContainsKey(strProduct.ToUpper()))
                    {
                        if (strKey != strSessionKey)
                        {
                            strErrMsg = "Page Load: Insecure Login attempted by " + strProduct + " user.";
                            allowtotrade = false;
                        }
                    }
                    else
                    {
                        strErrMsg = "Error Page Load: Value of QueryString is not valid. It is passed as ";
                        strErrMsg += strProduct;
                        allowtotrade = false;
                    }
                    // ErrorLog redirects with endResponse false, so the request keeps running. The
                    // return stops the rest of the form from being filled for a rejected session.
                    if (!allowtotrade)
                    {
                        ErrorLog("TransferToClientAccount.aspx", "Page Load", strErrMsg, "Error.aspx");
                        return;
                    }

                    df = new DataFetcher(FT.GenericBL.GenericConfigManager.PG_CONN_STRING);

                    // Token used to detect a resubmit. It is a round-trip ("o") timestamp,
                    // URL-encoded. PreRender copies it to ViewState and cmdSubmit_Click refuses to
                    // run unless the two still match.
                    Session["update"] = Server.UrlEncode(DateTime.Now.ToString("o"));
                    lblMessage.InnerText = "";

                    // At this point Session["UserID"] was already filled from the user object
                    // above. This branch only redirects, and the next line still runs.
                    if (Session["UserID"] == null || Session["UserID"].ToString() == "")
                    {
                        ErrorLog("TransferToClient", "Page_Load", strErrMsg, "Unauthorised.htm");
                    }

                    sClientId = Session["UserID"].ToString();
                    const string SP2 = "Exec stp_GetDisclaimer";

                    // DataFetcher reports failure through rowsAffected. As in the submit handler,
                    // 0 means success and any other value is logged and redirected. The disclaimer
                    // text is appended to whatever the control already holds.
                    object objDisclaimer = df.ExecuteScalar(SP2, ref rowsAffected, ref strErrMsg);
                    if (rowsAffected != 0)
                    {
                        ErrorLog("TransferToClient", "Page_Load", strErrMsg, "Error.aspx");
                    }
                    txtDisclaimer.Text += objDisclaimer.ToString().Trim();

                    if (objUser == null)
                    {
                        objUser = SessionManager.GetLoggedinUser;
                    }
                    // The product label text is configurable. An empty setting falls back to the
                    // built-in caption.
                    if (FT.GenericBL.PGConfigManager.PG_ConfigurableSelectProductDisplayNameForToClientAcnt == "")
                    {
                        lblSelectExchange.Text = "Select Product :";
                    }
                    else
                    {
                        lblSelectExchange.Text = FT.GenericBL.PGConfigManager.PG_ConfigurableSelectProductDisplayNameForToClientAcnt;
                    }
                    // The bank row is shown and the bank/product mapping is cached only when
                    // dynamic bank selection is "ON". The account row stays hidden until
                    // FillBankAcct makes it visible.
                    if (FT.GenericBL.PGConfigManager.PG_DynamicBankSelectionKeyForToClientAcnt == "ON")
                    {
                        trBankSelection.Visible = true;
                    }
                    else
                    {
                        trBankSelection.Visible = false;
                    }
                    trAccountNo.Visible = false;
                    if (FT.GenericBL.PGConfigManager.PG_DynamicBankSelectionKeyForToClientAcnt == "ON")
                    {
                        FillBankProductMapping();
                    }

                    // With the mapping setting "OFF", every product from stp_GetProducts is bound
                    // directly and the first one is selected. This path inserts no "Select
                    // Product" placeholder and does not run the product-change handler, so the
                    // bank list is not filled here.
                    if (FT.GenericBL.PGConfigManager.PG_DisplayProductsMappingAccToBrokerAcc == "OFF")
                    {
                        DataSet dsExchange = new DataSet();
                        const string SP = "EXEC stp_GetProducts '";
                        string strCommand = SP + EscapeSqlValue(objUser.ManagerVersion) + "'";
                        dsExchange = df.ExecuteDataSet(strCommand, ref rowsAffected, ref strErrMsg);
                        df.CloseConnection();
                        // The product dataset is cached because FillBankDropDown reads its
                        // nBankMapping column on later postbacks.
                        Session.Add("ProductMaster", dsExchange);
                        cmbExchangesel.DataSource = dsExchange.Tables[0];
                        cmbExchangesel.DataTextField = "sProductName";
                        cmbExchangesel.DataValueField = "sProductId";
                        cmbExchangesel.DataBind();
                        cmbExchangesel.SelectedIndex = 0;
                    }
                    else
                    {
                        FillProducts(objUser.ManagerVersion);
                    }

                    // Disclaimer content comes from the "PG-CA" details. Column index 1 of the
                    // first row is written as raw HTML into CustArea11, and only when that control
                    // exists on the page.
                    HtmlGenericControl clientModuleDisclaimerAnchorTag = null;
                    if (FindControl("CustArea11") != null)
                    {
                        DataTable dtDisclaimerDetails = new DataTable();
                        dtDisclaimerDetails = FT.GenericBL.GenericMethods.GetDisclaimerDetails("PG-CA");
                        if (dtDisclaimerDetails.Rows.Count >= 1)
                        {
                            string strDisclaimerMessage = dtDisclaimerDetails.Rows[0][1].ToString();
                            clientModuleDisclaimerAnchorTag = (HtmlGenericControl)FindControl("CustArea11");
                            clientModuleDisclaimerAnchorTag.InnerHtml = strDisclaimerMessage;
                        }
                    }

                    // Inactive users still see the filled form, but the submit button is disabled.
                    if (IsInactiveUser)
                    {
                        cmdSubmit.Enabled = false;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                ErrorLog("TransferToClient", "Page_Load", ex.Message, "Error.aspx");
            }
            catch (Exception ex)
            {
                ErrorLog("TransferToClient", "Page_Load", ex.Message, "Error.aspx");
            }
        }

        /// <summary>
        /// Runs after every event handler. A new token set by a successful submit is therefore the
        /// one stored in the page the user receives.
        /// </summary>
        protected void TransferToClientAccount_PreRender(object sender, System.EventArgs e)
        {
            ViewState["update"] = Session["update"];
        }

        protected void cmdSubmit_Click(object sender, System.EventArgs e)
        {
            try
            {
                // A page posted with an older token, for example a browser resend of an
                // already-processed form, is ignored without any message.
                if (Convert.ToString(Session["update"]) != Convert.ToString(ViewState["update"]))
                {
                    return;
                }
                string strProductID = "";
                int rowsAffected = 0;
                string strInvoiceNo = "";
                string strErrMsg = "";
                string strCommand = "";
                string strBankId = string.Empty;
                string strBankAccNo = string.Empty;
                df = new DataFetcher(FT.GenericBL.GenericConfigManager.PG_CONN_STRING);
                DataSet periodDS = new DataSet();
                // The selected product must have at least one mapped periodicity for manager
                // version '1'. Otherwise a client-side error is shown and no request is created.
                periodDS = df.ExecuteDataSet("Exec stp_GetMappedPGPeriodicity '" + EscapeSqlValue(cmbExchangesel.SelectedValue) + "', '1', '" + EscapeSqlValue(FT.SessionManager.GetLoggedinUser.ManagerVersion) + "'", ref rowsAffected, ref strErrMsg);
                if (periodDS.Tables[0].Rows.Count == 0)
                {
                    ClientScript.RegisterClientScriptBlock(typeof(TransferToClientAccount), "C", "<script language='javascript'>showPGErrorMsg('Please add atleast one periodicity for the selected Product');</script>");
                    return;
                }
                string strClientId = this.Session["UserID"].ToString().Trim();

                strNarration = txtNarration.Text.Trim();
                // Single quotes are stripped from the narration, not escaped. For example,
                // "client's fee" becomes "clients fee" before it is placed in the command.
                strNarration = strNarration.Replace("'", "");

                strAmount = txtAmount.Text.Trim();

                const string SP2 = "Exec stp_GetUniqueTransferRequestID";
                // The unique ID comes from the database before the insert. It is used as the
                // invoice number, shown to the user and sent in the notification.
                strInvoiceNo = df.ExecuteScalar(SP2, ref rowsAffected, ref strErrMsg).ToString();

                strProductID = cmbExchangesel.SelectedValue;
                string strModeId = "";
                strErrMsg = "";
                // The entry time is stored in UTC as MM/dd/yyyy HH:mm:ss. The notification below
                // uses local time as dd/MM/yyyy.
                DateTime dtEntryDateTime = DateTime.UtcNow;

                if (FT.GenericBL.PGConfigManager.PG_DynamicBankSelectionKeyForToClientAcnt == "ON")
                {
                    strBankId = cmbBankSelection.SelectedValue;
                    // Account dropdown values have the form "account#^#customer", and only the
                    // account part is stored. For example, "123456#^#C01" becomes "123456".
                    strBankAccNo = ddlBankacct1.SelectedValue.Split(new string[] { "#^#" }, StringSplitOptions.None)[0];
                }
                else
                {
                    // With bank selection off, EscapeSqlValue keeps these as null, and string
                    // concatenation turns null into an empty string. The procedure therefore
                    // receives '' for both.
                    strBankId = null;
                    strBankAccNo = null;
                }

                // Argument order: invoice, amount, client, mode (always empty here), narration,
                // entry time, product, group, bank, account.
                strCommand = "Exec stp_InsertTransferToClientRequest '" + EscapeSqlValue(strInvoiceNo) + "', '" + EscapeSqlValue(strAmount) + "', ";
                strCommand = strCommand + "'" + EscapeSqlValue(strClientId) + "', '" + strModeId + "', '" + strNarration + "', ";
                strCommand = strCommand + "'" + dtEntryDateTime.ToString("MM/dd/yyyy HH:mm:ss") + "', '" + EscapeSqlValue(strProductID) + "', '" + EscapeSqlValue(hdGroupId.Value.Trim()) + "', ";
                strCommand = strCommand + "'" + EscapeSqlValue(strBankId) + "' , '" + EscapeSqlValue(strBankAccNo) + "'";

                df.ExecuteQuery(strCommand, ref rowsAffected, ref strErrMsg);
                df.CloseConnection();

                // Zero rows affected is this page's success signal. The form is then reset and a
                // new token is issued, so the same posted page cannot create a second request.
                if (rowsAffected == 0)
                {
                    lblMessage.InnerHtml = "Your request has been updated successfully! Please note your Transfer Request ID. <Br/>Your Transfer Request ID is " + strInvoiceNo;
                    string Status = "Initiated";
                    string date = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    // Notification with status "Initiated", using the product's display text
                    // rather than its ID.
                    eBuzzBL.Message.SendFundWithdraw(strClientId, hdGroupId.Value.Trim(), cmbExchangesel.SelectedItem.ToString(), strAmount, date, Status, strInvoiceNo);
                    txtAmount.Text = "";
                    txtNarration.Text = "";
                    strNarration = "";
                    strAmount = "";
                    cmbExchangesel.SelectedIndex = 0;
                    cmbBankSelection.SelectedIndex = 0;
                    ddlBankacct1.SelectedIndex = 0;
                    Session["update"] = Server.UrlEncode(DateTime.Now.ToString("o"));
                }
                else
                {
                    strNarration = "";
                    strAmount = "";
                    // A failed insert is logged and the user is redirected without the transfer ID
                    // being shown.
                    FT.LogWriter.WriteLog("TransferToClient.aspx", "cmdSubmit_Click", strErrMsg, "PG");
                    Response.Redirect("Error.aspx", false);
                }

                // Whatever the outcome, the bank and account lists go back to a single placeholder
                // each. The user must pick a product again to reload them.
                cmbBankSelection.Items.Clear();
                ddlBankacct1.Items.Clear();
                ListItem liInter1 = new ListItem();
                liInter1.Value = "0";
                liInter1.Text = "Select Bank";
                cmbBankSelection.Items.Insert(0, liInter1);
                ListItem liInter2 = new ListItem();
                liInter2.Value = "0";
                liInter2.Text = "Select Bank Account No";
                ddlBankacct1.Items.Insert(0, liInter2);
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "cmdSubmit_Click", ex.Message, "PG");
            }
            catch (Exception ex)
            {
                // df was created at the start of the try block, so it is closed here before
                // redirecting.
                strNarration = "";
                strAmount = "";
                df.CloseConnection();
                FT.LogWriter.WriteLog("TransferToClient.aspx", "cmdSubmit_Click", ex.Message, "PG");
                Response.Redirect("Error.aspx", false);
            }
        }

        #endregion Page Events

        #region private methods
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example,
        /// O'Brien becomes O''Brien. Null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Caches the bank mapping for this page in Session["BankProductMapping"]. Table 0 holds
        /// the PG_ALLOWEDBANKS banks, table 1 holds the product-to-master-bank rows that have such
        /// a bank, and table 2 is passed through. FillBankDropDown reads table 1.
        /// </summary>
        private void FillBankProductMapping()
        {
            string allowedBankIds;
            DataSet dsBankMapping = new DataSet();
            try
            {
                Database dbase = DatabaseFactory.CreateDatabase(GenericBL.GenericConfigManager.PG_CONN_STRING, true);
                dsBankMapping = dbase.ExecuteDataSet("stp_PGGetBankListMappedToProduct");
                // The formatted configuration string is inserted directly into an IN list, so it
                // has to already be in DataView filter syntax.
                allowedBankIds = FT.GenericBL.GenericMethods.FormatStringinInQueryFormat(FT.GenericBL.PGConfigManager.PG_ALLOWEDBANKS);
                DataView dvAllowedPGBanks = dsBankMapping.Tables[0].DefaultView;
                dvAllowedPGBanks.RowFilter = "sBankId in (" + allowedBankIds + ")";
                DataTable dtAllowedPGBankDetails = dvAllowedPGBanks.ToTable();
                DataTable dtBankProductMapping = dsBankMapping.Tables[1];
                // The loop walks the original table but removes rows from a copy, because removing
                // rows from a table while enumerating it throws.
                DataTable dtProductBankIdConfig = dtBankProductMapping.Copy();
                foreach (DataRow dr in dtBankProductMapping.Rows)
                {
                    // A mapping row is kept only if an allowed bank row has the same sProductId
                    // and sMasterBankId. Each unmatched original row removes one matching row from
                    // the copy.
                    DataRow[] result = dtAllowedPGBankDetails.Select("sProductId = '" + dr["sProductId"] + "'" + " and sMasterBankId = '" + dr["sMasterBankId"] + "'");
                    if (result == null || result.Length == 0)
                    {
                        DataRow[] afterconfig = dtProductBankIdConfig.Select("sProductId = '" + dr["sProductId"] + "'" + " and sMasterBankId = '" + dr["sMasterBankId"] + "'");
                        if (afterconfig != null)
                        {
                            dtProductBankIdConfig.Rows.Remove(afterconfig[0]);
                        }
                    }
                }

                // Table 2 is copied because a DataTable can belong to only one DataSet. The other
                // two tables are new objects from ToTable and Copy.
                DataSet dsAfterConfig = new DataSet();
                dsAfterConfig.Tables.Add(dtAllowedPGBankDetails);
                dsAfterConfig.Tables.Add(dtProductBankIdConfig);
                dsAfterConfig.Tables.Add(dsBankMapping.Tables[2].Copy());

                Session.Add("BankProductMapping", dsAfterConfig);
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "FillBankProductMapping", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Binds the bank dropdown for the selected product from the cached mapping. It applies the
        /// product's bank rule, narrows the list with the user's bank template, adds a placeholder
        /// and then lets CheckDefaultBank preselect a bank.
        /// </summary>
        private void FillBankDropDown()
        {
            try
            {
                DataTable dtBankDetails = null;
                string productId = "0";

                // Without the cached mapping, dtBankDetails stays null, so only the placeholder is
                // bound and CheckDefaultBank gets product "0".
                if (Session["BankProductMapping"] != null)
                {
                    productId = cmbExchangesel.Items[cmbExchangesel.SelectedIndex].Value;
                    DataSet dsTotalPGBankMapping = (DataSet)Session["BankProductMapping"];
                    bool bAllBankMappedToProduct = false;
                    DataView dvProducts = ((DataSet)Session["ProductMaster"]).Tables[0].DefaultView;
                    dvProducts.RowFilter = "sProductId = '" + productId + "'";
                    DataTable dtProduct = dvProducts.ToTable();
                    // A product row whose nBankMapping is "0" accepts every mapped bank. Any other
                    // value, or a missing column, limits the list to the user's own banks.
                    if (dtProduct != null && dtProduct.Rows.Count > 0 && dtProduct.Columns.Contains("nBankMapping"))
                    {
                        string bankMapping = Convert.ToString(dtProduct.Rows[0]["nBankMapping"]);
                        if (bankMapping == "0")
                        {
                            bAllBankMappedToProduct = true;
                        }
                    }

                    DataView newDataView = dsTotalPGBankMapping.Tables[1].DefaultView;
                    string rowFilter = string.Empty;
                    if (!bAllBankMappedToProduct)
                    {
                        string strReturnBankIds = string.Empty;
                        Database dbase = DatabaseFactory.CreateDatabase(GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING, true);
                        // The user's banks for this product come from the web-admin database. When
                        // the result has a bWithdrawAllowed column, only rows where it is true are
                        // used.
                        DataSet ds = dbase.ExecuteDataSet("stp_WAGetUserBankDetails", hdUserId.Value, hdGroupId.Value, "", "", productId);
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                if (ds.Tables[0].Columns.Contains("bWithdrawAllowed"))
                                {
                                    if (dr["bWithdrawAllowed"].ToString().Length > 0 && (bool)dr["bWithdrawAllowed"])
                                    {
                                        // Builds a quoted IN list. For example, banks B1
                                        // (allowed), B2 (not allowed) and B3 (allowed) give
                                        // "'B1','B3'" once the trailing comma is removed below.
                                        strReturnBankIds += "'" + dr["sBankId"] + "',";
                                    }
                                }
                                else
                                {
                                    strReturnBankIds += "'" + dr["sBankId"] + "',";
                                }
                            }
                            if (strReturnBankIds.EndsWith(","))
                            {
                                strReturnBankIds = strReturnBankIds.Remove(strReturnBankIds.LastIndexOf(","), 1);
                            }
                            rowFilter = "sProductId = '" + productId + "' and sMasterBankId in (" + strReturnBankIds + ")";
                        }
                        else
                        {
                            // With no user banks, the filter matches an empty product ID, so the
                            // list ends up holding only the placeholder.
                            rowFilter = "sProductId = '' and sMasterBankId in ('')";
                        }
                    }
                    else
                    {
                        // When all banks are mapped, only the ATOMPGDC master bank ID is left out
                        // for this product.
                        rowFilter = "sProductId = '" + productId + "' and sMasterBankId not in ('ATOMPGDC')";
                    }
                    
                    if (rowFilter.Length > 0)
                    {
                        newDataView.RowFilter = rowFilter;
                    }
                    dtBankDetails = newDataView.ToTable();
                    if (dtBankDetails != null && dtBankDetails.Rows.Count > 0)
                    {
                        // The user's bank template can narrow the list further by sMasterBankId.
                        dtBankDetails = CheckUserBankTemplate(dtBankDetails, "sMasterBankId");
                    }
                }

                // Stored so CheckDefaultBank can confirm that the default bank is one of the bound
                // items.
                Session.Add("BankList", dtBankDetails);
                cmbBankSelection.DataSource = dtBankDetails;
                cmbBankSelection.DataTextField = "sBankName";
                cmbBankSelection.DataValueField = "sMasterBankId";
                cmbBankSelection.DataBind();

                ListItem liInter = new ListItem();
                liInter.Value = "0";
                liInter.Text = "Select Bank";
                cmbBankSelection.Items.Insert(0, liInter);
                cmbBankSelection.SelectedIndex = 0;
                // Runs after the placeholder is inserted, so if no default applies the selection
                // stays on "Select Bank".
                CheckDefaultBank(productId);
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "FillBankDropDown", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Fills the account dropdown for the chosen bank. It lists distinct account/customer pairs
        /// allowed for the current product and picks a preselection where one is known.
        /// </summary>
        private void FillBankAcct(string strBankId)
        {
            trAccountNo.Visible = true;
            try
            {
                int intRowsAffected = 0;
                string strSQLCommand = string.Empty;
                string strErrMsg = string.Empty;

                // Index 0 is the "Select Bank" placeholder. In that case nothing is queried, but
                // the account row is still made visible.
                if (cmbBankSelection.SelectedIndex > 0)
                {
                    if (objUser == null)
                    {
                        objUser = SessionManager.GetLoggedinUser;
                    }
                    // This local DataFetcher hides the page-level df and is closed right after the
                    // query.
                    DataFetcher df = null;
                    DataSet ds = new DataSet();
                    df = new DataFetcher(FT.GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING);
                    strSQLCommand = "Exec stp_GetUserBankDetailsForPG '" + EscapeSqlValue(hdUserId.Value) + "', '" + EscapeSqlValue(strBankId) + "', '" + EscapeSqlValue(hdGroupId.Value) + "'";
                    ds = df.ExecuteDataSet(strSQLCommand, ref intRowsAffected, ref strErrMsg);
                    df.CloseConnection();

                    // A non-zero rowsAffected only logs the error. The account list keeps whatever
                    // items it had.
                    if (intRowsAffected == 0)
                    {
                        #region WithdrawalInformation
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            DataView withdrawalsDataView = ds.Tables[0].DefaultView;
                            if (ds.Tables[0].Columns.Contains("bWithdrawAllowed"))
                            {
                                // Product code '0' in the bank details applies to any product, so
                                // those rows are kept next to rows for the selected product.
                                withdrawalsDataView.RowFilter = " nProductCode in ('" + cmbExchangesel.Items[cmbExchangesel.SelectedIndex].Value + "', '0') and (bWithdrawAllowed=TRUE or bWithdrawAllowed=True)";
                            }
                            else
                            {
                                withdrawalsDataView.RowFilter = "nProductCode in ('" + cmbExchangesel.Items[cmbExchangesel.SelectedIndex].Value + "', '0')";
                            }
                            // Distinct on account and customer removes repeats that differ only in
                            // other columns, such as product code.
                            DataTable distinctWithDrawalRecord = withdrawalsDataView.ToTable(true, "sAccountNo", "sCustomerId");
                            DataTable dtForBank = new DataTable();
                            dtForBank.Columns.Add(new DataColumn("sAccountNoCustId", typeof(string)));
                            dtForBank.Columns.Add(new DataColumn("sAccountNo", typeof(string)));
                            DataRow drForBank = null;
                            foreach (DataRow dr in distinctWithDrawalRecord.Rows)
                            {
                                drForBank = dtForBank.NewRow();
                                // The value joins account and customer with "#^#". The submit
                                // handler splits on that separator, and CheckDefaultBank stores
                                // defaults in the same form.
                                drForBank["sAccountNoCustId"] = Convert.ToString(dr["sAccountNo"]) + "#^#" + Convert.ToString(dr["sCustomerId"]);
                                // For the "DIRECT" product only the last four digits are shown.
                                // For example, "12345678" has length 8, so four X's are added and
                                // the text becomes "XXXX5678". The value keeps the full number.
                                if (hdProduct.Value == "DIRECT")
                                {
                                    int intMaskData = 0;
                                    intMaskData = Convert.ToString(dr["sAccountNo"]).Length - 4;
                                    string strMaskedData = string.Empty;
                                    for (int iCount = 0; iCount < intMaskData; iCount++)
                                    {
                                        strMaskedData = strMaskedData + "X";
                                    }
                                    strMaskedData = strMaskedData + Convert.ToString(dr["sAccountNo"]).Substring(intMaskData, 4);
                                    drForBank["sAccountNo"] = strMaskedData;
                                }
                                else
                                {
                                    drForBank["sAccountNo"] = Convert.ToString(dr["sAccountNo"]);
                                }
                                dtForBank.Rows.Add(drForBank);

                            }
                            
                            ddlBankacct1.DataSource = dtForBank;
                            ddlBankacct1.DataValueField = "sAccountNoCustId";
                            ddlBankacct1.DataTextField = "sAccountNo";

                            ddlBankacct1.DataBind();
                            ListItem li1 = new ListItem();
                            li1.Value = "0";
                            li1.Text = "Select Bank Account";
                            ddlBankacct1.Items.Insert(0, li1);
                            // A single account is selected automatically. Otherwise the session
                            // default account is preselected only when the chosen bank is the
                            // default bank.
                            if (dtForBank.Rows.Count == 1)
                            {
                                ddlBankacct1.SelectedIndex = 1;
                            }
                            else if (Session["PG_DEFAULT_BANK"] != null && Convert.ToString(Session["PG_DEFAULT_BANK"]).Equals(strBankId) && Session["PG_DEFAULT_ACCNO"] != null && !Convert.ToString(Session["PG_DEFAULT_ACCNO"]).Equals(string.Empty))
                            {
                                ddlBankacct1.SelectedValue = Convert.ToString(Session["PG_DEFAULT_ACCNO"]);
                            }
                        }
                        else
                        {
                            ddlBankacct1.Items.Clear();
                            ListItem li1 = new ListItem();
                            li1.Value = "0";
                            li1.Text = "Select Bank Account";
                            ddlBankacct1.Items.Insert(0, li1);
                        }
                        #endregion WithdrawalInformation
                    }
                    else
                    {
                        FT.LogWriter.WriteLog("TransferToClient.aspx", "FillBankAcct", strErrMsg, "PG");
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "FillBankAcct", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Looks up the user's default bank for the product. If that bank is in the bound list, it
        /// saves the default bank and account in Session, selects the bank and loads its accounts.
        /// If it is missing from the list, the defaults are cleared. When the procedure returns no
        /// rows, nothing is changed.
        /// </summary>
        private void CheckDefaultBank(string strProduct)
        {
            try
            {
                Database dbase = DatabaseFactory.CreateDatabase(GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataSet ds = new DataSet();
                ds = dbase.ExecuteDataSet("stp_GetDefaultBankDetails", hdUserId.Value, hdGroupId.Value, strProduct);

                string strDefaultBankDetails = string.Empty;
                if (ds != null && ds.Tables[0].Rows.Count != 0)
                {
                    // The check against Session["BankList"] makes sure the bank is one of the
                    // dropdown's items before it is assigned to SelectedValue, which a
                    // DropDownList rejects for a value it does not contain.
                    if (Session["BankList"] != null)
                    {
                        strDefaultBankDetails = Convert.ToString(ds.Tables[0].Rows[0]["sBankId"]);
                        DataTable dtTemp = new DataTable();
                        DataView dvBankList = ((DataTable)Session["BankList"]).DefaultView;
                        dvBankList.RowFilter = "sMasterBankId = '" + strDefaultBankDetails + "'";
                        dtTemp = dvBankList.ToTable();
                        if (dtTemp != null && dtTemp.Rows.Count > 0)
                        {
                            Session["PG_DEFAULT_BANK"] = strDefaultBankDetails;
                            // Stored as "account#^#customer" so it can be compared directly with
                            // the account dropdown values that FillBankAcct builds.
                            Session["PG_DEFAULT_ACCNO"] = Convert.ToString(ds.Tables[0].Rows[0]["sAccountNo"]) + "#^#" + Convert.ToString(ds.Tables[0].Rows[0]["sCustomerId"]);
                            cmbBankSelection.SelectedValue = strDefaultBankDetails;
                            hidDefaultBank.Value = strDefaultBankDetails;
                            // Calls the handler directly with null arguments to fill the account
                            // list for the default bank without waiting for a postback.
                            cmbBankSelection_SelectedIndexChanged(null, null);
                        }
                        else
                        {
                            Session["PG_DEFAULT_BANK"] = "";
                            Session["PG_DEFAULT_ACCNO"] = "";
                            hidDefaultBank.Value = "";
                        }
                    }
                    else
                    {
                        Session["PG_DEFAULT_BANK"] = "";
                        Session["PG_DEFAULT_ACCNO"] = "";
                        hidDefaultBank.Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "CheckDefaultBank", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Narrows a bank list with the user's bank template. The template's sBankList is inserted
        /// verbatim into an IN filter on the given column. With no template row, or an empty list,
        /// the rows come back unfiltered. On an exception, an empty table is returned.
        /// </summary>
        private DataTable CheckUserBankTemplate(DataTable dtBankList, string strColumnName)
        {
            DataTable dtBankFilteredList = new DataTable();
            try
            {
                int iRowsAffected = 0;
                string strErrMsg = string.Empty;
                string strQueryCondition = string.Empty;
                DataFetcher df = new DataFetcher(FT.GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING);
                DataTable dtUserBankTemplate = new DataTable();
                dtUserBankTemplate = df.ExecuteTable("Exec stp_WAGetUserBankTemplate '" + EscapeSqlValue(hdUserId.Value) + "', '" + EscapeSqlValue(hdGroupId.Value) + "'", ref iRowsAffected, ref strErrMsg, 0);
                df.CloseConnection();
                DataView dvBankMapping = dtBankList.DefaultView;
                // The template filter is applied to the input table's DefaultView, so that view's
                // RowFilter is left changed after this call.
                if (dtUserBankTemplate != null && dtUserBankTemplate.Rows.Count > 0 && !string.IsNullOrEmpty(Convert.ToString(dtUserBankTemplate.Rows[0]["sBankList"])))
                {
                    strQueryCondition = strColumnName + " in (" + Convert.ToString(dtUserBankTemplate.Rows[0]["sBankList"]) + ")";
                    if (strQueryCondition.Length > 0)
                    {
                        dvBankMapping.RowFilter = strQueryCondition;
                    }
                    dtBankFilteredList = dvBankMapping.ToTable();
                }
                else
                {
                    dtBankFilteredList = dvBankMapping.ToTable();
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "CheckUserBankTemplate", ex.ToString(), "PG");
            }
            return dtBankFilteredList;

        }

        /// <summary>
        /// Writes the error to both logs, closes the given connection if it is open, and redirects.
        /// With endResponse false, code after the call in the caller keeps running.
        /// </summary>
        private void ErrorLog(DataFetcher df, string strPageName, string strMethodName, string strErrMsg, string strRedirectUrl)
        {
            GenericBL.ErrorLog.WriteLog(strPageName, strMethodName, strErrMsg);
            if (df.IsConnected)
            {
                df.CloseConnection();
            }
            FT.LogWriter.WriteLog(strPageName, strMethodName, strErrMsg, "PG");

            Response.Redirect(strRedirectUrl, false);
        }

        #endregion private methods

        #region protected methods
        /// <summary>
        /// Resets the inputs and the product selection, and puts the bank and account lists back to
        /// one placeholder each.
        /// </summary>
        protected void cmdClear_Click(object sender, EventArgs e)
        {
            strNarration = "";
            strAmount = "";
            txtAmount.Text = "";
            txtNarration.Text = "";
            cmbExchangesel.SelectedIndex = 0;
            lblMessage.InnerText = "";

            cmbBankSelection.Items.Clear();
            ddlBankacct1.Items.Clear();
            ListItem li1 = new ListItem();
            li1.Value = "0";
            li1.Text = "Select Bank";
            cmbBankSelection.Items.Insert(0, li1);

            ListItem li2 = new ListItem();
            li2.Value = "0";
            li2.Text = "Select Bank Account No";
            ddlBankacct1.Items.Insert(0, li2);
        }

        /// <summary>
        /// Logs to the "PG" log and redirects. Tablet requests always go to ErrorTablet.aspx,
        /// whatever URL is passed in.
        /// </summary>
        public void ErrorLog(string strPageName, string strMethodName, string strErrMsg, string strRedirectUrl)
        {
            FT.LogWriter.WriteLog(strPageName, strMethodName, strErrMsg, "PG");
            if (!IsTabletRequest)
            {
                Response.Redirect(strRedirectUrl, false);
            }
            else
            {
                Response.Redirect("ErrorTablet.aspx", false);
            }
        }

        /// <summary>
        /// Builds the product dropdown from stp_PGGetProducts. Table 0 lists products and table 1
        /// links products to market segments. The products are filtered by the user's allowed
        /// segments and products, then bound with a placeholder, and the first real product is
        /// selected.
        /// </summary>
        private void FillProducts(string strManagerVersion)
        {
            try
            {
                string strAllowNonSystemProduct = GenericBL.PGConfigManager.PG_ALLOW_NON_SYSTEM_PRODUCT;
                int rowsAffected = 0;
                string strErrMsg = string.Empty;
                DataSet dsExchange = new DataSet();
                string strCommand = "Exec stp_PGGetProducts '" + EscapeSqlValue(strManagerVersion) + "'";
                dsExchange = df.ExecuteDataSet(strCommand, ref rowsAffected, ref strErrMsg);
                if (dsExchange != null && dsExchange.Tables.Count > 0)
                {
                    // The unfiltered dataset is cached, so FillBankDropDown's nBankMapping lookup
                    // sees every product, not just the bound ones.
                    Session.Add("ProductMaster", dsExchange);
                    DataTable dtExchange = dsExchange.Tables[0];
                    DataView dvExchange = dtExchange.DefaultView;

                    string strMktSegmentIds = string.Empty;
                    if (objUser == null)
                    {
                        objUser = SessionManager.GetLoggedinUser;
                    }
                    // Users who are neither OdinUser nor LoginThroughOdin get a rebuilt table.
                    // Only products 7 and 8 are given segment IDs, 99901 and 99902, so every other
                    // product has a null nOMMktSegId and drops out of the segment filter below.
                    if (!objUser.OdinUser && !objUser.LoginThroughOdin)
                    {
                        DataTable dtProductMasterIfNoProductAllowed = new DataTable();
                        dtProductMasterIfNoProductAllowed.Columns.Add("sProductId", typeof(string));
                        dtProductMasterIfNoProductAllowed.Columns.Add("sProductName", typeof(string));
                        dtProductMasterIfNoProductAllowed.Columns.Add("sActive", typeof(int));
                        dtProductMasterIfNoProductAllowed.Columns.Add("nOMMktSegId", typeof(string));
                        dtProductMasterIfNoProductAllowed.Columns.Add("bSystemProduct", typeof(bool));
                        dtProductMasterIfNoProductAllowed.Columns.Add("nSequenceId", typeof(int));

                        // With PG_EXCHANGES_ALLOWED "OFF", only products 7 and 8 are kept before
                        // the rebuild.
                        if (FT.GenericBL.PGConfigManager.PG_EXCHANGES_ALLOWED == "OFF")
                        {
                            DataView dvAllowedProducts = dtExchange.DefaultView;
                            dvAllowedProducts.RowFilter = "sProductId in ('7', '8')";
                            dtExchange =  dvAllowedProducts.ToTable();
                        }

                        for (int i = 0; i < dtExchange.Rows.Count; i++)
                        {
                            DataRow drNew = dtProductMasterIfNoProductAllowed.NewRow();
                            drNew[0] = Convert.ToString(dtExchange.Rows[i]["sProductId"]).Trim();
                            drNew[1] = Convert.ToString(dtExchange.Rows[i]["sProductName"]).Trim();
                            drNew[2] = 1;
                            if (Convert.ToString(drNew[0]) == "7")
                            {
                                drNew[3] = 99901;
                            }
                            else if (Convert.ToString(drNew[0]) == "8" && !(GenericBL.MFConfigManager.IS_ONLY_RTA_DIRECT_TRANSFER_MODE))
                            {
                                drNew[3] = 99902;
                            }
                            drNew[4] = Convert.ToBoolean(dtExchange.Rows[i]["bSystemProduct"]);
                            dtProductMasterIfNoProductAllowed.Rows.Add(drNew);
                        }
                        dvExchange = dtProductMasterIfNoProductAllowed.DefaultView;
                    }
                    // Builds a comma list of segment IDs. Without any allowed segments it starts
                    // as "0", which no real segment is assumed to use.
                    if (objUser.MktSegmentsAllowed != null && objUser.MktSegmentsAllowed.Keys.Count > 0)
                    {
                        foreach (string strMkt in objUser.MktSegmentsAllowed.Keys)
                        {
                            strMktSegmentIds += strMkt + ",";
                        }
                    }
                    else
                    {
                        strMktSegmentIds += "0" + ",";
                    }

                    // In case of IPO Manager, if IPO Product is there in Products allowed,
                    // then allow the user to transfer fund to both IPO Segments
                    if (objUser.ProductsAllowed != null && objUser.ProductsAllowed.Keys.Count > 0)
                    {
                        if (GenericBL.PGConfigManager.PG_FUNDTRANSFER_IPO_OR_MF_PRODUCT_DISPLAY == "ON")
                        {
                            // && binds tighter than ||, so this is (product 2 and not RTA-only) or
                            // product 3. Either case adds both IPO and MF segments, with no
                            // trailing comma.
                            if (objUser.ProductsAllowed.ContainsKey("2") && !(GenericBL.MFConfigManager.IS_ONLY_RTA_DIRECT_TRANSFER_MODE) || objUser.ProductsAllowed.ContainsKey("3"))
                            {
                                strMktSegmentIds += "99902" + "," + "99901";
                            }
                        }
                        else
                        {
                            // In the other mode, each segment is added separately. For example,
                            // allowed segments {1, 4} with product 3 give "1,4,99901,", trimmed
                            // below to "1,4,99901".
                            if (objUser.ProductsAllowed.ContainsKey("2") && !(GenericBL.MFConfigManager.IS_ONLY_RTA_DIRECT_TRANSFER_MODE))
                            {
                                strMktSegmentIds += "99902" + ",";
                            }
                            if (objUser.ProductsAllowed.ContainsKey("3"))
                            {
                                strMktSegmentIds += "99901" + ",";
                            }
                        }
                    }

                    DataView dvTradingMkt = null;
                    if (dsExchange != null && dsExchange.Tables.Count > 1)
                    {
                        dvTradingMkt = dsExchange.Tables[1].Copy().DefaultView;
                    }
                    // strMktSegmentIds is never empty at this point, so the filter runs whenever
                    // products remain. Odin users also keep every non-system product, whatever its
                    // segment.
                    if (strMktSegmentIds.Trim() != string.Empty && dvExchange.Count > 0)
                    {
                        if (strMktSegmentIds.EndsWith(","))
                        {
                            strMktSegmentIds = strMktSegmentIds.Remove(strMktSegmentIds.LastIndexOf(","), 1);
                        }
                        if (!objUser.OdinUser && !objUser.LoginThroughOdin)
                        {
                            dvExchange.RowFilter = "nOMMktSegId IN (" + strMktSegmentIds + ") ";
                        }
                        else
                        {
                            dvExchange.RowFilter = "nOMMktSegId IN (" + strMktSegmentIds + ") or bSystemProduct='False'";
                        }
                        if (dvTradingMkt != null && dvTradingMkt.Count > 0)
                        {
                            dvTradingMkt.RowFilter = "nMarketSegmentId IN (" + strMktSegmentIds + ")";
                        }
                    }
                    // Two independent copies are made. For Odin users, one keeps the system
                    // products and the other the non-system products. For other users, both hold
                    // the same filtered set.
                    DataView dvTempProduct = dvExchange.ToTable().Copy().DefaultView;
                    DataView dvTempProductForOdinOrnonOdin = dvExchange.ToTable().Copy().DefaultView;
                    if (strMktSegmentIds.Trim() != string.Empty && dvExchange.Count > 0)
                    {
                        if (objUser.OdinUser || objUser.LoginThroughOdin)
                        {
                            dvTempProduct.RowFilter = "bSystemProduct='True'";
                            dvTempProductForOdinOrnonOdin.RowFilter = "bSystemProduct='False'";
                        }
                    }
                    string products = "";
                    // Keeps only the products in the second view that have a row in the
                    // segment-filtered trading-market table. The nested loop compares sProductId
                    // values as strings.
                    if (dvTradingMkt != null && dvTradingMkt.Count > 0)
                    {
                        for (int i = 0; i < dvTempProductForOdinOrnonOdin.Count; i++)
                        {
                            bool isExists = false;
                            for (int j = 0; j < dvTradingMkt.Count; j++)
                            {
                                if (dvTempProductForOdinOrnonOdin[i]["sProductId"].ToString() == dvTradingMkt[j]["sProductId"].ToString())
                                {
                                    isExists = true;
                                    break;
                                }
                            }
                            if (isExists)
                            {
                                products = products + dvTempProductForOdinOrnonOdin[i]["sProductId"].ToString() + ",";
                            }
                        }
                    }
                    products = products.Trim().Trim(',').Trim();
                    if (!string.IsNullOrEmpty(products))
                    {
                        dvTempProductForOdinOrnonOdin.RowFilter = "sProductId IN (" + products + ")";
                    }
                    else
                    {
                        // When nothing qualifies, "IN (0)" is used as a filter that is expected to
                        // match no product.
                        dvTempProductForOdinOrnonOdin.RowFilter = "sProductId IN (0)";
                    }

                    DataTable dt1 = dvTempProduct.ToTable().Copy();
                    DataTable dt2 = dvTempProductForOdinOrnonOdin.ToTable().Copy();
                    // The two views are merged back into one table and sorted by sequence, then by
                    // name, before binding.
                    dt1.Merge(dt2);
                    dvExchange = dt1.Copy().DefaultView;
                    dvExchange.Sort = "nSequenceId, sProductName asc";
                    // With non-system products disallowed, Odin users see only system products.
                    if (strAllowNonSystemProduct == "OFF")
                    {
                        if (objUser.OdinUser || objUser.LoginThroughOdin)
                        {
                            dvExchange.RowFilter = "bSystemProduct='True'";
                        }
                    }
                    cmbExchangesel.DataSource = dvExchange;
                    cmbExchangesel.DataTextField = "sProductName";
                    cmbExchangesel.DataValueField = "sProductId";
                    cmbExchangesel.DataBind();
                }
                // The placeholder is inserted even when no dataset was returned, so index 0 always
                // means "no product".
                ListItem li1 = new ListItem();
                li1.Value = "0";
                li1.Text = "Select Product";
                cmbExchangesel.Items.Insert(0, li1);
                SelectProductByDefault();
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClientAccount.aspx", "FillProducts", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Selects the first real product, at index 1 after the placeholder, and runs the change
        /// handler directly so the bank list is filled on first load. With only the placeholder,
        /// index 0 stays selected.
        /// </summary>
        private void SelectProductByDefault()
        {
            try
            {
                if (cmbExchangesel.Items.Count > 1)
                {
                    cmbExchangesel.SelectedIndex = 1;
                    cmbExchangesel_SelectedIndexChanged(null, null);
                }
                else
                {
                    cmbExchangesel.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClientAccount.aspx", "SelectProduct", ex.ToString(), "PG");
            }
        }

        /// <summary>
        /// Called on a bank postback, and directly by CheckDefaultBank with null arguments. It does
        /// nothing unless dynamic bank selection is "ON".
        /// </summary>
        protected void cmbBankSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (FT.GenericBL.PGConfigManager.PG_DynamicBankSelectionKeyForToClientAcnt == "ON")
            {
                string strBankId = cmbBankSelection.Items[cmbBankSelection.SelectedIndex].Value;
                FillBankAcct(strBankId);
            }
        }

        /// <summary>
        /// Placeholder value "0" resets product, bank and accounts. Any real product clears the
        /// accounts and reloads the banks.
        /// </summary>
        protected void cmbExchangesel_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbExchangesel.SelectedValue == "0")
                {
                    ClearFields("F");
                }
                else
                {
                    ClearFields("P");

                    // Based on the exchange selection, change the page load parameter for product
                    // specially for MF and IPO
                    if (cmbExchangesel.SelectedValue == "8")
                    {
                        hdProduct.Value = "MutualFund";
                    }
                    else if (cmbExchangesel.SelectedValue == "7")
                    {
                        hdProduct.Value = "IPO";
                    }
                    else
                    {
                        hdProduct.Value = Convert.ToString(Session["Product"]);
                    }

                    FillBankDropDown();
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                ErrorLog(df, "TransferToClient.aspx", "cmbExchangesel_SelectedIndexChanged", ex.Message, "Error.aspx");
            }
            catch (Exception ex)
            {
                ErrorLog(df, "TransferToClient.aspx", "cmbExchangesel_SelectedIndexChanged", ex.Message, "Error.aspx");
            }
        }

        /// <summary>
        /// Loads the user's stored sessions and returns the first one equal to strChkSessionId.
        /// With no match it returns the last one read, and with no rows or an error it returns an
        /// empty string. The caller treats any result other than the key as a mismatch.
        /// </summary>
        private string CheckSessionDetails(User objUser, string strChkSessionId)
        {
            string strSession = "";
            try
            {
                Database _multipleDB = DatabaseFactory.CreateDatabase(objUser.UserInfo.OCProfileDBConString, true);
                DataSet ds = _multipleDB.ExecuteDataSet("stp_GetUserSessionForNetNet", objUser.UserCode);
                if (ds != null)
                {
                    if (ds.Tables.Count > 0)
                    {
                        for (int Counter = 0; Counter < ds.Tables[0].Rows.Count; Counter++)
                        {
                            strSession = ds.Tables[0].Rows[Counter]["sSessionId"].ToString().Trim();
                            if (strSession == strChkSessionId)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FT.LogWriter.WriteLog("TransferToClient.aspx", "CheckSessionDetails", ex.ToString(), "PG");
            }
            return strSession;
        }

        /// <summary>
        /// to clear the data fiels in selection
        /// </summary>
        private void ClearFields(string strFlag)
        {
            // Flag "F" also resets the product selection and the bank list. Any other flag only
            // resets the account list to its placeholder.
            if (strFlag == "F")
            {
                cmbExchangesel.SelectedIndex = 0;
                cmbBankSelection.Items.Clear();
                ListItem li1 = new ListItem();
                li1.Value = "0";
                li1.Text = "Select Bank";
                cmbBankSelection.Items.Insert(0, li1);
                cmbBankSelection.SelectedIndex = 0;

            }
            ddlBankacct1.Items.Clear();
            ListItem li2 = new ListItem();
            li2.Value = "0";
            li2.Text = "Select Bank Account";
            ddlBankacct1.Items.Insert(0, li2);
        }
        #endregion
    }
}
