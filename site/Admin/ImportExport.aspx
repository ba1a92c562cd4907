<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="belmerix.Data.Form" %>
<script runat="server">
// DNN's "Import Content" and "Export Content" for the form module: the posted XML goes into a
// module through the module's IPortable controller, and the module's form is shown as XML.
void Import_Click(object sender, EventArgs e)
{
	try {
		new FormController().ImportModule(int.Parse(ModuleId.Text), Content.Text, "1.0", 1);
		Message.Text = "Imported into module " + ModuleId.Text + ".";
		Show();
	} catch (Exception ex) {
		Message.Text = "Import failed: " + Server.HtmlEncode(ex.Message);
	}
}

void Export_Click(object sender, EventArgs e)
{
	try {
		Show();
	} catch (Exception ex) {
		Message.Text = "Export failed: " + Server.HtmlEncode(ex.Message);
	}
}

void Show()
{
	Content.Text = new FormController().ExportModule(int.Parse(ModuleId.Text));
}
</script>
<html><head><title>Import and export a form</title></head>
<body>
<form runat="server">
  <p>Module: <asp:TextBox ID="ModuleId" runat="server" Text="1" Columns="6" />
     <asp:Button ID="ImportButton" runat="server" Text="Import" OnClick="Import_Click" />
     <asp:Button ID="ExportButton" runat="server" Text="Export" OnClick="Export_Click" /></p>
  <p><asp:Label ID="Message" runat="server" /></p>
  <asp:TextBox ID="Content" runat="server" TextMode="MultiLine" Rows="30" Columns="100" />
</form>
</body></html>
