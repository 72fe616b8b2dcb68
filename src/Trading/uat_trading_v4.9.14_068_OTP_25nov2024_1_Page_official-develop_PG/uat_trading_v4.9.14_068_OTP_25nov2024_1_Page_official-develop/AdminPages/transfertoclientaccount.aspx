<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="transfertoclientaccount.aspx.cs" Inherits="FT.PaymentGateway.TransferToClientAccount" %>
<%@ Register TagPrefix="ft" Namespace="FTWebControl" Assembly="PaymentGateway" %>
<%@ Register TagPrefix="uc" TagName="PopupHeader" Src="~/UserControls/PopupHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="PGNavigator" Src="~/UserControls/PGNavigator.ascx" %>
<html>
<head id="Head1" runat="server">
    <title>Transfer to Client Account</title>
    <%= strCSS %>
    <script type="text/javascript">
        function showPGErrorMsg(strMsg) { alert(strMsg); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <uc:PopupHeader ID="PopupHeader1" runat="server" />
        <uc:PGNavigator ID="PGMenus1" runat="server" />
        <table class="grid">
            <tr>
                <td><ft:FTWebLabel ID="lblSelectExchange" runat="server" /></td>
                <td><asp:DropDownList ID="cmbExchangesel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExchangesel_SelectedIndexChanged" /></td>
            </tr>
            <tr id="trBankSelection" runat="server">
                <td><ft:FTWebLabel ID="lblSelectBank" runat="server" Text="Select Bank :" /></td>
                <td><asp:DropDownList ID="cmbBankSelection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbBankSelection_SelectedIndexChanged" /></td>
            </tr>
            <tr id="trAccountNo" runat="server">
                <td><ft:FTWebLabel ID="lblSelBankAcct" runat="server" Text="Select Bank Account :" /></td>
                <td><asp:DropDownList ID="ddlBankacct1" runat="server" /></td>
            </tr>
            <tr>
                <td><ft:FTWebLabel ID="Label4" runat="server" Text="Amount :" /></td>
                <td><asp:TextBox ID="txtAmount" runat="server" /></td>
            </tr>
            <tr>
                <td><ft:FTWebLabel ID="Label5" runat="server" Text="Narration :" /></td>
                <td><asp:TextBox ID="txtNarration" runat="server" /></td>
            </tr>
            <tr>
                <td><ft:FTWebLabel ID="Label3" runat="server" Text="Disclaimer :" /></td>
                <td><asp:TextBox ID="txtDisclaimer" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="60" /></td>
            </tr>
            <tr>
                <td colspan="2">
                    <ft:FTWebButton ID="cmdSubmit" runat="server" Text="Submit" OnClick="cmdSubmit_Click" />
                    <ft:FTWebButton ID="cmdClear" runat="server" Text="Clear" OnClick="cmdClear_Click" />
                </td>
            </tr>
            <tr><td id="lblMessage" runat="server" colspan="2" class="message"></td></tr>
        </table>
        <div id="divOtp">
            <asp:Label ID="Label1" runat="server" />
            <ft:FTWebLiteral ID="lblPasswordToken" runat="server" Text="One Time Password :" />
            <input type="password" id="txtOtp" runat="server" />
            <ft:FTWebButton ID="btnAuth" runat="server" />
            <ft:FTWebButton ID="btnCancl" runat="server" Text="Cancel" />
        </div>
        <div id="CustArea11" runat="server"></div>
        <input type="hidden" id="hdUserId" runat="server" />
        <input type="hidden" id="hdGroupId" runat="server" />
        <input type="hidden" id="hdProduct" runat="server" />
        <input type="hidden" id="hdTransactionId" runat="server" />
        <input type="hidden" id="hdKey" runat="server" />
        <input type="hidden" id="hidErrMsgTitle" runat="server" />
        <input type="hidden" id="hidDefaultBank" runat="server" />
    </form>
</body>
</html>
