<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="PGNavigator.ascx.cs" Inherits="UserControls_PGNavigator" %>
<div class="pgMenu"><a href="transfertoclientaccount.aspx">Transfer to Client Account</a></div>
