<%@ Control Language="C#" Inherits="belmerix.Data.List.TemplateBase" %>
<script runat="server">
public override bool IsCSharp { get { return true; } }
</script>
<% SetResultSet(); %><a href="<%= GetDisplayPageWithResultSetId() %>"><%= FormDefault("name", null, "(no name)") %></a>
(<%= FormDefault("country", null, "no country") %>; home town: <%= FormXDefault("profile", "town", null, "not given") %>)
