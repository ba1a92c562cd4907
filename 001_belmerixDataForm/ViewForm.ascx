<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.Form.ViewForm" %>
<script type="text/javascript">
// A selector's "specify" box ticks its option when something is typed in it.
function CheckSelectorSpecify(textBox, option) {
	if (textBox.value != '') option.checked = true;
}
</script>
<div class="belmerix_Form">
<asp:Panel ID="pnlAdmin" runat="server" Visible="false" CssClass="belmerix_Form_Admin">
<p>User: <asp:TextBox ID="txtUserSearch" runat="server" /> <asp:CheckBox ID="chkShowDeleted" runat="server" Text="show deleted" />
<asp:Button ID="btnSearch" runat="server" Text="Find answers" OnClick="btnSearch_Click" /> |
Add answers for user id <asp:TextBox ID="txtAddUser" runat="server" Columns="4" /> <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" /></p>
<asp:Panel ID="pnlModerate" runat="server"><p>Waiting for moderation:</p>
<asp:Repeater ID="rptModerate" runat="server"><ItemTemplate>
<a href="?moderate=<%# Eval("ResultsetId") %>"><%# Server.HtmlEncode((string)Eval("UserName")) %>, <%# Eval("ResultTime", "{0:yyyy-MM-dd HH:mm}") %></a><br />
</ItemTemplate></asp:Repeater>
</asp:Panel>
<asp:Repeater ID="rptResultSets" runat="server" OnItemCommand="ResultSet_Command">
<HeaderTemplate><table class="belmerix_Form_ResultSets"><tr><th>User</th><th>Time</th><th>Valid</th><th>Authorised</th><th></th></tr></HeaderTemplate>
<ItemTemplate><tr><td><%# Server.HtmlEncode((string)Eval("UserName")) %></td><td><%# Eval("ResultTime", "{0:yyyy-MM-dd HH:mm}") %></td>
<td><%# Eval("Validates") %></td><td><%# Eval("Authorised") %></td>
<td><a href="?amend=<%# Eval("ResultsetId") %>">Amend</a>
<asp:LinkButton runat="server" CommandName='<%# IsDeleted((int)Eval("ResultsetId")) ? "Restore" : "Delete" %>' CommandArgument='<%# Eval("ResultsetId") %>' Text='<%# IsDeleted((int)Eval("ResultsetId")) ? "Restore" : "Delete" %>' />
<asp:LinkButton runat="server" CommandName="Purge" CommandArgument='<%# Eval("ResultsetId") %>' Text="Delete for good" OnClientClick="return confirm('Delete for good?');" /></td></tr>
</ItemTemplate>
<FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<asp:Label ID="lblNoResultSets" runat="server" Text="No result sets." />
</asp:Panel>
<asp:Label ID="lblMessage" runat="server" CssClass="belmerix_Form_Message" />
<asp:PlaceHolder ID="phForm" runat="server" />
<asp:Button ID="btnSubmit" runat="server" CssClass="belmerix_Form_Submit" OnClick="btnSubmit_Click" />
</div>
