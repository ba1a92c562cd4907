/*
 * Integer question type. Page_Load builds a text box, fills it from the default value on first
 * load and from a saved result when a form is resumed, and can show the last authorised answer
 * beside it. Validate strips HTML and checks presence, integer format and optional range, then
 * passes its message to QuestionControl.ValidateDependenciesAndReport. Store reports the trimmed
 * text under an empty IdName.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using belmerix.Data.Form;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using Microsoft.ApplicationBlocks.Data;

namespace belmerix.Data.Form
{
    public class Question_Int : QuestionType
    {
        protected TextBox txtInt;

        public Question_Int(QuestionControl _questionControl)
            : base(_questionControl)
        {
            txtInt = new TextBox();
        }

        #region Public Methods

        // Implements Page_Load of the control.
        public override void Page_Load()
        {
            // On postbacks the default is not written again, so it does not overwrite the text the
            // visitor posted.
            if (!qc.Page.IsPostBack)
            {
                // Read in the default value (if any)
                txtInt.Text = qc.GetDefaultValue();
            }
            
            bool AnyLastValues;

            // Read after the default, so a saved answer takes precedence over it.
            string LastValue = qc.form.GetLastResult(qc.question, null, out AnyLastValues);

            // For resume uncompleted form:

            if (AnyLastValues)
            {
                txtInt.Text = LastValue;
            }

            // Example: form 3 and question 12 give the ID "form_3_int_12".
            txtInt.ID = "form_" + qc.form.FormId + "_int_" + qc.question.QuestionId;
            txtInt.EnableViewState = false;

            qc.FocusControl = txtInt;

            if (qc.question.CssClass != null)
            {
                txtInt.CssClass = qc.question.CssClass;
            }
            else
            {
                txtInt.CssClass = "belmerix_Form_Question_Int";
            }

            qc.addQuestionControl(txtInt);

            // Uses the form-wide width unless the question has a columns option.
            txtInt.Columns = qc.form.DefaultBoxColumns;

            if (qc.question.GotColumns)
            {
                txtInt.Columns = qc.question.Cols;
            }

            // Following code is to show the corresponding result for comparison when only the most recent result is displayed

            string LastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, null);

            // Null means there is nothing to compare; an empty string still shows and is marked
            // with " [EMPTY]".
            if (LastAuthorisedValue != null)
            {
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));

                Label lbl = new Label();

                // Checked before the text may be replaced, since "[SAME]" would otherwise hide
                // that it was empty.
                bool LastAuthorisedValueWasEmpty = LastAuthorisedValue.Length == 0;

                lbl.ForeColor = Color.Maroon;

                // Example: previous "5" with box "5" shows a maroon "[SAME]"; previous "5" with
                // box "7" shows a red "5"; previous "" with box "" shows "[SAME] [EMPTY]".
                if (LastAuthorisedValue == txtInt.Text)
                {
                    LastAuthorisedValue = QuestionControl.PreviousSame;
                }
                else
                {
                    lbl.ForeColor = Color.Red;
                }

                if (LastAuthorisedValueWasEmpty)
                {
                    LastAuthorisedValue += QuestionControl.PreviousEmpty;
                }

                lbl.Text = HttpUtility.HtmlEncode(LastAuthorisedValue);

                qc.addQuestionControl(lbl);
            }
        }

        public override bool Enabled
        {
            set
            {
                //no enabled implementation for this type.
            }
        }

        public override void Crystalise()
        {
        }

        public override string GetAnswer()
        {
            if (txtInt == null)
            {
                return null;
            }

            return txtInt.Text.Trim();
        }

        public override void SetAnswer(string answer)
        {
            txtInt.Text = answer;
        }

        public override void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore)
        {
            if (txtInt == null)
            {
                return;
            }

            // The stripped, trimmed text is written back into the box, so a Store after this
            // reports the cleaned value.
            string scrubbed = txtInt.Text = Question_Text.HTML_Stripped(txtInt.Text).Trim();

            bool GotAnyAnswer = (scrubbed.Length > 0);

            string ErrorMessage = null;

            int FormAnswerInt;

            // An empty answer that is not required gives no message here, though a dependency may
            // still add one.
            if (qc.question.Required && !GotAnyAnswer)
            {
                ErrorMessage = qc.form.siAnswerRequired.Text;
            }
            else if (GotAnyAnswer)
            {
                // Whilst might have *some* text here, might not be valid int type
                if (!int.TryParse(scrubbed, out FormAnswerInt))
                {
                    StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerNotAnInteger, StringInfo.idAnswerNotAnIntegerText);
                    ErrorMessage = si.Text;
                }
                else if ((qc.question.GotRangeMin && FormAnswerInt < qc.question.RangeMin) ||
                         (qc.question.GotRangeMax && FormAnswerInt > qc.question.RangeMax))
                {
                    // Example: RangeMin 1 and RangeMax 10 with answer 12 fails. Both bounds go to
                    // the format string even when only one of them is set.
                    StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerOutOfRange, StringInfo.idAnswerOutOfRangeText);
                    ErrorMessage = String.Format(si.Text, qc.question.RangeMin, qc.question.RangeMax);
                }
            }

            // Called even with no message, so the dependency rules run on every validation.
            qc.ValidateDependenciesAndReport(GotAnyAnswer, ErrorMessage, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        /// <summary>
        /// Stores the answer to the database.  This is the default method, and can be overridden.
        /// </summary>
        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            if (txtInt == null)
            {
                return;
            }

            string answer = txtInt.Text.Trim();

            // An empty IdName means this question stores a single value.
            reporter(qc.group, qc.question, "", answer);
        }

#endregion Public Methods

    }

}
