/*
 * Holds one loaded form: its settings, localized strings, the tree of groups, questions, options
 * and dependencies, and the user's last stored answers used to prefill controls. LoadForm needs
 * objFormController, FormId and DefaultLangCode set first; it fills Strings and then walks groups
 * and questions through the controller. LoadLastResults fills the LastResults fields, and
 * GetLastResult reads them, sometimes preferring a DotNetNuke user property instead. SetUserInfo
 * drops cached results when the user changes. FormType is a packed integer decoded by the FormType
 * helper methods.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using DotNetNuke;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Modules;
using System.Security.Cryptography;
using System.Web.Security;

namespace belmerix.Data.Form
{
    public class FormInfo
    {
        public enum FormModes
        {
            /// <summary>
            /// Unknown is 0 and the following modes count up from 1 to 5.
            /// </summary>
            Unknown = 0, Loaded, UserEdit, AdminAddEdit, AdminModerateEdit, AdminAmendEdit
        };
        public enum FormTypes
        {
            Profile = 1,
            Database = 2,
            /// <summary>
            /// The low four bits (15 = 8+4+2+1) hold a form kind that is compared for equality; the
            /// higher values are independent flags. Example: FormType 49 = 1+16+32 gives 49&amp;15
            /// = 1, so profile, plus the Register and AuthReqd flags.
            /// </summary>
            Mask = 15,
            Register = 16,
            AuthReqd = 32,
            LoggedOn = 64,
            Email = 128,
            RegisterPrivate = 256,
            RegisterVerified = 512
        }

        /// <summary>
        /// Results stored under this question id hold the submit time text, which LoadLastResults
        /// parses into SubmitResultTime.
        /// </summary>
        public const string SubmitTimeQuestionId = "SubmitTime";

        public PortalModuleBase moduleControl;
        public FormController objFormController;
        public Dictionary<string, StringInfo> Strings;
        public List<GroupInfo> groups;
        public bool Enabled = true;
        /// <summary>
        /// These starting values last only until LoadForm overwrites them from the box-size
        /// strings.
        /// </summary>
        public int DefaultBoxColumns = 35;
        public int DefaultBoxRows = 5;
        public FormModes FormMode = FormModes.Unknown;
        public int LastResultSetId;
        public bool LastValidates;
        public bool LastAuthorised;
        public List<ResultInfo> LastResults;
        public List<ResultInfo> LastResultsAuthorised;
        public DateTime SubmitResultTime;

        public StringInfo siRequired;
        public StringInfo siSubmit;
        public StringInfo siAnswerRequired;

        // known DNN properties
        public const string DNNPropertyDisplayName = "UserInfo.DisplayName";
        public const string DNNPropertyEmail = "UserInfo.Email";
        public const string DNNPropertyUsername = "UserInfo.Username";
        public const string DNNPropertyProfile = "Profile.";
        public const string DNNPropertyPassword = "Password";
        // currently supported known DNN profile properties
        public const string DNNPropertyProfileFirstName = "Profile.FirstName";
        public const string DNNPropertyProfileLastName = "Profile.LastName";

        /// <summary>
        /// -1 means no user is remembered; SetUserInfo compares against it before replacing it.
        /// </summary>
        private int StoredUserID = -1; // automatically triggers cache of last results

        public FormInfo()
        {
        }

        public bool FormTypeIsProfile()
        {
            // Equality after masking, so a kind value of 2 (Database) or 3 is not a profile form
            // even though bit 1 is set in 3.
            return ((FormType & (int)FormTypes.Mask) == (int)FormTypes.Profile);
        }
        public bool FormTypeForceRegistration()
        {
            // The Register flag only counts on profile forms; on a Database form it is ignored
            // here.
            return (FormTypeIsProfile() && ((FormType & (int)FormTypes.Register) != 0));
        }
        public bool FormTypeRegisterPrivate()
        {
            return ((FormType & (int)FormTypes.RegisterPrivate) == (int)FormTypes.RegisterPrivate);
        }
        public bool FormTypeRegisterVerified()
        {
            return ((FormType & (int)FormTypes.RegisterVerified) == (int)FormTypes.RegisterVerified);
        }
        public bool FormTypeRegisterPublic()
        {
            // Public only when neither flag is set. For example, 256 gives private and not public,
            // and 768 sets both flags.
            return ((FormType & ((int)FormTypes.RegisterPrivate + (int)FormTypes.RegisterVerified)) == 0);
        }
        public bool FormTypeRequiresAuthorisation()
        {
            return ((FormType & (int)FormTypes.AuthReqd) != 0);
        }
        public bool FormTypeRequiresLoggedOn()
        {
            // Profile forms need a logged-on user whatever the LoggedOn flag says.
            return (FormTypeIsProfile() || ((FormType & (int)FormTypes.LoggedOn) != 0));
        }
        public bool FormTypeSendEmail()
        {
            return ((FormType & (int)FormTypes.Email) != 0);
        }

        /// <summary>
        /// The language is the user's preferred locale only when a user is given and the locale is
        /// non-empty; otherwise the form default is used. Strings must load before the
        /// GetStringInfo calls, which read the Strings dictionary.
        /// </summary>
        public void LoadForm(UserInfo UserInfo, string PreferredLocale)
        {
            // decide what language to use for text
            string LangCode = DefaultLangCode;
            if (UserInfo != null && !String.IsNullOrEmpty(PreferredLocale))
            {
                LangCode = PreferredLocale;
            }

            LoadStrings(DefaultLangCode, LangCode);

            siRequired = GetStringInfo(StringInfo.idRequired, StringInfo.idRequiredText, StringInfo.idRequiredHelp);
            siSubmit = GetStringInfo(StringInfo.idSubmit, StringInfo.idSubmitText, null);
            siAnswerRequired = GetStringInfo(StringInfo.idAnswerRequired, StringInfo.idAnswerRequiredText, null);

            StringInfo si = GetStringInfo(StringInfo.idDefaultBoxColumns, StringInfo.idDefaultBoxColumnsText, null);
            // int.TryParse writes 0 into the field when the text is not a number, so a non-numeric
            // box-size string yields 0 rather than the earlier default.
            int.TryParse(si.Text, out DefaultBoxColumns);

            si = GetStringInfo(StringInfo.idDefaultBoxRows, StringInfo.idDefaultBoxRowsText, null);
            int.TryParse(si.Text, out DefaultBoxRows);

            groups = objFormController.GetGroups(FormId);
            foreach (GroupInfo gi in groups)
            {
                gi.questions = objFormController.GetQuestions(gi.GroupId);
                foreach (QuestionInfo qi in gi.questions)
                {
                    qi.options = objFormController.GetQuestionOptions(qi.QuestionId);
                    // Options come back from the controller in storage order and are re-sorted
                    // numerically for each question before LookForSpecialOptions runs on them.
                    qi.options.Sort(QuestionOptionSorter);
                    qi.LookForSpecialOptions();
                    qi.depends = objFormController.GetQuestionDepends(qi.QuestionId);
                }
            }
        }
        // allows sorting of Options by Option field numeric value
        private static int QuestionOptionSorter(QuestionOptionInfo x, QuestionOptionInfo y)
        {
            // A null on either side counts as equal. Otherwise the difference gives the order:
            // options 3 and 10 give -7, so 3 sorts first.
            if (x == null || y == null)
                return 0;
            return x.QuestionOptionAsInt - y.QuestionOptionAsInt;
        }

        // Form First part of primary key is ModuleId
        private int _ModuleId;
        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }
        // Form Second part of primary key is FormId
        private int _FormId;
        public int FormId
        {
            get { return _FormId; }
            set { _FormId = value; }
        }
        // Form IDName
        private string _FormIdName;
        public string FormIdName
        {
            get { return _FormIdName; }
            set { _FormIdName = value; }
        }
        // Form FormType
        private int _FormType;
        public int FormType
        {
            get { return _FormType; }
            set { _FormType = value; }
        }
        // Form DefaultLangCode
        private string _DefaultLangCode;
        public string DefaultLangCode
        {
            get { return _DefaultLangCode; }
            set { _DefaultLangCode = value; }
        }
        // Form CreatedByUser
        private int _CreatedByUser;
        public int CreatedByUser
        {
            get { return _CreatedByUser; }
            set { _CreatedByUser = value; }
        }
        // Form CreatedDate
        private DateTime _CreatedDate;
        public DateTime CreatedDate
        {
            get { return _CreatedDate; }
            set { _CreatedDate = value; }
        }
        // Form ThankYouUrl
        private string _ThankYouUrl;
        public string ThankYouUrl
        {
            get { return _ThankYouUrl; }
            set { _ThankYouUrl = value; }
        }
        // Form EmailTo
        private string _EmailTo;
        public string EmailTo
        {
            get { return _EmailTo; }
            set { _EmailTo = value; }
        }
        // Form FormHookControl
        private string _FormHookControl;
        public string FormHookControl
        {
            get { return _FormHookControl; }
            set { _FormHookControl = value; }
        }
        // Form CssFile
        private string _CssFile;
        public string CssFile
        {
            get { return _CssFile; }
            set { _CssFile = value; }
        }

        public void LoadStrings(string DefaultLangCode, string UserLangCode)
        {
            // Replaces the whole dictionary, so strings added earlier in memory are lost unless
            // the controller returns them.
            Strings = objFormController.GetStringsForUser(FormId, DefaultLangCode, UserLangCode);
            // make sure that mandatory special strings are defined
            foreach(StringInfo si in StringInfo.SpecialStrings)
            {
                EnsureFormContainsSpecialString(si);
            }
        }
        /// <summary>
        /// A missing mandatory string is added to the dictionary and also saved under
        /// DefaultLangCode, so later loads find it already stored. Strings already present, in any
        /// language, are left alone.
        /// </summary>
        private void EnsureFormContainsSpecialString(StringInfo si)
        {
            if (!Strings.ContainsKey(si.IDName))
            {
                Strings.Add(si.IDName, si);
                objFormController.AddString(FormId, si.IDName, DefaultLangCode, si.Text, si.Help);
            }
        }
        /// <summary>
        /// A missing id gives a placeholder whose text is the id followed by " not found", with
        /// empty help. The placeholder is not added to Strings.
        /// </summary>
        public StringInfo GetStringInfo(string IDName)
        {
            if (Strings.ContainsKey(IDName))
            {
                return Strings[IDName];
            }
            return new StringInfo(IDName, DefaultLangCode, IDName + " not found", "");
        }
        /// <summary>
        /// Same lookup, but a missing id falls back to the caller's text and help; a null defHelp
        /// is passed through unchanged.
        /// </summary>
        public StringInfo GetStringInfo(string IDName, string defText, string defHelp = "")
        {
            if (Strings.ContainsKey(IDName))
            {
                return Strings[IDName];
            }
            return new StringInfo(IDName, DefaultLangCode, defText, defHelp);
        }
        /// <summary>
        /// The authorised list starts empty to ask the controller for authorised answers, or null
        /// to skip them. All of these ref fields may be replaced by the controller. The submit time
        /// is then looked up through a throwaway question whose null DNNProperty stops
        /// GetLastResult from reading a user property. When an entry is found, its parsed value
        /// overrides SubmitResultTime, and unparsable text leaves DateTime.MinValue.
        /// </summary>
        public void LoadLastResults(int UserId, bool GetLastResultsAuthorised, bool ShowDeleted)
        {
            if (GetLastResultsAuthorised)
            {
                LastResultsAuthorised = new List<ResultInfo>();
            }
            else
            {
                LastResultsAuthorised = null;
            }
            LastResults = objFormController.GetLastResults(FormIdName, moduleControl.PortalId,
                UserId, ShowDeleted, ref LastResultSetId, ref LastValidates, ref LastAuthorised, ref LastResultsAuthorised,
                ref SubmitResultTime);
            QuestionInfo qi = new QuestionInfo();
            qi.QuestionIdName = SubmitTimeQuestionId;
            qi.DNNProperty = null;
            bool AnyLastValues;
            string SubmitTimeString = GetLastResult(qi, null, out AnyLastValues);
            if (SubmitTimeString != null)
            {
                DateTime.TryParse(SubmitTimeString, out SubmitResultTime);
            }
        }
        /// <summary>
        /// Replaces only LastResults; LastResultSetId, the flags and LastResultsAuthorised keep
        /// whatever they held.
        /// </summary>
        public void LoadLastResults(int ResultSetId)
        {
            LastResults = objFormController.GetLastResults(ResultSetId);
        }

        /// <summary>
        /// A mapped user property wins when there are no stored results or when the last stored set
        /// validated; after a failed submit the stored answers are shown instead. AnyLastResults
        /// ends true when stored results exist or a property value was found. A null option id
        /// matches the first entry for the question. Example: LastResults null and DNNProperty
        /// "UserInfo.Email" returns the user's email with AnyLastResults true.
        /// </summary>
        public string GetLastResult(QuestionInfo question, string QuestionOptionIdName, out bool AnyLastResults)
        {
            string QuestionIdName = question.QuestionIdName;
            AnyLastResults = (LastResults != null);
            if (!AnyLastResults || (AnyLastResults && LastValidates))
            {
                string DNNPropValue = GetDNNProperty(question.DNNProperty);
                if (DNNPropValue != null)
                {
                    AnyLastResults = true;
                    return DNNPropValue;
                }
            }
            if (AnyLastResults)
            {
                foreach (ResultInfo ri in LastResults)
                {
                    if (ri.QuestionIdName == QuestionIdName)
                    {
                        if (QuestionOptionIdName == null || QuestionOptionIdName == ri.QuestionOptionIdName)
                        {
                            return ri.ResultValue;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// null means no authorised comparison was requested, while "" means one was requested but
        /// this question had no authorised answer. Callers show the two cases differently.
        /// </summary>
        public string GetLastResultAuthorised(QuestionInfo question, string QuestionOptionIdName)
        {
            if (LastResultsAuthorised == null)
                return null;
            string QuestionIdName = question.QuestionIdName;
            foreach (ResultInfo ri in LastResultsAuthorised)
            {
                if (ri.QuestionIdName == QuestionIdName)
                {
                    if (QuestionOptionIdName == null || QuestionOptionIdName == ri.QuestionOptionIdName)
                    {
                        return ri.ResultValue;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The user read is ResultUserInfo when set, else the module's current user; a deleted or
        /// absent user gives null. "Profile.FirstName" becomes "FirstName" before the profile
        /// lookup. Unknown property names, and an unknown profile property, give null.
        /// </summary>
        private string GetDNNProperty(string DNNProperty)
        {
            if (String.IsNullOrEmpty(DNNProperty))
                return null;
            UserInfo ui = ResultUserInfo;
            if (ui == null && moduleControl != null)
            {
                ui = moduleControl.UserInfo;
            }
            if (ui != null && (!isUserDeleted(ui)))
            {
                // check for DNN property value
                if (DNNProperty.StartsWith(DNNPropertyProfile) && ui.Profile != null)
                {
                    DNNProperty = DNNProperty.Substring(DNNPropertyProfile.Length);
                    ProfilePropertyDefinition ppd = ui.Profile.GetProperty(DNNProperty);
                    if (ppd != null)
                    {
                        return ppd.PropertyValue;
                    }
                }
                else if (DNNProperty == DNNPropertyDisplayName)
                {
                    return ui.DisplayName;
                }
                else if (DNNProperty == DNNPropertyEmail)
                {
                    return ui.Email;
                }
                else if (DNNProperty == DNNPropertyUsername)
                {
                    return ui.Username;
                }
                else if (DNNProperty == DNNPropertyPassword && ui.Membership != null && (!ui.IsSuperUser) && ui.Username != null)
                {
                    // a password is never read back: its box starts empty
                    return "";
                }
            }
            
            return null;
        }

        public string GetFormSessionName(int ModuleId)
        {
            // Example: ModuleId 5, FormId 7 and FormIdName "Contact" give "Module5_Form7_Contact".
            return "Module" + ModuleId + "_Form" + FormId + "_" + FormIdName;
        }
        /// <summary>
        /// Linear search over every group and question, and the first matching id wins. It needs
        /// LoadForm to have built the tree and each question's control to be attached, which
        /// GroupControl.SetGroup does.
        /// </summary>
        public string GetAnswer(string QuestionIdName)
        {
            foreach (GroupInfo gi in groups)
            {
                foreach (QuestionInfo qi in gi.questions)
                {
                    if (qi.QuestionIdName == QuestionIdName)
                    {
                        return qi.control.GetAnswer();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The comparison must run before StoredUserID is overwritten. A null or different user
        /// clears every cached result field, while the same user keeps them.
        /// </summary>
        public void SetUserInfo(UserInfo OurUserInfo)
        {
            if (OurUserInfo == null || OurUserInfo.UserID != StoredUserID)
            {
                LastResultSetId = 0;
                LastValidates = false;
                LastAuthorised = false;
                LastResults = null;
                LastResultsAuthorised = null;
            }
            StoredUserID = -1; // no stored user
            if (OurUserInfo != null)
            {
                StoredUserID = OurUserInfo.UserID; // so if we have identified a stored user, remember that user id
            }
        }

        /// <summary>
        /// A null user counts as deleted. The IsDeleted property is read by reflection when the
        /// runtime type has it; a missing property or any exception gives false.
        /// </summary>
        public static bool isUserDeleted(UserInfo ui)
        {
            if (ui == null)
                return true;
            // this is to allow DNN V5.0 and V5.1 to be supported
            // where DNN V5.0 does not have ui.Isdeleted property
            // but d'oh doing it this way calls reflection each time called
            // so that DNN V5 is slower than we need!
            // if only DNNUserInfo.Isdeleted was declared virtual
            try
            {
                Type t = ui.GetType();
                PropertyInfo pi = t.GetProperty("IsDeleted");
                if (pi != null)
                {
                    return (bool)pi.GetValue(ui, null);
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// When set, GetDNNProperty reads from this user instead of the module's logged-on user.
        /// </summary>
        public UserInfo ResultUserInfo;
    }
}
