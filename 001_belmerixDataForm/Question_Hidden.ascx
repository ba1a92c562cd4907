<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.Form.Question_Standard" %>
<asp:PlaceHolder ID="ph" runat="server" />
