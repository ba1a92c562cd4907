/*
 * Renders a form question either as radio buttons, for type names "radiobutton" or "radiobuttons",
 * or otherwise as check boxes, with one control per option and a text box beside each specify
 * option. Page_Load creates the controls with IDs built from baseSel_ID and each option's id name.
 * It restores defaults and stored answers and adds a "Previously:" note comparing what is ticked
 * with the last authorised answer. GetAnswer, Validate and Store rebuild the same IDs and find the
 * controls through FindPartControl, so they rely on baseSel_ID and IsRadioButtons being set by
 * Page_Load. Store reports each ticked option and, for check boxes, a comma-joined total.
 */
using System;

namespace belmerix.Data.Form
{
    public class Question_Selector : QuestionType
    {
        /// <summary>
        /// Prefix for every control ID. For example, FormId 3 and QuestionId 12 give
        /// "form_3_sel_12", so option "a" becomes "form_3_sel_12_a" and its text box
        /// "form_3_sel_12_specify_a".
        /// </summary>
        string baseSel_ID;
        /// <summary>
        /// Decided once in Page_Load; GetAnswer, Validate and Store each pick their branch from it.
        /// </summary>
        bool IsRadioButtons;
        char[] CommaSeparators = new char[] { ',' };

        public Question_Selector(QuestionControl _questionControl) : base(_questionControl) { }

