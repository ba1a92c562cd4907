/*
 * Builds the module's form on every request and stores each submission as a result set. Page_Load
 * loads the form, its optional hook control and the group controls, then picks a mode: the
 * signed-in user's own earlier answers, or, in edit mode, a set or user chosen on the query string
 * through OpenForAdministrator. A submit goes through CallSubmit, which crystalises and validates
 * every question, may register an anonymous visitor, stores the answers, mails them and tells the
 * hook. OpenForAdministrator fills ResultUserId and ResultUserName for CallSubmit, and BindAdmin
 * fills NotDeleted for IsDeleted, so each must run earlier in the same request.
 */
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
using DotNetNuke.Services.Mail;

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
        protected Panel pnlAdmin;
        protected Panel pnlModerate;
        protected TextBox txtUserSearch;
        protected CheckBox chkShowDeleted;
        protected TextBox txtAddUser;
        protected Repeater rptResultSets;
        protected Repeater rptModerate;
        protected Label lblNoResultSets;

        /// <summary>
        /// One controller per control instance; Page_Load hands it to the form, so the form and
        /// this view use the same controller.
        /// </summary>
        private FormController fc = new FormController();
        private FormInfo form;
        private FormHookBase hook;
        /// <summary>
        /// Set only by OpenForAdministrator; CallSubmit stores under this user when the mode is
        /// AdminAddEdit or higher.
        /// </summary>
        private int ResultUserId;
        /// <summary>
        /// Set by Register when the registration mail could not be sent; CallSubmit then skips the
        /// thank-you redirect so the mail error can be shown instead.
        /// </summary>
        private bool RegistrationMailFailed;
        /// <summary>
        /// Stays null until OpenForAdministrator finds the chosen user or set, and a null value
        /// there means the choice failed.
        /// </summary>
        private string ResultUserName;
        /// <summary>
        /// Ids of the sets that are not deleted, filled by BindAdmin; IsDeleted reads it, so
        /// BindAdmin must have run in the same request.
        /// </summary>
        private List<int> NotDeleted;

        // Built on every request, postbacks included, so the posted answers find their controls.
        protected void Page_Load(object sender, EventArgs e)
        {
            form = fc.GetForm(ModuleId);
            // With no form, Questions returns an empty list, so OnPreRender and CallSubmit have no
            // questions to touch.
            if (form == null)
            {
                lblMessage.Text = "This module has no form yet: import one.";
                btnSubmit.Visible = false;
                return;
            }
            // The form needs this control and the controller before LoadForm runs.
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

            // Mode is Loaded before the hook and admin steps; the check below switches to UserEdit
            // only if it is still Loaded, so admin modes are left alone.
            form.FormMode = FormInfo.FormModes.Loaded;
            if (!String.IsNullOrEmpty(form.FormHookControl))
            {
                // The hook is added to the control tree before FormLoaded; a false answer hides
                // the form by clearing form and the submit button.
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
            if (form.FormTypeRequiresLoggedOn() && !Request.IsAuthenticated)
            {
                // A form that forces registration is still shown to anonymous visitors, and
                // Register signs them up when they submit.
                if (!form.FormTypeForceRegistration())
                {
                    lblMessage.Text = form.GetStringInfo(StringInfo.idFormNotLoggedIn).Text;
                    form = null;
                    btnSubmit.Visible = false;
                    return;
                }
                lblMessage.Text = form.GetStringInfo(StringInfo.idForceRegistration).Text;
            }

            if (EditMode)
            {
                pnlAdmin.Visible = true;
                // The admin lists are bound only on the first request; the search and command
                // handlers rebind them on postbacks.
                if (!IsPostBack)
                    BindAdmin();
            }
            // The first key present wins, in the order moderate, amend, add; for example
            // "?amend=12" gives "12".
            string AdminChoice = Request.QueryString["moderate"] ?? Request.QueryString["amend"] ?? Request.QueryString["add"];
            // Query-string choices count only in edit mode, and everyone else sees their own last
            // answers.
            if (EditMode && AdminChoice != null)
            {
                if (!OpenForAdministrator(AdminChoice))
                {
                    form = null;
                    btnSubmit.Visible = false;
                    return;
                }
            }
            else
            {
                // A signed-in user's earlier answers are shown to amend.
                form.SetUserInfo(UserInfo);
                form.LoadLastResults(UserId, form.FormTypeRequiresAuthorisation(), false);
            }
            // Earlier answers turn a plain load into UserEdit and show the amend message with its
            // help text as the tooltip.
            if (form.FormMode == FormInfo.FormModes.Loaded && form.LastResults != null)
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
                // A name without the extension gets it, so "Group_Standard" loads
                // "Group_Standard.ascx"; groups are numbered from 1 in list order.
                string name = gi.GroupControlName.EndsWith(".ascx") ? gi.GroupControlName : gi.GroupControlName + ".ascx";
                gi.control = (GroupControl)LoadControl(name);
                gi.control.SetGroup(GroupNo++, form, gi);
                phForm.Controls.Add(gi.control);
            }
            btnSubmit.Text = form.siSubmit.Text;
        }

        /// <summary>
        /// Opens, for an administrator, a set to moderate or amend (its id in "moderate" or "amend"
        /// on the query string), or a new set for a user (the user's id in "add"), answered for
        /// that user. False when there is no such set or user.
        /// </summary>
        private bool OpenForAdministrator(string AdminChoice)
        {
            int id;
            // A value that does not parse leaves id at 0, which then finds no set, or looks up
            // user 0.
            int.TryParse(AdminChoice, out id);
            ResultSetInfo chosen = null;
            // Adding is chosen by the presence of "add" itself, read separately from the key
            // AdminChoice was taken from.
            if (Request.QueryString["add"] != null)
            {
                form.ResultUserInfo = UserController.GetUser(PortalId, id, true);
                if (form.ResultUserInfo != null)
                {
                    ResultUserId = id;
                    ResultUserName = form.ResultUserInfo.Username;
                }
            }
            else if ((chosen = FindResultSet(id)) != null)
            {
                // The set's stored user name is used, so a set stored with an empty name still
                // counts as found, because "" is not null.
                form.ResultUserInfo = UserController.GetUser(PortalId, chosen.UserId, true);
                ResultUserId = chosen.UserId;
                ResultUserName = chosen.UserName;
            }
            if (ResultUserName == null)
            {
                lblMessage.Text = "There is no such result set or user.";
                return false;
            }
            // From here on, the answers are filled in for the chosen user, not for the
            // administrator.
            form.SetUserInfo(form.ResultUserInfo);
            // Moderation loads the user's last results with the authorisation flag set, amending
            // loads the chosen set by its id, and adding loads nothing.
            if (Request.QueryString["moderate"] != null)
            {
                form.FormMode = FormInfo.FormModes.AdminModerateEdit;
                form.LoadLastResults(ResultUserId, true, false);
                if (hook != null)
                    hook.FormModerating(this, form, ResultUserId);
            }
            else if (chosen != null)
            {
                form.FormMode = FormInfo.FormModes.AdminAmendEdit;
                form.LoadLastResults(chosen.ResultsetId);
                if (hook != null)
                    hook.FormAmending(this, form, ResultUserId);
            }
            else
            {
                form.FormMode = FormInfo.FormModes.AdminAddEdit;
                if (hook != null)
                    hook.FormAdding(this, form, ResultUserId);
            }
            // The user name is HTML encoded because the label's text is rendered as markup, for
            // example "AdminAmendEdit: " followed by the encoded name.
            lblMessage.Text = form.FormMode + ": " + Server.HtmlEncode(ResultUserName);
            return true;
        }

        /// <summary>The administrator's lists: the form's result sets, and those waiting for moderation.</summary>
        private void BindAdmin()
        {
            // A blank or all-space search becomes null, so it does not filter.
            string search = txtUserSearch.Text.Trim() == "" ? null : txtUserSearch.Text.Trim();
            List<ResultSetInfo> sets = fc.GetResultSets(form.FormIdName, PortalId, chkShowDeleted.Checked, search);
            // When deleted sets are shown, a second query without them gives the live ids; for
            // example, sets 3, 4 and 5 with 4 deleted give NotDeleted of 3 and 5, so IsDeleted(4)
            // is true.
            NotDeleted = (chkShowDeleted.Checked ? fc.GetResultSets(form.FormIdName, PortalId, false, search) : sets).ConvertAll(rs => rs.ResultsetId);
            rptResultSets.DataSource = sets;
            rptResultSets.DataBind();
            lblNoResultSets.Visible = sets.Count == 0;
            // The moderation list is shown only for forms that need authorisation; otherwise a
            // null source binds an empty list.
            pnlModerate.Visible = form.FormTypeRequiresAuthorisation();
            rptModerate.DataSource = pnlModerate.Visible ? fc.GetResultSetsToModerate(form.FormIdName, PortalId, search) : null;
            rptModerate.DataBind();
        }

        /// <summary>The form's result set of that id, deleted or not, or null.</summary>
        private ResultSetInfo FindResultSet(int ResultSetId)
        {
            // Searches all of the form's sets, deleted ones included, so a deleted set can still
            // be restored or amended.
            return fc.GetResultSets(form.FormIdName, PortalId, true, null).Find(rs => rs.ResultsetId == ResultSetId);
        }

        protected bool IsDeleted(int ResultSetId)
        {
            // Any id missing from NotDeleted, including one from another form, counts as deleted.
            return !NotDeleted.Contains(ResultSetId);
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            BindAdmin();
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            // Drops the current query string and puts the typed text in "add";
            // OpenForAdministrator parses it as a user id, so text that is not a number becomes 0.
            Response.Redirect(Request.RawUrl.Split('?')[0] + "?add=" + Server.UrlEncode(txtAddUser.Text.Trim()));
        }

        /// <summary>Deletes a set (restorably, or for good) when the hook agrees, or restores one.</summary>
        protected void ResultSet_Command(object source, RepeaterCommandEventArgs e)
        {
            // The command argument is the set's id, and int.Parse throws if it is not a number.
            int id = int.Parse(e.CommandArgument.ToString());
            ResultSetInfo rsi = FindResultSet(id);
            // Restoring needs no consent from the hook, and an id that is not one of this form's
            // sets is ignored.
            if (rsi != null && e.CommandName == "Restore")
                fc.SetResultSetDeletedFlag(id, false);
            else if (rsi != null && (hook == null || hook.ResultsDeleted(this, form, rsi.UserId)))
            {
                // "Delete" only flags the set; any other command name deletes it for good, and
                // both wait for the hook's consent when there is a hook.
                if (e.CommandName == "Delete")
                    fc.SetResultSetDeletedFlag(id, true);
                else
                    fc.DeleteResultSet(id);
            }
            BindAdmin();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Runs after the click handlers, so every question control ends up enabled or disabled
            // as form.Enabled says.
            base.OnPreRender(e);
            foreach (QuestionInfo qi in Questions())
                qi.control.Enabled = form.Enabled;
        }

        private List<QuestionInfo> Questions()
        {
            // Questions come out group by group, in order, and validation, storing and
            // registration all follow this order.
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
            // Every control is crystalised before any of them validates.
            List<QuestionInfo> questions = Questions();
            foreach (QuestionInfo qi in questions)
                qi.control.Crystalise();
            // Each question's Validate can clear Validates, add to ErrorList, set FocusId or set
            // DoNotStore, through its ref arguments.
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
            // DoNotStore stops here, before registration or storing, even when every answer is
            // valid.
            if (DoNotStore)
                return;

            bool RegisterAsUserFailed = false;
            // Registration is tried only for a valid submission from an anonymous visitor, on a
            // form that forces it and outside the admin modes; an email already in use stops the
            // submit before anything is stored.
            if (Validates && !Request.IsAuthenticated && form.FormTypeForceRegistration() && form.FormMode < FormInfo.FormModes.AdminAddEdit)
            {
                if (!Register(questions, out RegisterAsUserFailed))
                    return;
            }

            // An administrator answers for the chosen user, and what an administrator stores is authorised.
            bool ForAdministrator = form.FormMode >= FormInfo.FormModes.AdminAddEdit;
            // For example, an administrator amending stores under ResultUserId and ResultUserName,
            // authorised, with action "AdminAmendEdit"; an anonymous visitor has UserId below zero
            // and so an empty name.
            int StoreUserId = ForAdministrator ? ResultUserId : UserId;
            string UserName = ForAdministrator ? ResultUserName : UserId >= 0 ? UserInfo.Username : "";
            bool Authorised = !form.FormTypeRequiresAuthorisation() || ForAdministrator;
            int ResultSetId = fc.AddResultSet(form.FormIdName, PortalId, StoreUserId, UserName, form.DefaultLangCode, Validates, Authorised, Request.UserHostAddress, ForAdministrator ? form.FormMode.ToString() : "Submit");
            // The submit time is stored as one more result, with an empty group and option, in the
            // sortable "s" format.
            fc.AddResult(ResultSetId, "", FormInfo.SubmitTimeQuestionId, "", DateTime.Now.ToString("s"));
            foreach (QuestionInfo qi in questions)
                qi.control.Store((g, q, opt, val) => fc.AddResult(ResultSetId, g.GroupIdName, q.QuestionIdName, opt, val), StoreUserId, UserName);
            // An invalid set stays stored, but it gets no mail, hook call or thanks.
            if (!Validates)
                return;

            // The set is already stored when the mail fails; only the message changes.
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
                rsi.UserId = StoreUserId;
                rsi.UserName = UserName;
                rsi.Validates = Validates;
                rsi.Authorised = Authorised;
                rsi.RegisterAsUserFailed = RegisterAsUserFailed;
                // The results are read back from the store, so the hook sees what was saved,
                // submit time included.
                rsi.Results = fc.GetResultsForResultSetId(ResultSetId);
                hook.FormStored(this, form, rsi);
                // Storing during moderation also tells the hook the set is now authorised.
                if (form.FormMode == FormInfo.FormModes.AdminModerateEdit)
                    hook.FormAuthorised(this, form, rsi);
            }
            if (!RegistrationMailFailed && !String.IsNullOrEmpty(form.ThankYouUrl))
                Response.Redirect(form.ThankYouUrl);
            lblMessage.Text = form.GetStringInfo(RegistrationMailFailed ? StringInfo.idRegisterSendEmailError : StringInfo.idThankYou).Text;
            phForm.Visible = false;
            btnSubmit.Visible = false;
        }

        /// <summary>
        /// Makes a new user of the answers that name the user's properties and, when the form's
        /// registration needs no approval, signs the user in; the user is mailed about the registration.
        /// False when the email is in use.
        /// </summary>
        private bool Register(List<QuestionInfo> questions, out bool RegisterAsUserFailed)
        {
            UserInfo NewUser = new UserInfo();
            NewUser.PortalID = PortalId;
            // Only forms that register in public make an approved user, and only an approved user
            // is signed in below.
            NewUser.Membership.Approved = form.FormTypeRegisterPublic();
            // Answers are matched to user fields by DNNProperty; questions with no property are
            // skipped, and a later question with the same property overwrites an earlier one.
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
            // An email already in use returns false, and CallSubmit then stores nothing.
            if (UserController.GetUserByEmail(PortalId, NewUser.Email) != null)
            {
                lblMessage.Text = form.GetStringInfo(StringInfo.idRegisterEmailExists).Text;
                return false;
            }
            // A failed creation still returns true, so the answers are stored and the hook learns
            // of the failure through RegisterAsUserFailed.
            if (UserController.CreateUser(ref NewUser) != UserCreateStatus.Success)
            {
                RegisterAsUserFailed = true;
                return true;
            }
            // The mail type is private first, then verified, and public otherwise.
            MessageType registration = form.FormTypeRegisterPrivate() ? MessageType.UserRegistrationPrivate
                : form.FormTypeRegisterVerified() ? MessageType.UserRegistrationVerified : MessageType.UserRegistrationPublic;
            // SendMail's result is compared with "": any other text counts as a failed mail.
            RegistrationMailFailed = Mail.SendMail(NewUser, registration, PortalSettings) != "";
            if (NewUser.Membership.Approved)
                UserController.UserLogin(PortalId, NewUser, PortalSettings.PortalName, Request.UserHostAddress, false);
            // For the rest of the request the new user stands in for the anonymous one, whose
            // answers are being stored.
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
                // Each result becomes one line, "text (option): value", with the text looked up by
                // the question's id name; the option part appears only when the result has an
                // option.
                foreach (ResultInfo ri in fc.GetResultsForResultSetId(ResultSetId))
                    mail.Body += form.GetStringInfo(ri.QuestionIdName, ri.QuestionIdName).Text
                        + (String.IsNullOrEmpty(ri.QuestionOptionIdName) ? "" : " (" + ri.QuestionOptionIdName + ")") + ": " + ri.ResultValue + "\r\n";
                // Mono's SmtpClient takes the host from the configuration but not the delivery method.
                SmtpClient smtp = new SmtpClient();
                SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                // Only a pickup-directory delivery is copied from the configuration onto the
                // client; otherwise the client's own settings are used.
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
                // Any exception, from an unusable address to a send error, makes the send count as
                // failed.
                return false;
            }
        }
    }
}
