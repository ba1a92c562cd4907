<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.Form.ViewForm" %>
<script type="text/javascript">
// A selector's "specify" box ticks its option when something is typed in it.
function CheckSelectorSpecify(textBox, option) {
	if (textBox.value != '') option.checked = true;
}
</script>
<div class="belmerix_Form">
<asp:Label ID="lblMessage" runat="server" CssClass="belmerix_Form_Message" />
<asp:PlaceHolder ID="phForm" runat="server" />
<asp:Button ID="btnSubmit" runat="server" CssClass="belmerix_Form_Submit" OnClick="btnSubmit_Click" />
</div>
