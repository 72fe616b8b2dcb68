/*
 * xUnit tests of the transfer-to-client-account page, run against the live site through
 * SiteBrowser. xUnit creates a new instance for each test, so the constructor resets the database
 * before every test. Each test signs in through SignIn.ashx, inspects the lists and texts, and
 * posts back changes or submits. Results are then checked in the page, in the database tables
 * tblTransferToClientRequest and tblAlertQueue, or in the site's log. The users, products, banks
 * and accounts expected here are the rows loaded by TestData.sql.
 */
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Xunit;

namespace PaymentGateway.Tests
{
    public class TransferPageTests
    {
        public TransferPageTests()
        {
            SiteBrowser.ResetData();
        }

        private static bool Refused(SiteBrowser browser)
        {
            // A refusal redirects the browser, so the final Url, not the status code, shows that
            // the request was refused.
            return browser.Url.AbsolutePath == "/AdminPages/Error.aspx";
        }

        #region Opening the page
        [Fact]
        public void OpeningThePageListsTheUsersProductsBanksAndDefaultAccount()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet");

            Assert.Equal("/AdminPages/transfertoclientaccount.aspx", page.Url.AbsolutePath);
            // An Odin user: system products of the user's segments 1 and 2, and non-system ones traded in those segments.
            Assert.Equal(new List<string> { "Select Product", "Equity", "Derivatives", "Partner Commodity" }, page.Options("cmbExchangesel"));
            // Product "1" is preselected, so its banks and accounts are already filled in when the
            // page first opens.
            Assert.Equal("1", page.Selected("cmbExchangesel"));
            Assert.Equal("HDFC", page.Selected("cmbBankSelection"));
            // An account value is the account number and client code joined by "#^#"; the request
            // stores only the number (see the DIRECT test).
            Assert.Equal("123456789#^#CU1", page.Selected("ddlBankacct1"));
            Assert.Contains("subject to the available withdrawable balance", page.Text("txtDisclaimer"));
            Assert.Contains("processed on the next working day", page.Text("CustArea11"));
            Assert.Contains("A One Time Password has been sent", page.Text("Label1"));
        }

        [Fact]
        public void ANonOdinUserSeesOnlyIpoAndMutualFundAndAProductMappedToAllBanksListsThemAll()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U2", "IPO");

