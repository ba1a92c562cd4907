<%@ Control Language="C#" Inherits="belmerix.Data.View.TemplateBase" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="belmerix.Data.View" %>
<script runat="server">
// Shows every question of the set's form, with its label and the answer.
public override bool IsCSharp { get { return true; } }

List<StringInfo> strings = new List<StringInfo>();

List<FormDefinitionInfo> Definition()
{
	ViewController vc = new ViewController();
	List<FormInfo> forms = vc.GetForm(rsi.FormIdName, rsi.PortalId);
	if (forms.Count == 0)
		return new List<FormDefinitionInfo>();
	strings = vc.GetStrings(forms[0].FormId, forms[0].DefaultLangCode);
	return vc.GetFormDefinition(forms[0].FormId);
}

string Label(string IDName)
{
	StringInfo si = strings.Find(s => s.IDName == IDName);
	return si != null ? si.Text : IDName;
}
</script>
<% SetResultSet(); %>
<p>Sent by <%= Server.HtmlEncode(UserName == "" ? "a visitor" : UserName) %> on <%= ResultTime.ToString("yyyy-MM-dd HH:mm") %></p>
<dl>
<% foreach (FormDefinitionInfo question in Definition()) { %>
<dt><%= Label(question.QuestionIDName) %></dt><dd><%= FormDefault(question.QuestionIDName, null, "") %></dd>
<% } %>
</dl>
