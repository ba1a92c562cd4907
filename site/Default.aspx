<%@ Page Language="C#" ValidateRequest="false" EnableEventValidation="false" %>
<%@ Import Namespace="System.Security.Principal" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<script runat="server">
// DNN's part (a stand-in): shows the modules of the page (tab) named by ?tabid=, each through its
// kind's main view from DesktopModules/, as the user signed in through Login.aspx, or a visitor;
// in edit mode for an administrator.
protected void Page_Init(object sender, EventArgs e)
{
	Form.Action = Request.RawUrl;
	int tabId;
	int.TryParse(Request.QueryString["tabid"], out tabId);
	UserInfo user = UserController.GetCurrentUserInfo();
	if (user.UserID >= 0)
		Context.User = new GenericPrincipal(new GenericIdentity(user.Username), new string[0]);
	SignedIn.Text = Request.IsAuthenticated ? "Signed in as " + Server.HtmlEncode(user.DisplayName) : "Not signed in";
	foreach (ModuleInfo module in new ModuleController().GetTabModules(tabId).Values)
	{
		PortalModuleBase view = (PortalModuleBase)LoadControl("~/DesktopModules/" + module.FolderName + "/" + module.ControlSrc);
		view.ID = "Module" + module.ModuleID;
		view.ModuleId = module.ModuleID;
		view.TabId = module.TabID;
		view.PortalId = module.PortalID;
		view.UserInfo = user;
		view.EditMode = user.IsInRole("Administrators");
		view.PortalSettings.HomeDirectory = ResolveUrl("~/Portals/0/");
		view.PortalSettings.HomeDirectoryMapPath = Server.MapPath("~/Portals/0/");
		Modules.Controls.Add(new LiteralControl("<h2>" + Server.HtmlEncode(module.ModuleTitle) + "</h2>"));
		Modules.Controls.Add(view);
	}
}
</script>
<html>
<head runat="server"><title>Riverside Wildlife</title></head>
<body>
<p><a href="/index.html">Home</a> | <a href="/tabid/1/Default.aspx">Contact us</a> | <a href="/tabid/2/Default.aspx">Messages</a> |
   <a href="/tabid/4/Default.aspx">Your profile</a> | <a href="/tabid/5/Default.aspx">Members</a> |
   <asp:Literal ID="SignedIn" runat="server" /> (<a href="/Login.aspx">sign in or out</a>)</p>
<form runat="server">
<asp:PlaceHolder ID="Modules" runat="server" />
</form>
</body>
</html>
