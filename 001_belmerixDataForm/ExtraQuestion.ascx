<%@ Control Language="C#" Inherits="belmerix.Data.Form.QuestionUserControlBase" %>
<%@ Import Namespace="belmerix.Data.Form" %>
<script runat="server">
// The example form's own question control (a question of type "control"): a line of free text.
public override string GetAnswer() { return txtExtra.Text; }

public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
{
	reporter(qc.group, qc.question, "", GetAnswer());
}
</script>
<asp:TextBox ID="txtExtra" runat="server" CssClass="belmerix_Form_Question_Text" />
