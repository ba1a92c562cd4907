using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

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

            // A form for signed-in users only, unless it signs a visitor up.
            if (form.FormTypeRequiresLoggedOn() && UserInfo == null)
            {
                if (!form.FormTypeForceRegistration())
                {
                    lblMessage.Text = form.GetStringInfo(StringInfo.idFormNotLoggedIn).Text;
                    form = null;
                    btnSubmit.Visible = false;
                    return;
                }
                lblMessage.Text = form.GetStringInfo(StringInfo.idForceRegistration).Text;
            }

            // A signed-in user's earlier answers are shown to amend.
            form.SetUserInfo(UserInfo);
            form.LoadLastResults(UserId, form.FormTypeRequiresAuthorisation(), false);
            if (form.LastResults != null)
            {
                form.FormMode = FormInfo.FormModes.UserEdit;
                StringInfo amend = form.GetStringInfo(StringInfo.idAmend);
                lblMessage.Text = amend.Text;
                lblMessage.ToolTip = amend.Help;
                if (hook != null)
                    hook.FormEditing(this, form, UserId);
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

            bool RegisterAsUserFailed = false;
            if (Validates && UserInfo == null && form.FormTypeForceRegistration())
            {
                if (!Register(questions, out RegisterAsUserFailed))
                    return;
            }

            string UserName = UserInfo != null ? UserInfo.Username : "";
            bool Authorised = !form.FormTypeRequiresAuthorisation();
            int ResultSetId = fc.AddResultSet(form.FormIdName, PortalId, UserId, UserName, form.DefaultLangCode, Validates, Authorised, Request.UserHostAddress, "Submit");
            fc.AddResult(ResultSetId, "", FormInfo.SubmitTimeQuestionId, "", DateTime.Now.ToString("s"));
            foreach (QuestionInfo qi in questions)
                qi.control.Store((g, q, opt, val) => fc.AddResult(ResultSetId, g.GroupIdName, q.QuestionIdName, opt, val), UserId, UserName);
            if (!Validates)
                return;

            if (form.FormTypeSendEmail() && !SendAnswers(ResultSetId))
            {
                lblMessage.Text = form.GetStringInfo(StringInfo.idFormSendEmailError).Text;
                return;
            }
            if (hook != null)
            {
                ResultSetInfo rsi = new ResultSetInfo();
                rsi.ResultsetId = ResultSetId;
                rsi.FormIdName = form.FormIdName;
                rsi.UserId = UserId;
                rsi.UserName = UserName;
                rsi.Validates = Validates;
                rsi.Authorised = Authorised;
                rsi.RegisterAsUserFailed = RegisterAsUserFailed;
                rsi.Results = fc.GetResultsForResultSetId(ResultSetId);
                hook.FormStored(this, form, rsi);
            }
            if (!String.IsNullOrEmpty(form.ThankYouUrl))
                Response.Redirect(form.ThankYouUrl);
            lblMessage.Text = form.GetStringInfo(StringInfo.idThankYou).Text;
            phForm.Visible = false;
            btnSubmit.Visible = false;
        }

        /// <summary>
        /// Makes a new user of the answers that name the user's properties and, when the form's
        /// registration needs no approval, signs the user in. False when the email is in use.
        /// </summary>
        private bool Register(List<QuestionInfo> questions, out bool RegisterAsUserFailed)
        {
            UserInfo NewUser = new UserInfo();
            NewUser.PortalID = PortalId;
            NewUser.Membership.Approved = form.FormTypeRegisterPublic();
            foreach (QuestionInfo qi in questions)
            {
                string answer = qi.control.GetAnswer();
                if (qi.DNNProperty == FormInfo.DNNPropertyUsername) NewUser.Username = answer;
                else if (qi.DNNProperty == FormInfo.DNNPropertyEmail) NewUser.Email = answer;
                else if (qi.DNNProperty == FormInfo.DNNPropertyDisplayName) NewUser.DisplayName = answer;
                else if (qi.DNNProperty == FormInfo.DNNPropertyPassword) NewUser.Membership.Password = answer;
                else if (qi.DNNProperty == FormInfo.DNNPropertyProfileFirstName) NewUser.Profile.FirstName = answer;
                else if (qi.DNNProperty == FormInfo.DNNPropertyProfileLastName) NewUser.Profile.LastName = answer;
            }
            RegisterAsUserFailed = false;
            if (UserController.GetUserByEmail(PortalId, NewUser.Email) != null)
            {
                lblMessage.Text = form.GetStringInfo(StringInfo.idRegisterEmailExists).Text;
                return false;
            }
            if (UserController.CreateUser(ref NewUser) != UserCreateStatus.Success)
            {
                RegisterAsUserFailed = true;
                return true;
            }
            if (NewUser.Membership.Approved)
                UserController.UserLogin(PortalId, NewUser, PortalSettings.PortalName, Request.UserHostAddress, false);
            UserInfo = NewUser;
            if (hook != null)
                hook.UserRegistered(this, form, NewUser);
            return true;
        }

        /// <summary>Mails the stored answers to the form's EmailTo; false when that fails.</summary>
        private bool SendAnswers(int ResultSetId)
        {
            try
            {
                MailMessage mail = new MailMessage();
                mail.To.Add(form.EmailTo);
                mail.Subject = form.GetStringInfo(form.FormIdName, form.FormIdName).Text;
                foreach (ResultInfo ri in fc.GetResultsForResultSetId(ResultSetId))
                    mail.Body += form.GetStringInfo(ri.QuestionIdName, ri.QuestionIdName).Text
                        + (String.IsNullOrEmpty(ri.QuestionOptionIdName) ? "" : " (" + ri.QuestionOptionIdName + ")") + ": " + ri.ResultValue + "\r\n";
                // Mono's SmtpClient takes the host from the configuration but not the delivery method.
                SmtpClient smtp = new SmtpClient();
                SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    smtp.DeliveryMethod = config.DeliveryMethod;
                    smtp.PickupDirectoryLocation = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
                }
                smtp.Send(mail);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
