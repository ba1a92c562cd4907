/*
 * Currency question type. Page_Load builds a text box, prefills it and can show the last
 * authorised value beside it. Validate strips currency symbols, a decimal part and thousands
 * separators from the answer, parses what is left as whole units and checks the range. Store
 * reports the trimmed text rather than the parsed number.
 */
using System;
using DotNetNuke;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace belmerix.Data.Form
{
    public class Question_Currency : QuestionType
    {
        TextBox txtCurrency = new TextBox();
        public Question_Currency(QuestionControl _questionControl)
            : base(_questionControl)
        {
        }
        public override void Page_Load()
        {
            // The default fills the box only on first render. When stored answers or a mapped user
            // property exist, their value replaces it on postbacks as well.
            if (!qc.Page.IsPostBack)
            {
                txtCurrency.Text = qc.GetDefaultValue();
            }
            bool AnyLastValues;
            string LastValue = qc.form.GetLastResult(qc.question, null, out AnyLastValues);
            if (AnyLastValues)
            {
                txtCurrency.Text = LastValue;
            }

            txtCurrency.ID = "form_" + qc.form.FormId + "_Currency_" + qc.question.QuestionId;
            txtCurrency.EnableViewState = false;

            qc.FocusControl = txtCurrency;

            if (qc.question.CssClass != null)
            {
                txtCurrency.CssClass = qc.question.CssClass;
            }
            else
            {
                txtCurrency.CssClass = "belmerix_Form_Question_Currency";
            }

            qc.addQuestionControl(txtCurrency);

            // columns
            txtCurrency.Columns = qc.form.DefaultBoxColumns;
            // The form-wide width applies unless the question sets its own column count.
            if (qc.question.GotColumns)
            {
                txtCurrency.Columns = qc.question.Cols;
            }

            // last authorised value
            string LastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, null);
            // null means no comparison was asked for. Emptiness is captured before the value is
            // swapped, so an empty authorised value that matches the box shows the PreviousSame
            // marker with the PreviousEmpty marker added. A matching value is shown in maroon and
            // a changed one in red.
            if (LastAuthorisedValue != null)
            {
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));
                Label lblLastAuthorised = new Label();
                bool empty = (LastAuthorisedValue.Length == 0);
                lblLastAuthorised.ForeColor = Color.Maroon;
                if (LastAuthorisedValue == txtCurrency.Text)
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
            // The value is ignored, so this box is never disabled through Enabled.
            set
            {
            }
        }
        public override void Crystalise() { }
        public override string GetAnswer()
        {
            if (txtCurrency == null)
            {
                return null;
            }
            return txtCurrency.Text.Trim();
        }
        public override void SetAnswer(string answer)
        {
            txtCurrency.Text = answer;
        }

        public override void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore)
        {
            if (txtCurrency == null)
            {
                return;
            }

            // this also has the side effect of trimming whitespace!
            string answer = txtCurrency.Text = Question_Text.HTML_Stripped(txtCurrency.Text).Trim();
            bool IsAnswered = (answer.Length > 0);
            string QuestionErrors = null;
            if (qc.question.Required && !IsAnswered)
            {
                QuestionErrors = qc.form.siAnswerRequired.Text;
            }
            else if (IsAnswered)
            {
                StringInfo siBadAnswer = qc.form.GetStringInfo(StringInfo.idAnswerCurrencyNotValid, StringInfo.idAnswerCurrencyNotValidText, null);

                // blank out currency indicators
                string[] Symbols = qc.question.CurrencySymbols.Split(new char[] { ' ', ',' });
                bool first = true;
                // The pass repeats while any symbol was removed, in any letter case. Example with
                // symbols "$ USD": "$ 1,234.50 USD" loses "$" and "USD" in pass one, and pass two
                // trims to "1,234.50", removes nothing and stops.
                while (first) // "$ - 2" will fail first attempt as Negative sign indicator not allowed outside parens
                {
                    first = false;
                    answer = answer.Trim();
                    string AnswerLower = answer.ToLower();
                    foreach (string symbol in Symbols)
                    {
                        if (symbol.Length > 0) // abort a TOTALLY pointless exercise
                        {
                            string symbolLower = symbol.ToLower();
                            if (AnswerLower.StartsWith(symbolLower))
                            {
                                answer = answer.Substring(symbol.Length);
                                AnswerLower = answer.ToLower();
                                first = true;
                            }
                            if (AnswerLower.EndsWith(symbolLower))
                            {
                                answer = answer.Substring(0, answer.Length - symbol.Length);
                                AnswerLower = answer.ToLower();
                                first = true;
                            }
                        }
                    }
                }

                // find rightmost decimal point character
                string DecChars = qc.question.CurrencyPeriodChar;
                int rightmost = -1;
                for(int i = 0; i < DecChars.Length; i++)
                {
                    char DecChar = DecChars[i];
                    int index = answer.LastIndexOf(DecChar);
                    if (index != -1)
                    {
                        if (rightmost == -1)
                        {
                            rightmost = index;
                        }
                        else if (index > rightmost)
                        {
                            rightmost = index;
                        }
                    }
                }
                if (rightmost != -1)
                {
                    // and check for following characters
                    int cnt = (answer.Length - rightmost - 1);
                    // Too many fraction digits records an error, but parsing continues, and a
                    // later error message replaces this one.
                    if (cnt > qc.question.CurrencyDigits)
                    {
                        QuestionErrors = siBadAnswer.Text;
                    }

                    // The fractional part is dropped, not rounded: "1,234.50" becomes "1,234".
                    answer = answer.Substring(0, rightmost);
                }

                // blank out thousands separators : FIRST KILL the decimal point!
                string ThousChars = qc.question.CurrencyThousandsChar;
                // Every occurrence of each separator character is removed, so "1,234" becomes
                // "1234".
                for(int i = 0; i < ThousChars.Length; i++)
                {
                    char ThousChar = ThousChars[i];
                    while (true)
                    {
                        int index = answer.IndexOf(ThousChar);
                        if (index == -1)
                        {
                            break;
                        }
                        answer = answer.Substring(0, index) + answer.Substring(index + 1);
                    }
                }
                // convert to int
                int Answer;
                // Only whole units are parsed. Text that is not an integer, including values
                // beyond int range, gives the not-valid message.
                if (int.TryParse(answer, out Answer))
                {
                    // range checks
                    if ((qc.question.GotRangeMin && Answer < qc.question.RangeMin) || (qc.question.GotRangeMax && Answer > qc.question.RangeMax))
                    {
                        StringInfo sioutofrange = qc.form.GetStringInfo(StringInfo.idAnswerOutOfRange, StringInfo.idAnswerOutOfRangeText, null);
                        // The message text takes the minimum as {0} and the maximum as {1}.
                        QuestionErrors = String.Format(sioutofrange.Text,
                            qc.question.RangeMin, qc.question.RangeMax);
                    }
                }
                else
                {
                    QuestionErrors = siBadAnswer.Text;
                }

            }
            qc.ValidateDependenciesAndReport(IsAnswered, QuestionErrors, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            if (txtCurrency == null)
            {
                return;
            }
            string answer = txtCurrency.Text.Trim();
            // An empty option id is reported with the raw trimmed box text.
            reporter(qc.group, qc.question, "", answer);
        }
    }
}
