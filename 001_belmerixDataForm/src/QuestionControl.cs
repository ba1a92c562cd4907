/*
 * Base user control for one form question. SetQuestion stores the form, group and question, builds
 * the control ID and picks a QuestionType object from the lower-cased type name; a session flag
 * can switch that name to a hidden field, and so can a captcha shown to a signed-in visitor
 * outside edit mode. Page_Load, Enabled, Crystalise, Validate, Store and GetAnswer then forward to
 * that object, and they do nothing when no type matched (GetAnswer then returns null). Type
 * objects place their parts through the addQuestionControl delegate and report failures through
 * ValidateDependenciesAndReport, which also applies the question's dependency rules on other
 * answers.
 */
using System;
using System.Net.Mail;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using belmerix.Data.Form;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Linq;

namespace belmerix.Data.Form
{
    public abstract class QuestionControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Shown in place of the previous authorised answer when that answer equals the current
        /// one.
        /// </summary>
        public const string PreviousSame = "[SAME]";
        /// <summary>
        /// Appended to a previous answer that was empty; the leading space keeps it apart, so an
        /// empty previous answer equal to an empty box shows as "[SAME] [EMPTY]".
        /// </summary>
        public const string PreviousEmpty = " [EMPTY]";

        public FormInfo form;
        public GroupInfo group;
        public QuestionInfo question;

        /// <summary>
        /// Container whose direct children FindPartControl searches; only the five-argument
        /// SetQuestion sets it.
        /// </summary>
        private PlaceHolder questionParts;

        /// <summary>
        /// Callback through which this control and its type object place what they render: inputs,
        /// labels, line breaks and error text.
        /// </summary>
        public delegate void AddQuestionControl(Control ctlQuestionOption);
        /// <summary>
        /// Receives each stored value; Question_Int passes an empty IdName because it stores a
        /// single value per question.
        /// </summary>
        public delegate void ReportValue(GroupInfo group, QuestionInfo question, string IdName, string val);

        public AddQuestionControl addQuestionControl;

        //Question Type Implementation
        public QuestionType QuestionTypeClass;

        /// <summary>
        /// The type object sets this to its input; ValidateDependenciesAndReport uses its ClientID
        /// as the focus target.
        /// </summary>
        public Control FocusControl;

        public abstract void SetQuestion(FormInfo _form, GroupInfo _group, QuestionInfo _question);

        /// <summary>
        /// Must run before Page_Load, because Page_Load and every forwarding member read the fields
        /// and QuestionTypeClass set here.
        /// </summary>
        public void SetQuestion(FormInfo _form, GroupInfo _group, QuestionInfo _question, PlaceHolder _questionParts, AddQuestionControl _addQuestionControl)
        {
            form = _form;
            group = _group;
            question = _question;
            questionParts = _questionParts;
            addQuestionControl = _addQuestionControl;

            // Example: form 3, group 7, question 12 gives the ID "Question_3_7_12".
            this.ID = "Question_" + form.FormId + "_" + group.GroupId + "_" + question.QuestionId;

            // Typechange "hiddenfield" automatically if Session key is present and matches question name.
            // In case of 'captcha', forces auto-formfill for all registered users.

            string qtyp = question.QuestionTypeName = question.QuestionTypeName.ToLower();

            // The lower-cased name was also written back into the question, so later readers of
            // QuestionTypeName see lower case; makehidden gathers the two reasons to swap to a
            // hidden field.
            bool makehidden = false;

            // The session key is the question's IdName; a value that is not a string reads as null
            // here and is ignored.
            string hidesess = Session[question.QuestionIdName] as string;

            if (!String.IsNullOrEmpty(hidesess))
            {
                // Lower-casing makes "Hidden" or "HIDDEN" match CommandHidden as well.
                hidesess = hidesess.ToLower();

                if (hidesess == QuestionInfo.CommandHidden && !form.moduleControl.EditMode)
                {
                    makehidden = true;
                }
            }

            // Only signed-in visitors outside edit mode get the swap; anonymous visitors still see
            // the captcha.
            if (qtyp == "captcha" && form.moduleControl.Request.IsAuthenticated && !form.moduleControl.EditMode)
            {
                makehidden = true;
            }

            if (makehidden)
            {
                qtyp = "hiddenfield";
            }

            // Parse the question type into an implementation class.	
            if (qtyp == "int")
            {
                // Names are matched exactly after lower-casing; a name not listed here leaves
                // QuestionTypeClass null.
                QuestionTypeClass = new Question_Int(this);
            }
            else if (qtyp == "currency")
            {
                QuestionTypeClass = new Question_Currency(this);
            }
            else if (qtyp == "checkbox" || qtyp == "radiobutton" || qtyp == "checkboxes" || qtyp == "radiobuttons")
            {
                QuestionTypeClass = new Question_Selector(this);
            }
            else if (qtyp == "text" || qtyp == "multilinetext" || qtyp == "email")
            {
                QuestionTypeClass = new Question_Text(this);
            }
            else if (qtyp == "country")
            {
                QuestionTypeClass = new Question_Country(this);
            }
            else if (qtyp == "file" || qtyp == "image")
            {
                QuestionTypeClass = new Question_File(this);
            }
            else if (qtyp == "captcha")
            {
                QuestionTypeClass = new Question_Captcha(this);
            }
            else if (qtyp == "button")
            {
                QuestionTypeClass = new Question_Button(this);
            }
            else if (qtyp == "hiddenfield")
            {
                // Also reached through the two swaps above, whatever the question's stored type
                // was.
                QuestionTypeClass = new Question_HiddenField(this);
            }
            else if (qtyp == "control")
            {
                QuestionTypeClass = new Question_UserControl(this);
            }
        }