        public override void Page_Load()
        {
            baseSel_ID = "form_" + qc.form.FormId + "_sel_" + qc.question.QuestionId;
            // checkedValues collects the texts ticked now and whatWasThere those of the last
            // authorised answer. Both are joined with ", " in option order so they can be compared
            // as whole strings.
            string checkedValues = "";
            string whatWasThere = "";
            bool ValueEntered = false;     // This could be false because there was nothing loaded in the first place ...
            // Matched exactly and case-sensitively, so any other type name, such as "checkbox",
            // takes the check-box branch.
            IsRadioButtons = qc.question.QuestionTypeName == "radiobutton" || qc.question.QuestionTypeName == "radiobuttons";
            if(IsRadioButtons) {
                foreach (QuestionOptionInfo qo in qc.question.options) {
                    System.Web.UI.WebControls.RadioButton rb = new System.Web.UI.WebControls.RadioButton();
                    rb.ID = baseSel_ID + "_" + qo.QuestionOptionIdName;
                    rb.EnableViewState = false;
                    // The first option's control becomes the question's focus control.
                    if (qc.FocusControl == null) { qc.FocusControl = rb; }
                    // All buttons of one question share the question's id name as their group, so
                    // the browser lets only one be checked.
                    rb.GroupName = qc.question.QuestionIdName;
                    StringInfo si = qc.form.GetStringInfo(qo.QuestionOptionIdName);
                    rb.Text = si.Text;
                    rb.Attributes["value"] = qo.QuestionOptionIdName;
                    // Configured default ticks apply only on the first request, not on postback.
                    if (!qc.Page.IsPostBack && qo.Checked) { rb.Checked = true; }
                    // Has the question been answered before?
                    string lastValue = qc.form.GetLastResult(qc.question, qo.QuestionOptionIdName, out bool gotIt);
                    // A stored result overrides the default, and matches only when it equals the
                    // displayed option text, so renaming the option's string stops earlier answers
                    // from restoring; a specify option stored its typed text, so any value checks it.
                    if (gotIt) { rb.Checked = qo.Specify ? lastValue != null : lastValue == rb.Text;  }
                    if (qc.question.CssClass != null) { rb.CssClass = qc.question.CssClass; } else { rb.CssClass = "belmerix_Form_Question_Selector"; }
                    qc.addQuestionControl(rb);
                    // A specify option adds its stored text. For example, "Red" plus a ticked
                    // "Other" with stored "teal" give "Red, Other-teal".
                    if (rb.Checked) {
                        if (checkedValues.Length > 0) { checkedValues += ", "; }
                        checkedValues += rb.Text;
                        if (qo.Specify) { checkedValues += "-" + lastValue; }
                    }
                    // Null means this option has no authorised value. An empty value still sets
                    // ValueEntered, so the note appears, but it adds no text.
                    string lastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, qo.QuestionOptionIdName);
                    if (lastAuthorisedValue != null) {
                        ValueEntered = true;
                        if (lastAuthorisedValue.Length > 0) {
                            if (whatWasThere.Length > 0) { whatWasThere += ", "; }
                            whatWasThere += rb.Text;
                            if (qo.Specify) { whatWasThere += "-" + lastAuthorisedValue; }
                        }
                    }
                    // The box is pre-filled with this option's stored text. On change, it passes
                    // itself and the option control's ClientID to the client function
                    // CheckSelectorSpecify.
                    if (qo.Specify) {
                        qc.addQuestionControl(new System.Web.UI.LiteralControl(" "));
                        System.Web.UI.WebControls.TextBox tb = new System.Web.UI.WebControls.TextBox();
                        tb.Text = lastValue;
                        tb.ID = baseSel_ID + "_specify_" + qo.QuestionOptionIdName;
                        tb.EnableViewState = false;
                        tb.Columns = qc.form.DefaultBoxColumns;
                        tb.Attributes["onchange"] = "CheckSelectorSpecify( this," + rb.ClientID + ");";
                        if (qc.question.CssClass != null) { tb.CssClass = qc.question.CssClass; } else { tb.CssClass = "belmerix_Form_Question_Selector_Specify"; }
                        qc.addQuestionControl(tb);
                    }
                    // "vert" puts each option on its own line.
                    if (qc.question.DisplayStyle == "vert") { qc.addQuestionControl(new System.Web.UI.LiteralControl("<br />")); }
                }
            } else  {
                foreach (QuestionOptionInfo qo in qc.question.options) {
                    System.Web.UI.WebControls.CheckBox cb = new System.Web.UI.WebControls.CheckBox();
                    cb.ID = baseSel_ID + "_" + qo.QuestionOptionIdName;
                    cb.EnableViewState = false;
                    if (qc.FocusControl == null) { qc.FocusControl = cb; }
                    if (!qc.Page.IsPostBack) { cb.Checked = qo.Checked; }
                    StringInfo si = qc.form.GetStringInfo(qo.QuestionOptionIdName);
                    cb.Text = si.Text;
                    if (qc.question.CssClass != null) { cb.CssClass = qc.question.CssClass; } else { cb.CssClass = "belmerix_Form_Question_Selector"; }
                    qc.addQuestionControl(cb);
                    string lastValue = qc.form.GetLastResult(qc.question, qo.QuestionOptionIdName, out bool gotIt);
                    // Has the question been answered before?
                    if (gotIt && lastValue != null) {
                        // Stored tick-box answers are comma separated; each part is trimmed and
                        // compared with the option text, so an option text containing a comma can
                        // never match. A specify option stored its typed text, so any value ticks it.
                        string[] vals = lastValue.Split(CommaSeparators);
                        // Unlike the radio branch, a stored result only ever adds ticks here, so a
                        // default tick stays even when the stored answer lacks it. For example,
                        // stored "Red, Blue" splits into "Red" and " Blue", and a box with text
                        // "Blue" matches after trimming.
                        foreach (string s in vals) {
                            if (qo.Specify || s.Trim() == cb.Text) { cb.Checked = true; }
                        }
                    }
                    if (cb.Checked) {
                        if (checkedValues.Length > 0) { checkedValues += ", "; }
                        checkedValues += cb.Text;
                        // With no stored result lastValue is null, so a ticked specify option adds
                        // just its text and a dash, e.g. "Other-".
                        if (qo.Specify) { checkedValues += "-" + lastValue; }
                    }
                    string lastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, qo.QuestionOptionIdName);
                    if (lastAuthorisedValue != null) {
                        ValueEntered = true;
                        if (lastAuthorisedValue.Length > 0) {
                            if (whatWasThere.Length > 0) { whatWasThere += ", "; }
                            whatWasThere += cb.Text;
                            if (qo.Specify) { whatWasThere += "-" + lastAuthorisedValue; }
                        }
                    }
                    // The same specify box as in the radio branch, tied to the check box instead.
                    if (qo.Specify) {
                        qc.addQuestionControl(new System.Web.UI.LiteralControl(" "));
                        System.Web.UI.WebControls.TextBox tb = new System.Web.UI.WebControls.TextBox();
                        tb.Text = lastValue;
                        tb.ID = baseSel_ID + "_specify_" + qo.QuestionOptionIdName;
                        tb.EnableViewState = false;
                        tb.Columns = qc.form.DefaultBoxColumns;
                        tb.Attributes["onchange"] = "CheckSelectorSpecify( this," + cb.ClientID + ");";
                        if (qc.question.CssClass != null) { tb.CssClass = qc.question.CssClass; } else { tb.CssClass = "belmerix_Form_Question_Selector_Specify"; }
                        qc.addQuestionControl(tb);
                    }
                    if (qc.question.DisplayStyle == "vert") { qc.addQuestionControl(new System.Web.UI.LiteralControl("<br />")); }
                }
            }
            // The note appears when any option had an authorised value. Equal strings show the
            // PreviousSame marker in maroon; otherwise the old list is shown in red, with
            // PreviousEmpty appended if every authorised value was empty.
            if(ValueEntered) {
                qc.addQuestionControl(new System.Web.UI.LiteralControl("<br />Previously: "));
                System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
                var MissingAnswer = whatWasThere.Length == 0;    // Originally, was this missing?
                lc.ForeColor = System.Drawing.Color.Maroon;
                if (checkedValues == whatWasThere) { whatWasThere = QuestionControl.PreviousSame; }
                else { lc.ForeColor = System.Drawing.Color.Red; }
                if (MissingAnswer) { whatWasThere += QuestionControl.PreviousEmpty; }
                lc.Text = System.Web.HttpUtility.HtmlEncode(whatWasThere);
                qc.addQuestionControl(lc);
            }
        }

        /// <summary>
        /// Setting Enabled has no effect here.
        /// </summary>
        public override bool Enabled { set { } }

        public override void Crystalise() {
        }

        /// <summary>
        /// Radio mode returns the id name of the first checked option, or for a specify option its
        /// text with HTML stripped, and null when none is checked. A specify option whose box is
        /// missing falls back to the id name.
        /// </summary>
        public override string GetAnswer() {
            if (IsRadioButtons) {
                foreach (QuestionOptionInfo qo in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + qo.QuestionOptionIdName;
                    System.Web.UI.WebControls.RadioButton rb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.RadioButton;
                    if (rb != null && rb.Checked) {
                        if (qo.Specify) {
                            string specId = baseSel_ID + "_specify_" + qo.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) { return Question_Text.HTML_Stripped(tb.Text); }
                        }
                        return qo.QuestionOptionIdName;
                    }
                }
                return null;
            } else {
                // Check-box mode joins id names, or stripped specify text, each followed by a
                // space, e.g. "a b ". Null means nothing was ticked, while any ticked option makes
                // the result non-null even if its text is empty.
                string result = null;   /* this distinguish from no answer */
                foreach (QuestionOptionInfo qo in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + qo.QuestionOptionIdName;
                    System.Web.UI.WebControls.CheckBox cb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.CheckBox;
                    if (cb != null && cb.Checked) {
                        if (result == null) { result = ""; }
                        if (qo.Specify) {
                            string specId = baseSel_ID + "_specify_" + qo.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) { result += Question_Text.HTML_Stripped(tb.Text) + " "; }
                        } else {
                            result += qo.QuestionOptionIdName + " ";
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Answers cannot be set from code; calling this always throws.
        /// </summary>
        public override void SetAnswer(string answer) { throw new Exception("Question_Selector.SetAnswer() not supported"); }

        public override void Validate(bool DoingSubmitValidate,
            ref bool Validates,
            ref string CompleteErrorList,
            ref string ControlToGetFocusId,
            ref bool DoNotStore) {
            string errorMessage = null;
            bool hasItem = false;
            int maxLength = 0;
            if (IsRadioButtons) {
                foreach (QuestionOptionInfo opt in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + opt.QuestionOptionIdName;
                    System.Web.UI.WebControls.RadioButton rb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.RadioButton;
                    if (rb != null && rb.Checked) {
                        if (opt.Specify) {
                            string specId = baseSel_ID + "_specify_" + opt.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) {
                                // When HTML is not allowed and HTML_Clean returns a string, the
                                // box takes that string and the HTML failure message is set.
                                // Validation then carries on with the cleaned text.
                                if (!qc.question.HTML_OK) {
                                    string newSpecify = Question_Text.HTML_Clean(tb.Text);
                                    if (newSpecify != null) {
                                        StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerHTMLFail, StringInfo.idAnswerHTMLFailText);
                                        errorMessage = si.Text;
                                        tb.Text = newSpecify;
                                    }
                                }
                                maxLength = Math.Max(maxLength, tb.Text.Length);
                                // An empty specify box is no answer, but takes nothing from
                                // another ticked option.
                                hasItem = hasItem || tb.Text.Length > 0;
                            }
                        } else {
                            maxLength = Math.Max(maxLength, rb.Text.Length);
                            hasItem = true;
                        }
                    }
                }
            } else  {
                // The same checks as above, applied to ticked check boxes.
                foreach (QuestionOptionInfo opt in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + opt.QuestionOptionIdName;
                    System.Web.UI.WebControls.CheckBox cb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.CheckBox;
                    if (cb != null && cb.Checked) {
                        if (opt.Specify) {
                            string specId = baseSel_ID + "_specify_" + opt.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) {
                                if (!qc.question.HTML_OK) {
                                    string newSpecify = Question_Text.HTML_Clean(tb.Text);
                                    if (newSpecify != null) {
                                        StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerHTMLFail, StringInfo.idAnswerHTMLFailText);
                                        errorMessage = si.Text;
                                        tb.Text = newSpecify;
                                    }
                                }
                                maxLength = Math.Max(maxLength, tb.Text.Length);
                                hasItem = hasItem || tb.Text.Length > 0;
                            }
                        } else {
                            maxLength = Math.Max(maxLength, cb.Text.Length);
                            hasItem = true;
                        }
                    }
                }
            }
            // When nothing counts as answered, the required message replaces any HTML message set
            // above. For example, a required question with only an empty specify box ticked fails
            // here.
            if(qc.question.Required && !hasItem)
                errorMessage = qc.form.siAnswerRequired.Text;
            qc.ValidateDependenciesAndReport(hasItem, errorMessage, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        /// <summary>
        /// Radio mode reports the checked option under its id name, with the button text or the raw
        /// specify text. A specify option whose box is missing reports nothing, and if no button is
        /// checked nothing is reported at all.
        /// </summary>
        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName) {
            if (IsRadioButtons) {
                foreach (QuestionOptionInfo opt in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + opt.QuestionOptionIdName;
                    System.Web.UI.WebControls.RadioButton rb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.RadioButton;
                    if (rb != null && rb.Checked) {
                        if (opt.Specify) {
                            string specId = baseSel_ID + "_specify_" + opt.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) {
                                reporter(qc.group, qc.question, opt.QuestionOptionIdName, tb.Text);
                            }
                        } else {
                            reporter(qc.group, qc.question, opt.QuestionOptionIdName, rb.Text);
                        }
                    }
                }
            } else {
                // Check-box mode reports each ticked option, then the comma-joined list under an
                // empty option id name, which is null if nothing was ticked. Because an empty list
                // is treated like none, an empty specify text followed by "Red" gives "Red", not
                // ",Red".
                string allAnswers = null;   /* this distinguishes from no answer */
                foreach (QuestionOptionInfo opt in qc.question.options) {
                    string ctlId = baseSel_ID + "_" + opt.QuestionOptionIdName;
                    System.Web.UI.WebControls.CheckBox cb = qc.FindPartControl(ctlId) as System.Web.UI.WebControls.CheckBox;
                    if (cb != null) {
                        // The text to report is worked out for every box but used only when the
                        // box is ticked. Specify text here is raw, not HTML-stripped as in
                        // GetAnswer.
                        string answerToReport = cb.Text;
                        // If this is a specify, report the specified text instead ...
                        if (opt.Specify) {
                            string specId = baseSel_ID + "_specify_" + opt.QuestionOptionIdName;
                            System.Web.UI.WebControls.TextBox tb = qc.FindPartControl(specId) as System.Web.UI.WebControls.TextBox;
                            if (tb != null) {
                                answerToReport = tb.Text;
                            }
                        }
                        if (cb.Checked) {
                            reporter(qc.group, qc.question, opt.QuestionOptionIdName, answerToReport);
                            if (string.IsNullOrEmpty(allAnswers)) { allAnswers = answerToReport; } else { allAnswers = allAnswers + "," + answerToReport; }
                        }
                    }
                }
                reporter(qc.group, qc.question, "", allAnswers);
            }
        }
    }
}
