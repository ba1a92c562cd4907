<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.View.ViewData" %>
<div class="belmerix_View">
<asp:Label ID="lblMessage" runat="server" />
<asp:PlaceHolder ID="phTemplate" runat="server" />
</div>
