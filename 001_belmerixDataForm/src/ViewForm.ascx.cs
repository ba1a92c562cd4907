using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;

namespace belmerix.Data.Form
{
    /// <summary>
    /// The module's main view (ViewForm.ascx): shows the module's form, one group control for each
    /// group, and stores what is submitted as a result set. A "button" question submits through
    /// IQuestionCallback.
    /// </summary>
    public class ViewForm : PortalModuleBase, IQuestionCallback
    {
        protected Label lblMessage;
        protected PlaceHolder phForm;
        protected Button btnSubmit;

        private FormController fc = new FormController();
        private FormInfo form;
        private FormHookBase hook;

        // Built on every request, postbacks included, so the posted answers find their controls.
        protected void Page_Load(object sender, EventArgs e)
        {
            form = fc.GetForm(ModuleId);
            if (form == null)
            {
                lblMessage.Text = "This module has no form yet: import one.";
                btnSubmit.Visible = false;
                return;
            }
            form.moduleControl = this;
            form.objFormController = fc;
            form.LoadForm(UserInfo, null);
            if (!String.IsNullOrEmpty(form.CssFile))
            {
                HtmlLink css = new HtmlLink();
                css.Href = ResolveUrl(form.CssFile);
                css.Attributes["rel"] = "stylesheet";
                css.Attributes["type"] = "text/css";
                Page.Header.Controls.Add(css);
            }

            form.FormMode = FormInfo.FormModes.Loaded;
            if (!String.IsNullOrEmpty(form.FormHookControl))
            {
                hook = (FormHookBase)LoadControl(form.FormHookControl);
                phForm.Controls.Add(hook);
                if (!hook.FormLoaded(this, form))
                {
                    form = null;
                    btnSubmit.Visible = false;
                    return;
                }
            }

            int GroupNo = 1;
            foreach (GroupInfo gi in form.groups)
            {
                string name = gi.GroupControlName.EndsWith(".ascx") ? gi.GroupControlName : gi.GroupControlName + ".ascx";
                gi.control = (GroupControl)LoadControl(name);
                gi.control.SetGroup(GroupNo++, form, gi);
                phForm.Controls.Add(gi.control);
            }
            btnSubmit.Text = form.siSubmit.Text;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            foreach (QuestionInfo qi in Questions())
                qi.control.Enabled = form.Enabled;
        }

        private List<QuestionInfo> Questions()
        {
            List<QuestionInfo> questions = new List<QuestionInfo>();
            if (form != null)
                foreach (GroupInfo gi in form.groups)
                    questions.AddRange(gi.questions);
            return questions;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            CallSubmit(sender, e);
        }

        /// <summary>
        /// Checks every answer and, unless a question says not to, stores them all, valid or not,
        /// as a new result set; then thanks the user for a valid one.
        /// </summary>
        public void CallSubmit(object sender, EventArgs e)
        {
            List<QuestionInfo> questions = Questions();
            foreach (QuestionInfo qi in questions)
                qi.control.Crystalise();
            bool Validates = true, DoNotStore = false;
            string ErrorList = "", FocusId = null;
            foreach (QuestionInfo qi in questions)
                qi.control.Validate(true, ref Validates, ref ErrorList, ref FocusId, ref DoNotStore);
            if (!Validates)
            {
                lblMessage.Text = form.GetStringInfo(StringInfo.idNotValidated).Text + "<ul>" + ErrorList + "</ul>";
                if (FocusId != null)
                    Page.SetFocus(FocusId);
            }
            if (DoNotStore)
                return;

            string UserName = UserInfo != null ? UserInfo.Username : "";
            bool Authorised = !form.FormTypeRequiresAuthorisation();
            int ResultSetId = fc.AddResultSet(form.FormIdName, PortalId, UserId, UserName, form.DefaultLangCode, Validates, Authorised, Request.UserHostAddress, "Submit");
            fc.AddResult(ResultSetId, "", FormInfo.SubmitTimeQuestionId, "", DateTime.Now.ToString("s"));
            foreach (QuestionInfo qi in questions)
                qi.control.Store((g, q, opt, val) => fc.AddResult(ResultSetId, g.GroupIdName, q.QuestionIdName, opt, val), UserId, UserName);
            if (!Validates)
                return;

            if (hook != null)
            {
                ResultSetInfo rsi = new ResultSetInfo();
                rsi.ResultsetId = ResultSetId;
                rsi.FormIdName = form.FormIdName;
                rsi.UserId = UserId;
                rsi.UserName = UserName;
                rsi.Validates = Validates;
                rsi.Authorised = Authorised;
                rsi.Results = fc.GetResultsForResultSetId(ResultSetId);
                hook.FormStored(this, form, rsi);
            }
            if (!String.IsNullOrEmpty(form.ThankYouUrl))
                Response.Redirect(form.ThankYouUrl);
            lblMessage.Text = form.GetStringInfo(StringInfo.idThankYou).Text;
            phForm.Visible = false;
            btnSubmit.Visible = false;
        }
    }
}
