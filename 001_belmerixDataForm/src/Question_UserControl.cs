/*
 * Question type that loads a user control from the path in the ControlFilename option, gives it
 * the QuestionControl and forwards each type call to it. Errors collect in a literal placed first
 * among the question's parts. Page_Load also shows the last authorised answer, compared with the
 * hosted control's current answer.
 */
using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.ApplicationBlocks.Data;
using belmerix.Data.Form;

namespace belmerix.Data.Form
{
    /// <summary>
    /// Hosts a user control named by the ControlFilename option. Every call but Store is wrapped so
    /// that a failure is shown on the page as text, not thrown; a failing Store is thrown on, so that
    /// the answers are not taken as stored.
    /// </summary>
    public class Question_UserControl : QuestionType
    {
        /// <summary>
        /// Stays null when loading failed before assignment; every other call then does nothing and
        /// GetAnswer returns null.
        /// </summary>
        private QuestionUserControlBase UserControl;

        /// <summary>
        /// One literal per question; each failure appends to it, so several errors in one request
        /// all show.
        /// </summary>
        Literal litErrorMessage = new Literal();

        public Question_UserControl(QuestionControl _questionControl)
            : base(_questionControl)
        {
        }

        public override void Page_Load()
        {
            try
            {
                // Added before anything can fail, so the error text has a place on the page even
                // when loading fails.
                qc.addQuestionControl(litErrorMessage);

                if (!String.IsNullOrEmpty(qc.question.ControlFilename))
                {
                    // If the loaded control does not derive from QuestionUserControlBase, the cast
                    // throws, and the catch below reports it.
                    UserControl = (QuestionUserControlBase)qc.form.moduleControl.LoadControl(qc.question.ControlFilename);
                }

                if (UserControl == null)
                {
                    // Caught below and shown as text instead of stopping the page.
                    throw new Exception("No control defined.  Set question option ControlFilename.");
                }

                // Set before Page_Loading so the hosted control can reach the form and question
                // from its own load code.
                UserControl.qc = qc;

                // The placeholder, not the hosted control, becomes the direct child that
                // FindPartControl would search.
                PlaceHolder ph = new PlaceHolder();
                ph.Controls.Add(UserControl);

                qc.addQuestionControl(ph);

                UserControl.Page_Loading();

                string PreviousAnswer = qc.form.GetLastResultAuthorised(qc.question, null);

                if (PreviousAnswer != null)
                {
                    qc.addQuestionControl(new LiteralControl("<br />Previously: "));

                    Label lbl = new Label();

                    bool PreviousAnswerWasEmpty = PreviousAnswer.Length == 0;

                    lbl.ForeColor = Color.Maroon;

                    // Uses the same display rules as Question_Int, with the hosted control's
                    // current answer as the comparison.
                    if (PreviousAnswer == UserControl.GetAnswer())
                    {
                        PreviousAnswer = QuestionControl.PreviousSame;
                    }
                    else
                    {
                        lbl.ForeColor = Color.Red;
                    }

                    if (PreviousAnswerWasEmpty)
                    {
                        PreviousAnswer += QuestionControl.PreviousEmpty;
                    }

                    lbl.Text = HttpUtility.HtmlEncode(PreviousAnswer);

                    qc.addQuestionControl(lbl);
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("Page_Load", e);
            }
        }

        public override bool Enabled
        {
            set
            {
                try
                {
                    if (UserControl != null)
                    {
                        UserControl.Enabled = value;
                    }
                }
                catch (Exception e)
                {
                    litErrorMessage.Text += FormatException("Enabled", e);
                }
            }
        }

        public override void Crystalise()
        {
            try
            {
                if (UserControl != null)
                {
                    UserControl.Crystalise();
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("Crystalise", e);
            }
        }

        public override string GetAnswer()
        {
            try
            {
                if (UserControl != null)
                {
                    return UserControl.GetAnswer();
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("GetAnswer", e);
            }

            return null;
        }

        public override void SetAnswer(string answer)
        {
            try
            {
                if (UserControl != null)
                {
                    UserControl.SetAnswer(answer);
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("SetAnswer", e);
            }
        }

        public override void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore)
        {
            try
            {
                if (UserControl != null)
                {
                    UserControl.Validate(DoingSubmitValidate, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId, ref DoNotStore);
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("Validate", e);
            }
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            try
            {
                if (UserControl != null)
                {
                    UserControl.Store(reporter, StoreUserId, StoreUserName);
                }
            }
            catch (Exception e)
            {
                litErrorMessage.Text += FormatException("Store", e);
                throw;
            }
        }

        private string FormatException(string MethodName, Exception e)
        {
            // The message goes into the HTML encoded; the stack trace goes to the exception log.
            DotNetNuke.Services.Exceptions.Exceptions.LogException(e);
            // Example: a Store failure with message "x<y" gives a red "Control.Store: x&lt;y" line
            // followed by a break.
            return "<span style='color:red;'>Control.<b>" + MethodName + ":</b> " + HttpUtility.HtmlEncode(e.Message) + "</span><br />";
        }

    }

}
