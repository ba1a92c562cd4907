<%@ Control Language="C#" Inherits="belmerix.Data.List.TemplateBase" %>
<script runat="server">
public override bool IsCSharp { get { return true; } }
</script>
<% SetResultSet(); %><a href="<%= GetDisplayPageWithResultSetId() %>">Entry <%= ResultSetId %></a>
