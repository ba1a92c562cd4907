<%@ Control Language="C#" AutoEventWireup="true" Inherits="belmerix.Data.Form.Question_Standard" %>
<div class="belmerix_Form_Question">
<span class="belmerix_Form_QuestionNo"><%= question.QuestionNo %>.</span>
<span class="belmerix_Form_Label" title="<%= HttpUtility.HtmlAttributeEncode(form.GetStringInfo(question.QuestionIdName).Help) %>"><%= form.GetStringInfo(question.QuestionIdName).Text %></span>
<% if (question.Required) { %><span class="belmerix_Form_Required" title="<%= HttpUtility.HtmlAttributeEncode(form.siRequired.Help) %>"><%= form.siRequired.Text %></span><% } %>
<asp:PlaceHolder ID="ph" runat="server" />
</div>