        /// <summary>
        /// Returns DefaultValue unchanged unless it starts with "=". Exact, case-sensitive keywords
        /// such as "=UserInfo.Email" are then read from the current user. Any other "=" value, or
        /// one met with no user or no profile, is returned as written, "=" included.
        /// </summary>
        public String GetDefaultValue()
        {
            string defaultval = question.DefaultValue;

            // Substring is reached only for a non-empty value, so the first character always
            // exists.
            if (String.IsNullOrEmpty(defaultval) || defaultval.Substring(0, 1) != "=")
            {
                return defaultval;
            }

            // only read this stuff if needed. MOST will be constants.

            UserInfo ui = form.moduleControl.UserInfo;

            if (ui != null)
            {
                if (defaultval == "=UserInfo.Email")
                {
                    return ui.Email;
                }

                if (defaultval == "=UserInfo.DisplayName")
                {
                    return ui.DisplayName;
                }

                if (ui.Profile != null)
                {
                    if (defaultval == "=UserInfo.Profile.FirstName")
                    {
                        return ui.Profile.FirstName;
                    }

                    if (defaultval == "=UserInfo.Profile.LastName")
                    {
                        return ui.Profile.LastName;
                    }

                    if (defaultval == "=UserInfo.Profile.Unit")
                    {
                        return ui.Profile.Unit;
                    }

                    if (defaultval == "=UserInfo.Profile.Street")
                    {
                        return ui.Profile.Street;
                    }

                    if (defaultval == "=UserInfo.Profile.City")
                    {
                        return ui.Profile.City;
                    }

                    if (defaultval == "=UserInfo.Profile.PostalCode")
                    {
                        return ui.Profile.PostalCode;
                    }

                    if (defaultval == "=UserInfo.Profile.Region")
                    {
                        return ui.Profile.Region;
                    }

                    if (defaultval == "=UserInfo.Profile.Country")
                    {
                        return ui.Profile.Country;
                    }
                }
            }

            // if a special keyword not OK above, just pass it through
            return defaultval;
        }

        /// <summary>
        /// DisplayStyle must be non-null here. "vert", or any value starting with "lf" such as
        /// "lfleft", adds a line break before the type object adds its own controls.
        /// </summary>
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            string displaystyle = question.DisplayStyle;

            bool makeverticalonly = displaystyle == "vert";

            if (displaystyle.StartsWith("lf"))
            {
                displaystyle = displaystyle.Substring(2);
                makeverticalonly = true;
            }

            if (makeverticalonly)
            {
                addQuestionControl(new LiteralControl("<br />"));
            }

