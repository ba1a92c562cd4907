/*
 * Text question type used for single-line, multi-line, email, username and password answers,
 * chosen by QuestionTypeName and DNNProperty. Page_Load builds and prefills the box and can show
 * the last authorised value. Validate checks in turn that a required answer is given, for HTML,
 * the length, then username characters or email shape. HTML_Clean and HTML_Stripped are static
 * helpers that the currency type also calls. Store reports the trimmed text.
 */
using System;
using System.Text.RegularExpressions;
using DotNetNuke;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using com.belmerix.findinsite;

namespace belmerix.Data.Form
{
    public class Question_Text : QuestionType
    {
        TextBox txtText = new TextBox();
        bool isUsername;
        bool isEmail;
        public Question_Text(QuestionControl _questionControl)
            : base(_questionControl)
        {
        }
        public override void Page_Load()
        {
            if (!qc.Page.IsPostBack)
            {
                txtText.Text = qc.GetDefaultValue();
            }
            bool AnyLastValues;
            string LastValue = qc.form.GetLastResult(qc.question, null, out AnyLastValues);
            if (AnyLastValues)
            {
                txtText.Text = LastValue;
            }

            // These flags are kept for the Enabled setter, and a username question is always made
            // required.
            isUsername = (qc.question.DNNProperty != null &&
                (qc.question.DNNProperty == FormInfo.DNNPropertyUsername));
            isEmail = (qc.question.DNNProperty != null &&
                (qc.question.DNNProperty == FormInfo.DNNPropertyEmail));
            if (isUsername)
            {
                qc.question.Required = true;
            }
            bool isPassword = (qc.question.DNNProperty != null &&
                (qc.question.DNNProperty == FormInfo.DNNPropertyPassword));
            if (isPassword)
            {
                // Password boxes are never prefilled from the user, since GetDNNProperty returns
                // "" for the password property.
                txtText.TextMode = TextBoxMode.Password;
            }

            txtText.ID = "form_" + qc.form.FormId + "_text_" + qc.question.QuestionId;
            txtText.EnableViewState = false;

            qc.FocusControl = txtText;

            if (qc.question.CssClass != null)
            {
                txtText.CssClass = qc.question.CssClass;
            }
            else
            {
                txtText.CssClass = "belmerix_Form_Question_Text";
            }

            qc.addQuestionControl(txtText);

            // columns
            txtText.Columns = qc.form.DefaultBoxColumns;
            if (qc.question.GotColumns)
            {
                txtText.Columns = qc.question.Cols;
            }

            // multilinetext
            if (qc.question.QuestionTypeName == "multilinetext")
            {
                if (qc.question.CssClass == null)
                {
                    txtText.CssClass = "belmerix_Form_Question_MultiLineText";
                }

                txtText.TextMode = TextBoxMode.MultiLine;
                txtText.Rows = qc.form.DefaultBoxRows;
                if (qc.question.GotRows)
                {
                    txtText.Rows = qc.question.Rows;
                }
            }
            else if (qc.question.QuestionTypeName == "email")
            {
                // Turning HTML_OK off here means Validate always runs the HTML check on email
                // answers, whatever the question was configured with.
                qc.question.HTML_OK = false; // prevent HTML in email question type
                if (qc.question.CssClass == null)
                {
                    txtText.CssClass = "belmerix_Form_Question_Email";
                }
            }
            // maxlength
            if (qc.question.GotRangeMax)
            {
                // RangeMax caps typing in the browser, and Validate also reads it as the longest
                // allowed length.
                txtText.MaxLength = qc.question.RangeMax;
            }

            // last authorised value, never shown for a password
            string LastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, null);
            if (LastAuthorisedValue != null && !isPassword)
            {
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));
                Label lblLastAuthorised = new Label();
                bool empty = (LastAuthorisedValue.Length == 0);
                lblLastAuthorised.ForeColor = Color.Maroon;
                if (LastAuthorisedValue == txtText.Text)
                {
                    LastAuthorisedValue = QuestionControl.PreviousSame;
                }
                else
                {
                    lblLastAuthorised.ForeColor = Color.Red;
                }
                if (empty)
                {
                    LastAuthorisedValue += QuestionControl.PreviousEmpty;
                }
                lblLastAuthorised.Text = System.Web.HttpUtility.HtmlEncode(LastAuthorisedValue);
                qc.addQuestionControl(lblLastAuthorised);
            }

        }

        public override bool Enabled
        {
            set
            {
                // The value passed is ignored: the setter only ever disables the box, and only for
                // a logged-on user's username or email field.
                if (qc.Request.IsAuthenticated)
                {
                    if (isUsername || isEmail)
                    {
                        txtText.Enabled = false;
                    }
                }
            }
        }
        public override void Crystalise() { }
        public override string GetAnswer()
        {
            if (txtText == null)
            {
                return null;
            }
            return txtText.Text.Trim();
        }
        public override void SetAnswer(string answer)
        {
            txtText.Text = answer;
        }
        public override void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore)
        {
            if (txtText == null)
            {
                return;
            }
            string answer = txtText.Text.Trim();
            bool IsAnswered = (answer.Length > 0);
            string QuestionErrors = null;
            if (qc.question.Required && !IsAnswered)
            {
                QuestionErrors = qc.form.siAnswerRequired.Text;
            }
            else if (IsAnswered)
            {
                // check for HTML
                if (!qc.question.HTML_OK)
                {
                    // When tags were removed, the box receives the stripped text, but the length
                    // checks below still measure the original answer.
                    string TestForHTML = HTML_Clean(answer);
                    if (TestForHTML != null)
                    {
                        var SiHtmlFail = qc.form.GetStringInfo(StringInfo.idAnswerHTMLFail, StringInfo.idAnswerHTMLFailText, null);
                        QuestionErrors = SiHtmlFail.Text;
                        txtText.Text = TestForHTML.Trim();
                    }
                }
                // range checks
                if ((qc.question.GotRangeMin && answer.Length < qc.question.RangeMin) || (qc.question.GotRangeMax && answer.Length > qc.question.RangeMax))
                {
                    StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerBadLength, StringInfo.idAnswerBadLengthText, null);
                    QuestionErrors = String.Format(si.Text,
                        qc.question.RangeMin, qc.question.RangeMax);
                    // no further checks
                }
                else if (isUsername && !qc.Request.IsAuthenticated)
                {
                    // check for text only
                    Regex r = new Regex(@"[^a-zA-Z0-9_-]");
                    if (r.IsMatch(answer))
                    {
                        StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerBadUsername, StringInfo.idAnswerBadUsernameText, null);
                        QuestionErrors = si.Text;
                    }
                }
                else if (qc.question.QuestionTypeName == "email")
                {
                    // Regular expression from http://regexlib.com/REDetails.aspx?regexp_id=41
                    // our new RE includes ' and + characters for valid email addresses
                    Regex r = new Regex(@"^[a-zA-Z0-9._%-+']+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,4}$");
                    if (!r.IsMatch(answer))
                    {
                        StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerBadEmail, StringInfo.idAnswerBadEmailText, null);
                        QuestionErrors = si.Text;
                    }
                }
            }
            qc.ValidateDependenciesAndReport(IsAnswered, QuestionErrors, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            if (txtText == null)
            {
                return;
            }
            string answer = txtText.Text.Trim();
            // An empty option id is reported with the trimmed box text.
            reporter(qc.group, qc.question, "", answer);
        }

        /// <summary>
        /// The first '&lt;' up to the next '&gt;' is cut out repeatedly, and a '&lt;' with no later
        /// '&gt;' ends the loop. Example: "a&lt;b&gt;c&lt;/b&gt;" gives "ac". The remaining text
        /// then goes to IsDangerousString; a hit returns "" even when no tags were found. Otherwise
        /// the result is null when nothing was removed, or the stripped text.
        /// </summary>
        public static string HTML_Clean(string src)
        {
            // remove HTML
            bool HTML_Found = false;
            while (true)
            {
                int indexStart = src.IndexOf('<');
                if (indexStart == -1)
                    break;
                int indexEnd = src.IndexOf('>', indexStart);
                if (indexEnd == -1)
                    break;
                src = src.Substring(0, indexStart) + src.Substring(indexEnd + 1);
                HTML_Found = true;
            }
            // CrossSiteScriptingValidation is from the second respondent at
            // http://stackoverflow.com/questions/1725082/prevent-cross-site-scripting-xss-with-asp-net 
            int StringToFindIndex = -1;
            if (CrossSiteScriptingValidation.IsDangerousString(src, out StringToFindIndex))
            {
                return "";
            }
            if (!HTML_Found)
                return null;
            return src;
        }

        public static string HTML_Stripped(string src)
        {
            // A null from HTML_Clean means no change, so the original text is returned.
            string HTML_Checked = HTML_Clean(src);
            if (HTML_Checked != null)
                return HTML_Checked;
            return src;
        }
    }
}
