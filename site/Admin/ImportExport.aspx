<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<script runat="server">
// DNN's "Import Content" and "Export Content": the posted XML goes into a module through the
// IPortable controller of the module's kind (the stand-in's table Modules), and the module's
// content is shown as XML.
IPortable Controller()
{
	ModuleInfo module = new ModuleController().GetModule(int.Parse(ModuleId.Text));
	if (module == null || module.BusinessControllerClass == "")
		throw new Exception("Module " + ModuleId.Text + " has no content to import or export.");
	return (IPortable)Activator.CreateInstance(Type.GetType(module.BusinessControllerClass, true));
}

void Import_Click(object sender, EventArgs e)
{
	try {
		Controller().ImportModule(int.Parse(ModuleId.Text), Content.Text, "1.0", 1);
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
	Content.Text = Controller().ExportModule(int.Parse(ModuleId.Text));
}
</script>
<html><head><title>Import and export a module's content</title></head>
<body>
<form runat="server">
  <p>Module: <asp:TextBox ID="ModuleId" runat="server" Text="1" Columns="6" />
     <asp:Button ID="ImportButton" runat="server" Text="Import" OnClick="Import_Click" />
     <asp:Button ID="ExportButton" runat="server" Text="Export" OnClick="Export_Click" /></p>
  <p><asp:Label ID="Message" runat="server" /></p>
  <asp:TextBox ID="Content" runat="server" TextMode="MultiLine" Rows="30" Columns="100" />
</form>
</body></html>