            Assert.Equal(new List<string> { "Select Product", "IPO", "Mutual Fund" }, page.Options("cmbExchangesel"));
            // IPO's nBankMapping is 0: every bank mapped to it, whatever the user's own accounts.
            Assert.Equal(new List<string> { "Select Bank", "HDFC Bank", "Axis Bank" }, page.Options("cmbBankSelection"));
        }
        #endregion

        #region The session guard
        [Fact]
        public void ASecondSignInRefusesTheFirstNetNetSessionButAnSsoProductFindsItsSession()
        {
            SiteBrowser netNet = new SiteBrowser().SignIn("U1", "NetNet");
            // A second sign-in from another browser for the same user and NetNet makes the first
            // browser's next page request end on the error page, and the refusal is logged.
            new SiteBrowser().SignIn("U1", "NetNet");
            Assert.True(Refused(netNet.Open("AdminPages/transfertoclientaccount.aspx")));
            Assert.Contains("Insecure Login attempted by NetNet user", SiteBrowser.Log());

            SiteBrowser sso = new SiteBrowser().SignIn("U1", "DIRECT");
            new SiteBrowser().SignIn("U1", "DIRECT");
            // With DIRECT, the first session still opens the page after a second sign-in and lists
            // Equity as its first product.
            Assert.Equal("Equity", sso.Open("AdminPages/transfertoclientaccount.aspx").Options("cmbExchangesel")[1]);
        }

        [Fact]
        public void NobodySignedInEndsOnTheErrorPageOfTheBrowser()
        {
            Assert.True(Refused(new SiteBrowser().Open("AdminPages/transfertoclientaccount.aspx")));
            // Only the user agent differs from the first request, and it sends the browser to the
            // tablet error page instead.
            SiteBrowser tablet = new SiteBrowser("Mozilla/5.0 (iPad; CPU OS 17_0 like Mac OS X)").Open("AdminPages/transfertoclientaccount.aspx");
            Assert.Equal("/AdminPages/ErrorTablet.aspx", tablet.Url.AbsolutePath);
        }

        [Fact]
        public void AnUnknownProductIsRefusedAndIpoNeedsNoCurrentKey()
        {
            // An unknown product is refused at sign-in itself, before the page is reached.
            Assert.True(Refused(new SiteBrowser().SignIn("U1", "Unknown")));
            Assert.Contains("Value of QueryString is not valid. It is passed as Unknown", SiteBrowser.Log());

            SiteBrowser ipo = new SiteBrowser().SignIn("U2", "IPO");
            new SiteBrowser().SignIn("U2", "IPO");
            // As with DIRECT, a second IPO sign-in leaves the first session able to open the page.
            Assert.False(Refused(ipo.Open("AdminPages/transfertoclientaccount.aspx")));
        }

        [Fact]
        public void AnInactiveUserSeesThePageWithSubmitDisabled()
        {
            // The match spans the tag only up to its id attribute, so "disabled" is looked for
            // among the attributes written before the id.
            Assert.DoesNotContain("disabled", Regex.Match(new SiteBrowser().SignIn("U1", "NetNet").Html, "<input[^>]*id=\"cmdSubmit\"").Value);
            // The user is made inactive directly in the database, and a fresh sign-in shows the
            // change.
            SiteBrowser.Sql("UPDATE tblUser SET bInactive = 1 WHERE sUserId = 'U1'");
            Assert.Contains("disabled", Regex.Match(new SiteBrowser().SignIn("U1", "NetNet").Html, "<input[^>]*id=\"cmdSubmit\"").Value);
        }
        #endregion

        #region Choosing a product, then a bank
        [Fact]
        public void ChoosingAProductListsItsBanksAndSelectProductClearsThem()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet");
            // Product 1: SBI is not among PG_ALLOWEDBANKS, and no Axis account of the user's may withdraw.
            Assert.Equal(new List<string> { "Select Bank", "HDFC Bank", "ICICI Bank" }, page.Options("cmbBankSelection"));

            // Posting with cmbExchangesel as the event target runs the page's product-change
            // handling for product "2".
            page.PostBack("cmbExchangesel", ("cmbExchangesel", "2"));
            Assert.Equal(new List<string> { "Select Bank", "HDFC Bank" }, page.Options("cmbBankSelection"));
            Assert.Equal("HDFC", page.Selected("cmbBankSelection"));
            Assert.Equal("123456789#^#CU1", page.Selected("ddlBankacct1"));

            // "0" is the Select Product entry, which empties both the bank list and the account
            // list.
            page.PostBack("cmbExchangesel", ("cmbExchangesel", "0"));
            Assert.Equal(new List<string> { "Select Bank" }, page.Options("cmbBankSelection"));
            Assert.Equal(new List<string> { "Select Bank Account" }, page.Options("ddlBankacct1"));
        }

        [Fact]
        public void ChoosingABankListsTheUsersWithdrawAllowedAccountsThereForTheProduct()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet").PostBack("cmbBankSelection", ("cmbBankSelection", "ICICI"));

            Assert.Equal(new List<string> { "Select Bank Account", "555566667777", "999988881234" }, page.Options("ddlBankacct1"));
            // "0" is the value of the Select Bank Account entry, so no account is chosen yet.
            Assert.Equal("0", page.Selected("ddlBankacct1"));
        }

        [Fact]
        public void TheBankTemplateCutsTheBanksAndADirectUserSeesMaskedAccounts()
        {
            // The SQL literal '''ICICI''' stores 'ICICI' with its quotes, and only that bank then
            // appears in the list.
            SiteBrowser.Sql("INSERT INTO tblUserBankTemplate VALUES ('U1', 'G1', '''ICICI''')");
            SiteBrowser page = new SiteBrowser().SignIn("U1", "DIRECT");
            Assert.Equal(new List<string> { "Select Bank", "ICICI Bank" }, page.Options("cmbBankSelection"));

            page.PostBack("cmbBankSelection", ("cmbBankSelection", "ICICI"));
            // Masking keeps the last four digits: 555566667777 shows as XXXXXXXX7777.
            Assert.Equal(new List<string> { "Select Bank Account", "XXXXXXXX7777", "XXXXXXXX1234" }, page.Options("ddlBankacct1"));

            // The request keeps the account itself, not its masked text.
            page.PostBack("", ("ddlBankacct1", "555566667777#^#CU1"), ("txtAmount", "10"), ("cmdSubmit", "Submit"));
            Assert.Equal("555566667777", SiteBrowser.Sql("SELECT sBankAccNo FROM tblTransferToClientRequest").Rows[0][0]);
        }
        #endregion

        #region Submit and clear
        [Fact]
        public void SubmittingTwiceStoresTwoRequestsAndQueuesTwoAlerts()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet");
            // The narration holds single quotes and a backslash; the check on the stored row below
            // shows the quotes removed and the backslash kept.
            page.PostBack("", ("txtAmount", "1500"), ("txtNarration", "Rent 'May' \\"), ("cmdSubmit", "Submit"));
            Assert.Matches("Your Transfer Request ID is \\d+", page.Text("lblMessage"));
            // After a successful submit, the form returns to no product and an empty bank list.
            Assert.Equal("0", page.Selected("cmbExchangesel"));
            Assert.Equal(new List<string> { "Select Bank" }, page.Options("cmbBankSelection"));
            // Refreshing posts the same submit again: it stores nothing more.
            page.Resend();

            // The product is chosen again because the submit reset it; the second submit then uses
            // the defaults HDFC and 123456789 again.
            page.PostBack("cmbExchangesel", ("cmbExchangesel", "1"));
            page.PostBack("", ("txtAmount", "20.5"), ("txtNarration", "Fees"), ("cmdSubmit", "Submit"));

            // Each request is joined to its alert by request id and ordered by queue id, so row 0
            // is the first submit.
            DataTable requests = SiteBrowser.Sql("SELECT r.*, a.sProduct, a.sAmount, a.sStatus FROM tblTransferToClientRequest r JOIN tblAlertQueue a ON a.sRequestId = r.sRequestId ORDER BY a.nId");
            // Exactly two rows means the Resend stored no request, and each submit queued one
            // alert.
            Assert.Equal(2, requests.Rows.Count);
            Assert.NotEqual(requests.Rows[0]["sRequestId"], requests.Rows[1]["sRequestId"]);
            Assert.Contains("Your Transfer Request ID is " + requests.Rows[1]["sRequestId"], page.Html);
            DataRow first = requests.Rows[0];
            // The amount 1500 is stored as the decimal 1500.00 in the request and as the text
            // "1500" in the alert, and product "1" appears as Equity with status Initiated.
            Assert.Equal(new object[] { 1500.00m, "U1", "Rent May \\", "1", "G1", "HDFC", "123456789", "Equity", "1500", "Initiated" },
                new[] { first["nAmount"], first["sClientId"], first["sNarration"], first["sProductId"], first["sGroupId"], first["sBankId"], first["sBankAccNo"], first["sProduct"], first["sAmount"], first["sStatus"] });
        }

        [Fact]
        public void ARequestWithoutPeriodicityOrRefusedByTheDatabaseIsNotStored()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet").PostBack("cmbExchangesel", ("cmbExchangesel", "2"));
            // Product "2" has no periodicity in the test data, so the submit ends in this error
            // script.
            page.PostBack("", ("txtAmount", "100"), ("cmdSubmit", "Submit"));
            Assert.Contains("showPGErrorMsg('Please add atleast one periodicity for the selected Product')", page.Html);

            // A non-numeric amount ends on the error page, and the count below shows that neither
            // this submit nor the one without periodicity stored a request.
            page = new SiteBrowser().SignIn("U1", "NetNet").PostBack("", ("txtAmount", "abc"), ("cmdSubmit", "Submit"));
            Assert.True(Refused(page));
            Assert.Equal(0, SiteBrowser.Sql("SELECT * FROM tblTransferToClientRequest").Rows.Count);
        }

        [Fact]
        public void ClearEmptiesTheForm()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet").PostBack("", ("txtAmount", "100"), ("txtNarration", "x"), ("cmdClear", "Clear"));

            // After Clear, the amount input is rendered without any value attribute.
            Assert.DoesNotContain("value=", Regex.Match(page.Html, "<input[^>]*id=\"txtAmount\"[^>]*>").Value);
            Assert.Equal("0", page.Selected("cmbExchangesel"));
            Assert.Equal(new List<string> { "Select Bank" }, page.Options("cmbBankSelection"));
            // After Clear, the account list's only entry reads "Select Bank Account No", not the
            // "Select Bank Account" seen after choosing Select Product.
            Assert.Equal(new List<string> { "Select Bank Account No" }, page.Options("ddlBankacct1"));
        }
        #endregion
    }
}
