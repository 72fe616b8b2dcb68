<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="PopupHeader.ascx.cs" Inherits="UserControls_PopupHeader" %>
<div class="popupHeader">Payment Gateway</div>