            // Delegate to type class:
            if (QuestionTypeClass != null)
            {
                QuestionTypeClass.Page_Load();
            }
        }

        #region Public Methods

        /// <summary>
        /// Write-only, and forwarded to the type object, which may ignore it, as Question_Int does.
        /// </summary>
        public bool Enabled
        {
            set
            {
                if (QuestionTypeClass != null)
                {
                    QuestionTypeClass.Enabled = value;
                }
            }
        }

        public void Crystalise()
        {
            if (QuestionTypeClass != null)
            {
                QuestionTypeClass.Crystalise();
            }
        }

        /// <summary>
        /// The ref arguments carry results across the questions of one pass. In
        /// ValidateDependenciesAndReport, Validates is only ever set to false, errors are appended,
        /// and the focus ID is kept from the first failure.
        /// </summary>
        public void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore)
        {
            if (QuestionTypeClass != null)
            {
                QuestionTypeClass.Validate(DoingSubmitValidate, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId, ref DoNotStore);
            }
        }

		/// <summary>
		/// A type's Validate calls this with its own message (or null) and whether anything was
		/// entered. Each "req" dependency whose condition holds on the other answer makes an empty
		/// answer fail with the required text, replacing any message passed in. A message is never
		/// cleared here. When a message remains, the question is marked invalid, shows the error
		/// inline and adds an item to the list.
		/// </summary>
		public void ValidateDependenciesAndReport(bool GotAnyAnswer, String ErrorMessage, ref bool Validates, ref String CompleteErrorList, ref String ControlToGetFocusId)
		{
			// Checking of dependencies of this question: specially if empty field is valid if dependents are not filled
			foreach (QuestionDependInfo depends in question.depends)
			{
				// A null answer from the other question makes both "=" and "!=" false, so that
				// dependency cannot make this answer required.
				string dependsAnswer = form.GetAnswer(depends.DependsOnQuestionIdName);
			
				// An operator other than "=" or "!=" leaves this false.
				bool OtherAnswerIs = false;

				if (depends.ComparisonOperator == "=")
				{
					// "=" means the other answer is the value or holds it as one of its parts: "1,12"
					// matches "12", not "2". A null ComparisonValue would throw.
					if (dependsAnswer != null && AnswerHolds(dependsAnswer, depends.ComparisonValue))
					{
						OtherAnswerIs = true;
					}
				}
				else if (depends.ComparisonOperator == "!=")
				{
					if (dependsAnswer != null && !AnswerHolds(dependsAnswer, depends.ComparisonValue))
					{
						OtherAnswerIs = true;
					}
				}

				// Only "req" dependencies act; other comparison types are read but change nothing.
				if (depends.ComparisonType == "req")
				{
					if (OtherAnswerIs && !GotAnyAnswer)
					{
                        StringInfo si = form.siAnswerRequired;
                        ErrorMessage = si.Text;
                    }
                }
			}

			// error messages shown if validation fails
			if (ErrorMessage != null)
			{
                Validates = false;

                // Only the first failing question in a pass sets the focus; later ones find the ID
                // already set.
                if (ControlToGetFocusId == null && FocusControl != null)
                {
                    ControlToGetFocusId = FocusControl.ClientID;
                }

                // The question's label string, found by its IdName, names the question in the
                // summary list.
                StringInfo si = form.GetStringInfo(question.QuestionIdName);

                LiteralControl litError = new LiteralControl("<br /> <span class='belmerix_Form_Validation'>" + ErrorMessage + "</span>");

                addQuestionControl(litError);

                // Example: label "Age" with "Answer required" gives "<li>Age <i>Answer
                // required</i></li>". ErrorMessage is a by-value parameter, so the caller never
                // sees this rewrite.
                ErrorMessage = "<li>" + si.Text + " <i>" + ErrorMessage + "</i></li>";
				CompleteErrorList += ErrorMessage;
			}
		}

        /// <summary>
        /// True when the answer is the value, or one of its parts: countries are joined with commas,
        /// ticked boxes with spaces.
        /// </summary>
        private static bool AnswerHolds(string Answer, string Value)
        {
            // Trim applies only to the whole-answer test. Example: "a, b" split on commas gives
            // "a" and " b", which misses "b", but the space split gives "a," and "b", which
            // matches.
            return Answer.Trim() == Value || Array.IndexOf(Answer.Split(','), Value) != -1 || Array.IndexOf(Answer.Split(' '), Value) != -1;
        }

        /// <summary>
        /// Stores the answer by delegating to the question type.
        /// </summary>
        public void Store(ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            // Delegate to type class:
            if (QuestionTypeClass != null)
            {
                QuestionTypeClass.Store(reporter, StoreUserId, StoreUserName);
            }
        }

        /// <summary>
        /// Searches only the direct children of questionParts by ID, without recursing, and returns
        /// null when none matches.
        /// </summary>
        public Control FindPartControl(String id)
        {
            foreach (Control part in questionParts.Controls)
            {
                if (part.ID == id)
                {
                    return part;
                }
            }

            return null;
        }

        /// <summary>
        /// Null when no type matched; otherwise whatever the type object returns, such as the
        /// trimmed text from Question_Int.
        /// </summary>
        public string GetAnswer()
        {
            if (QuestionTypeClass != null)
            {
                return QuestionTypeClass.GetAnswer();
            }
            else
            {
                return null;
            }
        }

        #endregion Public Methods
    }
}
