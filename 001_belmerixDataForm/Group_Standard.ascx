<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.Form.Group_Standard" %>
<fieldset class="belmerix_Form_Group">
<legend><%= form.GetStringInfo(group.GroupIdName).Text %></legend>
<asp:PlaceHolder ID="ph" runat="server" />
</fieldset>
