<%@ Page Language="C#" %>
<%@ Import Namespace="DotNetNuke.Entities.Users" %>
<script runat="server">
// A plain sign-in stand-in: ?UserId= signs one of the site's users in for this session (a
// visitor again with -1); the host page Default.aspx shows the modules as that user.
protected void Page_Load(object sender, EventArgs e)
{
	int userId;
	if (int.TryParse(Request.QueryString["UserId"], out userId))
	{
		UserInfo user = UserController.GetUser(0, userId, true);
		if (user != null)
			UserController.UserLogin(0, user, "", Request.UserHostAddress, false);
		else
			Session.Abandon();
		Response.Redirect(Request.QueryString["ReturnUrl"] ?? "/tabid/1/Default.aspx");
	}
	Users.DataSource = UserController.GetUsers(0);
	Users.DataBind();
}
</script>
<html>
<head><title>Sign in</title></head>
<body>
<p>Sign in as:</p>
<ul>
<asp:Repeater ID="Users" runat="server"><ItemTemplate>
<li><a href="Login.aspx?UserId=<%# ((UserInfo)Container.DataItem).UserID %>"><%# Server.HtmlEncode(((UserInfo)Container.DataItem).DisplayName) %></a> (<%# ((UserInfo)Container.DataItem).Username %>)</li>
</ItemTemplate></asp:Repeater>
<li><a href="Login.aspx?UserId=-1">a visitor (sign out)</a></li>
</ul>
</body>
</html>
