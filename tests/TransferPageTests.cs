using System.Collections.Generic;
using System.Data;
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
            return browser.Url.AbsolutePath == "/AdminPages/Error.aspx";
        }

        #region Job 1: open the page
        [Fact]
        public void OpeningThePageListsTheUsersProductsBanksAndDefaultAccount()
        {
            SiteBrowser page = new SiteBrowser().SignIn("U1", "NetNet");

            Assert.Equal("/AdminPages/transfertoclientaccount.aspx", page.Url.AbsolutePath);
            // An Odin user: system products of the user's segments 1 and 2, and non-system ones traded in those segments.
            Assert.Equal(new List<string> { "Select Product", "Equity", "Derivatives", "Partner Commodity" }, page.Options("cmbExchangesel"));
            Assert.Equal("1", page.Selected("cmbExchangesel"));
            Assert.Equal("HDFC", page.Selected("cmbBankSelection"));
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
    }
}
