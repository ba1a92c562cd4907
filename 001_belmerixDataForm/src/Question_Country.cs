/*
 * Renders a form question as a country picker bound to the shared "Country" list, with a
 * blank-valued not-specified entry added first. Page_Load must run before the other methods,
 * because it creates countryListControl. It then selects the default, replaces that with the last
 * stored answer, and shows any previously authorised answer beside the picker. GetAnswer joins the
 * chosen values with commas, and Validate and Store both work from that string, so an unbuilt
 * control or no real choice gives null.
 */
using System;
using System.Collections.Generic;

namespace belmerix.Data.Form
{
    public class Question_Country : QuestionType
    {
        public Question_Country(QuestionControl _questionControl) : base(_questionControl) { }

        /// <summary>
        /// Static, so it is loaded once on the first Page_Load and then shared by every instance in
        /// the process.
        /// </summary>
        public static DotNetNuke.Common.Lists.ListEntryInfoCollection entryCollection;

        System.Web.UI.WebControls.DropDownList ddlCountry;
        System.Web.UI.WebControls.ListBox lbCountry;

        System.Web.UI.WebControls.ListControl countryListControl;

        bool MultipleSelection;

        public override void Page_Load()
        {
            if (entryCollection == null) {
                entryCollection = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoCollection("Country");
            }
            StringInfo notSpecified = qc.form.GetStringInfo(StringInfo.idCountryNotSpecified, StringInfo.idCountryNotSpecifiedText);
            MultipleSelection = qc.question.SelectionModeMultiple;
            // Multiple selection or more than one row gives a list box. For example, Rows = 5
            // without multiple selection gives a single-select list box five rows high, while Rows
            // = 1 gives a dropdown.
            if(MultipleSelection || (qc.question.GotRows && qc.question.Rows > 1)) {
                lbCountry = new System.Web.UI.WebControls.ListBox();
                lbCountry.SelectionMode = MultipleSelection ? System.Web.UI.WebControls.ListSelectionMode.Multiple : System.Web.UI.WebControls.ListSelectionMode.Single;
                if(qc.question.GotRows) { lbCountry.Rows = qc.question.Rows; }
                countryListControl = lbCountry;
            } else {
                ddlCountry = new System.Web.UI.WebControls.DropDownList();
                countryListControl = ddlCountry;
            }
            // Value and text both come from the entry's Text, so the stored answer is the country
            // name as displayed.
            countryListControl.DataValueField = "Text";
            countryListControl.DataTextField = "Text";
            countryListControl.ID = "form_" + qc.form.FormId + "_country_" + qc.question.QuestionId;
            countryListControl.EnableViewState = false;
            qc.FocusControl = countryListControl;
            if (qc.question.CssClass != null) { countryListControl.CssClass = qc.question.CssClass; } else { countryListControl.CssClass = "belmerix_Form_Question_Country"; }
            qc.addQuestionControl(countryListControl);
            countryListControl.DataSource = entryCollection;
            countryListControl.DataBind();
            // Inserted after DataBind so that binding does not replace it; its empty value makes
            // GetAnswer treat it as no answer.
            countryListControl.Items.Insert(0, new System.Web.UI.WebControls.ListItem(notSpecified.Text, ""));
            countryListControl.SelectedIndex = 0;
            string defaultCountry = qc.GetDefaultValue();
            SetCountries(defaultCountry);
            // *** Load the last values for this question ...
            string lastValue = qc.form.GetLastResult(qc.question, null, out bool gotIt);
            // A stored last result replaces the default. Without one, lastValue takes the default,
            // so the comparison below uses what is shown.
            if (gotIt) { SetCountries(lastValue); } else { lastValue = defaultCountry; }
            string lastAuthorisedValue = qc.form.GetLastResultAuthorised(qc.question, null);
            if (lastAuthorisedValue != null) {
                if (lastValue == null) { lastValue = ""; } // So that empty (e.g. when required = false) compare easily ok with the last authorised (note same occurs below).
                qc.addQuestionControl(new System.Web.UI.LiteralControl("<br />Previously: "));
                System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
                var MissingAnswer = lastAuthorisedValue.Length == 0;    // Originally, was this missing?
                lc.ForeColor = System.Drawing.Color.Maroon;
                // A match shows only the PreviousSame marker in maroon. A difference shows the
                // authorised value itself in red, and an authorised empty answer also gets
                // PreviousEmpty appended.
                if (lastAuthorisedValue == lastValue) { lastAuthorisedValue = QuestionControl.PreviousSame; }
                else { lc.ForeColor = System.Drawing.Color.Red; }
                if (MissingAnswer) { lastAuthorisedValue += QuestionControl.PreviousEmpty; }
                lc.Text = System.Web.HttpUtility.HtmlEncode(lastAuthorisedValue);
                qc.addQuestionControl(lc);
            }
        }

        public override bool Enabled { set { } }

        /// <summary>
        /// Null or empty input leaves the current selection alone. Otherwise the selection is
        /// cleared first, so the second call (last result after default) drops the earlier picks.
        /// Any exception, such as a value absent from a single-select list, is swallowed, leaving
        /// the cleared selection.
        /// </summary>
        void SetCountries(string AllCountries) {
            try {
                if (string.IsNullOrEmpty(AllCountries)) { return; }
                countryListControl.SelectedIndex = -1;
                if (MultipleSelection) {
                    // In multiple mode, "France, Spain" is split and trimmed. Each name's existing
                    // item is removed and a selected one is inserted at index 0, so Spain ends up
                    // on top above France, and a name missing from the list is still added.
                    string[] splitCountries = AllCountries.Split(new char[] { ',' });
                    foreach (var Country in splitCountries) {
                        string theCountry = Country.Trim();
                        // Need to take off ListItem first if it is already there
                        try { lbCountry.Items.Remove(theCountry); } catch (Exception) { }
                        System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(theCountry);
                        li.Selected = true;
                        lbCountry.Items.Insert(0, li);
                    }
                } else {
                    countryListControl.SelectedValue = AllCountries;
                }
            } catch (Exception) { }
        }

        public override void Crystalise() {
        }

        /// <summary>
        /// Items are scanned in display order and the selected values are joined with commas, e.g.
        /// "Spain,France". If only the not-specified entry is chosen, the result is empty and null
        /// is returned.
        /// </summary>
        public override string GetAnswer() {
            if (countryListControl == null) { return null; }
            if (countryListControl.SelectedIndex == -1) { return null; }
            string theAnswer = "";
            foreach (System.Web.UI.WebControls.ListItem li in countryListControl.Items) {
                if (li.Selected) {
                    if (theAnswer.Length > 0) { theAnswer += ","; }
                    theAnswer += li.Value;
                }
            }
            if (theAnswer.Length > 0) { return theAnswer.Trim(); }
            return null;
        }

        /// <summary>
        /// Answers cannot be set from code; calling this always throws.
        /// </summary>
        public override void SetAnswer(string answer) { throw new Exception("Question_Country.SetAnswer() not supported"); }

        public override void Validate(bool DoingSubmitValidate,
            ref bool Validates,
            ref string CompleteErrorList,
            ref string ControlToGetFocusId,
            ref bool DoNotStore) {
            // In multiple mode index 0 may be a chosen country moved to the top, so what counts is
            // a chosen entry with a value: "Not specified" has none.
            bool hasItem = !string.IsNullOrEmpty(GetAnswer());
            // A required question with no answer gets the required message, and
            // ValidateDependenciesAndReport receives whether there is an answer along with it.
            string errorMessage = null;
            if(qc.question.Required && !hasItem)
                errorMessage = qc.form.siAnswerRequired.Text;
            qc.ValidateDependenciesAndReport(hasItem, errorMessage, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName) {
            if (countryListControl == null) { return; }
            // The whole comma-joined answer is reported under an empty option id name, and is null
            // when nothing real is chosen.
            string resultStr = GetAnswer();
                reporter(qc.group, qc.question, "", resultStr);
        }
    }
}
