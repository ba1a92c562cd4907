/*
 * Manages the stored definition and submissions of a data-entry form for a DotNetNuke module. Each
 * read or write is checked for argument rules, then handed to DataProvider.Instance(), and the
 * returned readers are mapped into info objects with CBO. A form owns localized strings and
 * numbered groups, groups own questions, and questions own options and dependencies that name
 * other questions by id name. Submissions are stored as result sets, each holding answers keyed by
 * group, question and option id names. ExportModule writes the whole form tree as one XML string.
 * ImportModule rebuilds it parent before child, because each child insert needs the id returned
 * for its parent, and then removes the module's older forms.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Security.Cryptography;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace belmerix.Data.Form
{
    /// <summary>
    /// Implements IPortable so that DNN's module template export and import call ExportModule and
    /// ImportModule. The class holds only constants and no instance state, so each call stands on
    /// its own.
    /// </summary>
    public class FormController : IPortable
    {

        /// <summary>
        /// Upper limits on string lengths that the Add methods check before calling the data
        /// provider; a longer value makes the method throw instead of reaching storage.
        /// IsValidIdName applies MAX_Id_Name to every id name.
        /// </summary>
        public const int MAX_Id_Name = 50;
        public const int MAX_ControlName = 50;
        public const int MAX_LangCode = 6;
        public const int MAX_Option_Option = 50;
        public const int MAX_Question_DisplayStyle = 50;
        public const int MAX_Question_DNNProperty = 60;
        public const int MAX_Question_TypeName = 50;
        public const int MAX_Depends_ComparisonType = 5;
        public const int MAX_Depends_ComparisonOperator = 5;
        public const int MAX_Depends_ComparisonValue = 50;

        /// <summary>
        /// Limits checked by AddResultSet on the submitting user's name and on the IP address
        /// string.
        /// </summary>
        public const int MAX_ResultSet_UserName = 256;
        public const int MAX_ResultSet_IPaddress = 20;

        public FormController()
        {
        }

        /// <summary>
        /// Fills a FormInfo from the first row the provider returns for the module; ImportModule
        /// relies on which row comes first when it removes older forms.
        /// </summary>
        public FormInfo GetForm(int ModuleId)
        {
            IDataReader rdr = DataProvider.Instance().GetForm(ModuleId);
            return CBO.FillObject<FormInfo>(rdr);
        }

        /// <summary>
        /// An id name must not be null, must not be longer than MAX_Id_Name and must not contain a space
        /// </summary>
        public bool IsValidIdName(string idName)
        {
            // Only the space character is rejected, so tabs and other whitespace pass. An empty
            // string also passes, because its length is 0 and it holds no space. Null is tested
            // first so the Length and IndexOfAny calls never see it.
            if (idName == null || idName.Length > MAX_Id_Name || idName.IndexOfAny(new char[] { ' ' }) != -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks one string per id name for display. Both codes are lower-cased, and the user code
        /// is cut to its first two characters to build a LIKE prefix pattern. For example, 'de-AT'
        /// becomes the pattern 'de%', so the query fetches every row whose code starts with 'de'
        /// plus the default language rows.
        /// </summary>
        public Dictionary<string, StringInfo> GetStringsForUser(int FormId, string DefaultLangCode, string UserLangCode)
        {
            // A missing default falls back to 'en', and a missing user code falls back to the
            // default. With no language given, the default code therefore becomes the exact match
            // that wins in the loop below.
            if (string.IsNullOrEmpty(DefaultLangCode))
            {
                DefaultLangCode = "en";
            }
            if (string.IsNullOrEmpty(UserLangCode))
            {
                UserLangCode = DefaultLangCode;
            }
            DefaultLangCode = DefaultLangCode.ToLower();
            UserLangCode = UserLangCode.ToLower();

            string UserLangLike = UserLangCode;
            // A code of two characters or fewer is used whole, so 'fr' gives the pattern 'fr%' and
            // UserLangLike then equals UserLangCode.
            if (UserLangLike.Length > 2)
            {
                UserLangLike = UserLangLike.Substring(0,2);
            }

            // get all the strings whose language code is defaultlangcode or a like match to userlangcode
            List<StringInfo> AllStrings = CBO.FillCollection<StringInfo>(DataProvider.Instance().GetStrings(FormId, DefaultLangCode, UserLangLike + "%"));

            // consolidate the list into a dictionary matching BestMatch strings against the idname
            Dictionary<string, StringInfo> BestMatchStringsDict = new Dictionary<string, StringInfo>();
            // The first row for an IDName wins unless a later row has the exact user code or the
            // two letter base code. A default language or base code row seen after an exact match
            // never replaces it, so the result depends on which user codes exist, not on row order
            // alone. When neither code matches, the row that came first is kept, whatever its
            // language.
            foreach (StringInfo si in AllStrings)
            {
                // Worked example with user code 'de-at' and rows for 'Title' arriving as en, de,
                // de-at. The en row is added first. The de row replaces it, being the base code
                // while the held row is not de-at. The de-at row then replaces that as the exact
                // code. If the rows arrive as de-at then de, de-at is kept.
                if (!BestMatchStringsDict.ContainsKey(si.IDName))
                {
                    BestMatchStringsDict.Add(si.IDName, si);
                }
                else
                {
                    // Comparison is ordinal against the lower-cased codes. A stored row coded
                    // 'de-AT' therefore counts as neither an exact nor a base match, and it can
                    // only win by coming first.
                    if (si.LangCode == UserLangCode)
                    {
                        BestMatchStringsDict[si.IDName] = si;
                    }
                    else if (si.LangCode == UserLangLike && BestMatchStringsDict[si.IDName].LangCode != UserLangCode)
                    {
                        BestMatchStringsDict[si.IDName] = si;
                    }
                }
            }
            // An id name with no returned row is simply absent from the dictionary, so callers
            // must handle missing keys.
            return BestMatchStringsDict;
        }

        public List<StringInfo> GetAllStrings(int FormId)
        {
            // Returns every stored string of the form in all languages, without choosing between
            // them. ExportModule uses this so that every translation is written out.
            return CBO.FillCollection<StringInfo>(DataProvider.Instance().GetAllStrings(FormId));
        }

        public List<GroupInfo> GetGroups(int FormId)
        {
            return CBO.FillCollection<GroupInfo>(DataProvider.Instance().GetGroups(FormId));
        }

        public List<QuestionInfo> GetQuestions(int GroupId)
        {
            return CBO.FillCollection<QuestionInfo>(DataProvider.Instance().GetQuestions(GroupId));
        }

        public List<QuestionOptionInfo> GetQuestionOptions(int QuestionId)
        {
            return CBO.FillCollection<QuestionOptionInfo>(DataProvider.Instance().GetQuestionOptions(QuestionId));
        }

        /// <summary>
        /// Dependencies refer to the question they depend on by id name rather than by numeric id,
        /// so they carry over through export and import without remapping ids.
        /// </summary>
        public List<QuestionDependInfo> GetQuestionDepends(int QuestionId)
        {
            return CBO.FillCollection<QuestionDependInfo>(DataProvider.Instance().GetQuestionDepends(QuestionId));
        }

        /// <summary>
        /// ImportModule calls this both to remove the module's older forms and to remove a partly
        /// imported one.
        /// </summary>
        public void DeleteForm(int ModuleId, int FormId)
        {
            DataProvider.Instance().DeleteForm(ModuleId, FormId);
        }

        public int AddForm(int ModuleId, string FormIdName, int FormType, string DefaultLangCode, int UserId, string ThankYouUrl, string EmailTo, string FormHookControl, string CssFile)
        {
            // FormHookControl and CssFile are not checked, so they may be null or any length.
            // ThankYouUrl and EmailTo may be empty but not null. The returned id is the parent key
            // for AddString and AddGroup.
            if (!IsValidIdName(FormIdName) || string.IsNullOrEmpty(DefaultLangCode) || ThankYouUrl == null || EmailTo == null || DefaultLangCode.Length > MAX_LangCode)
            {
                throw (new Exception("belmerix.Data.Form: AddForm verify fail"));
            }
            return DataProvider.Instance().AddForm(ModuleId, FormIdName, FormType, DefaultLangCode, UserId, ThankYouUrl, EmailTo, FormHookControl, CssFile);
        }

        public void AddString(int FormId, string IDName, string LangCode, string Text, string Help)
        {
            // Text and Help may be empty strings but not null, and the language code must be
            // between one and MAX_LangCode characters.
            if (!IsValidIdName(IDName) || string.IsNullOrEmpty(LangCode) || Text == null || Help == null  || LangCode.Length > MAX_LangCode)
            {
                throw (new Exception("belmerix.Data.Form: AddString verify fail"));
            }
            DataProvider.Instance().AddString(FormId, IDName, LangCode, Text, Help);
        }

        public void DeleteString(int FormId, string IDName, string LangCode)
        {
            if (!IsValidIdName(IDName) || string.IsNullOrEmpty(LangCode) || LangCode.Length > MAX_LangCode)
            {
                throw (new Exception("belmerix.Data.Form: DeleteString verify fail"));
            }
            DataProvider.Instance().DeleteString(FormId, IDName, LangCode);
        }

        public int AddGroup(int FormId, string GroupIdName, string GroupControlName, int GroupNo)
        {
            // GroupNo is stored as given; nothing here checks it for duplicates or order.
            if (!IsValidIdName(GroupIdName) || string.IsNullOrEmpty(GroupControlName) || GroupControlName.Length > MAX_ControlName)
            {
                throw (new Exception("belmerix.Data.Form: AddGroup verify fail"));
            }
            return DataProvider.Instance().AddGroup(FormId, GroupIdName, GroupControlName, GroupNo);
        }

        public int AddQuestion(int GroupId, string QuestionIdName, 
            string DisplayStyle, bool Required, string DNNProperty, string DefaultValue,
            string QuestionControlName, string QuestionTypeName, int QuestionNo)
        {
            // DNNProperty and DefaultValue may be empty but not null. DisplayStyle, the control
            // name and the type name must be non-empty. The question type name is held to
            // MAX_ControlName.
            if (!IsValidIdName(QuestionIdName)
                || string.IsNullOrEmpty(DisplayStyle) || DNNProperty == null || DefaultValue == null
                || string.IsNullOrEmpty(QuestionControlName) || string.IsNullOrEmpty(QuestionTypeName)
                || DisplayStyle.Length > MAX_Question_DisplayStyle || DNNProperty.Length > MAX_Question_DNNProperty
                || QuestionControlName.Length > MAX_ControlName || QuestionTypeName.Length > MAX_ControlName)
            {
                throw (new Exception("belmerix.Data.Form: AddQuestion verify fail"));
            }
            return DataProvider.Instance().AddQuestion(GroupId, QuestionIdName, DisplayStyle, Required, DNNProperty, DefaultValue, QuestionControlName, QuestionTypeName, QuestionNo);
        }

        public void AddQuestionOption(int QuestionId, string QuestionOptionIdName, string QuestionOption, bool Specify, bool Checked, string Javascript)
        {
            // A null Javascript becomes an empty string before the check, so callers may omit it.
            // The option text may be empty but not null.
            if (Javascript == null)
            {
                Javascript = "";
            }
            if (!IsValidIdName(QuestionOptionIdName)
                || QuestionOption == null || QuestionOption.Length > MAX_Option_Option)
            {
                throw (new Exception("belmerix.Data.Form: AddQuestionOption verify fail"));
            }
            DataProvider.Instance().AddQuestionOption(QuestionId, QuestionOptionIdName, QuestionOption, Specify, Checked, Javascript);
        }

        public void AddQuestionDepend(int QuestionId, string DependsOnQuestionIdName, string ComparisonType, string ComparisonOperator, string ComparisonValue)
        {
            // All three comparison parts must be non-empty, so a dependency comparing against an
            // empty value cannot be stored. Nothing in this method checks that the named question
            // exists.
            if (!IsValidIdName(DependsOnQuestionIdName)
                || string.IsNullOrEmpty(ComparisonType) || string.IsNullOrEmpty(ComparisonOperator) || string.IsNullOrEmpty(ComparisonValue)
                || ComparisonType.Length > MAX_Depends_ComparisonType || ComparisonOperator.Length > MAX_Depends_ComparisonOperator || ComparisonValue.Length > MAX_Depends_ComparisonValue)
            {
                throw (new Exception("belmerix.Data.Form: AddQuestionDepend verify fail"));
            }
            DataProvider.Instance().AddQuestionDepend(QuestionId, DependsOnQuestionIdName, ComparisonType, ComparisonOperator, ComparisonValue);
        }

        public int AddResultSet(string FormIdName, int PortalId, int UserId, string UserName, string LangCode,
            bool Validates, bool Authorised, string IPaddress, string Action)
        {
            // The exception message carries the rejected values so a failing input can be traced.
            // The form is passed by id name, so result sets are tied to the form's id name rather
            // than its numeric id.
            if (!IsValidIdName(FormIdName) || UserName == null || LangCode == null || IPaddress == null
                || UserName.Length > MAX_ResultSet_UserName || LangCode.Length > MAX_LangCode || IPaddress.Length > MAX_ResultSet_IPaddress)
            {
                throw (new Exception("belmerix.Data.Form: AddResultSet verify fail " + FormIdName + ":" + UserName + ":" + LangCode + ":" + IPaddress));
            }
            return DataProvider.Instance().AddResultSet(FormIdName, PortalId, UserId, UserName, LangCode, Validates, Authorised, IPaddress, Action);
        }

        public void AddResult(int ResultSetId, string GroupIdName, string QuestionIdName, string OptionIdName, string val)
        {
            // Only the three id names are checked; the answer value itself is passed on as given,
            // including null.
            if (!IsValidIdName(GroupIdName) || !IsValidIdName(QuestionIdName) || !IsValidIdName(OptionIdName))
            {
                throw (new Exception("belmerix.Data.Form: AddResult verify fail"));
            }
            DataProvider.Instance().AddResult(ResultSetId, GroupIdName, QuestionIdName, OptionIdName, val);
        }

        /// <summary>
        /// Fills the ref outputs from the user's result sets in the order the provider returns
        /// them, treating the first row as the last submission. Example: rows for set 9 (not
        /// authorised), then set 7 (authorised), then set 4 give LastResultSetId 9 and
        /// LastAuthorised false. When the caller passed a list, LastResultsAuthorised holds the
        /// answers of set 7.
        /// </summary>
        public List<ResultInfo> GetLastResults(string FormIdName, int PortalId, int UserId, bool ShowDeleted, ref int LastResultSetId
            , ref bool LastValidates, ref bool LastAuthorised, ref List<ResultInfo> LastResultsAuthorised, ref DateTime SubmitResultTime)
        {
            if (!IsValidIdName(FormIdName))
            {
                throw (new Exception("belmerix.Data.Form: GetLastResults verify fail"));
            }
            // A negative user id returns null before any ref output is touched, so callers keep
            // whatever values they passed in.
            if (UserId < 0)
            {
                return null;
            }
            // The outputs are reset so that, when no row exists, they read 0 and false.
            // SubmitResultTime is not reset and changes only when a row exists.
            LastResultSetId = 0;
            LastValidates = false;
            LastAuthorised = false;
            List<ResultInfo> LastResults = null;
            IDataReader rdr2 = DataProvider.Instance().GetLastResultSet(FormIdName, PortalId, UserId, ShowDeleted);
            if (rdr2.Read())
            {
                LastResultSetId = (int)rdr2["ResultSetId"];
                LastValidates = (bool)rdr2["Validates"];
                LastAuthorised = (bool)rdr2["Authorised"];
                SubmitResultTime = (DateTime)rdr2["ResultTime"];
                LastResults = CBO.FillCollection<ResultInfo>(DataProvider.Instance().GetLastResults(LastResultSetId));
            }
            // Passing a non-null list asks for the most recent authorised answers. The scan
            // resumes after the first row, so that row never supplies this list even when it is
            // authorised. If no later row is authorised, the caller's list is returned unchanged.
            if (LastResultsAuthorised != null)
            {
                while (rdr2.Read())
                {
                    int RsetId = (int)rdr2["ResultSetId"];
                    bool Auth = (bool)rdr2["Authorised"];
                    if (Auth)
                    {
                        LastResultsAuthorised = CBO.FillCollection<ResultInfo>(DataProvider.Instance().GetLastResults(RsetId));
                        break;
                    }
                }
            }
            // The reader is closed only after both passes, because the second pass continues
            // reading from where the first stopped.
            rdr2.Close();
            // Null here means the user has no result set for this form.
            return LastResults;

        }

        /// <summary>
        /// Unlike the overload above, this takes a set id directly and does no id name check.
        /// </summary>
        public List<ResultInfo> GetLastResults(int LastResultSetId)
        {
            return CBO.FillCollection<ResultInfo>(DataProvider.Instance().GetLastResults(LastResultSetId));
        }

        public List<ResultSetInfo> GetResultSets(string FormIdName, int PortalId, bool ShowDeleted, string UserSearch)
        {
            if (!IsValidIdName(FormIdName))
            {
                throw (new Exception("belmerix.Data.Form: GetResultSets verify fail"));
            }
            return CBO.FillCollection<ResultSetInfo>(DataProvider.Instance().GetResultSets(FormIdName, PortalId, ShowDeleted, UserSearch));
        }

        public List<ResultSetInfo> GetResultSetsToModerate(string FormIdName, int PortalId, string UserSearch)
        {
            if (!IsValidIdName(FormIdName))
            {
                throw (new Exception("belmerix.Data.Form: GetResultSetsToModerate verify fail"));
            }
            return CBO.FillCollection<ResultSetInfo>(DataProvider.Instance().GetResultSetsToModerate(FormIdName, PortalId, UserSearch));
        }

        /// <summary>
        /// Makes the same provider call as GetLastResults(int), so both return the same answers for
        /// a given set id.
        /// </summary>
        public List<ResultInfo> GetResultsForResultSetId(int ResultSetId)
        {
            return CBO.FillCollection<ResultInfo>(DataProvider.Instance().GetLastResults(ResultSetId));
        }

        public void DeleteResultSet(int ResultSetId)
        {
            DataProvider.Instance().DeleteResultSet(ResultSetId);
        }

        /// <summary>
        /// The flag is passed as given, so calling with false clears it again; the ShowDeleted
        /// arguments of the query methods are passed on to the provider.
        /// </summary>
        public void SetResultSetDeletedFlag(int ResultSetId, bool Deleted)
        {
            DataProvider.Instance().SetResultSetDeletedFlag(ResultSetId, Deleted);
        }

        public List<ResultSetInfo> GetResultSetsForUser(string FormIdName, int PortalId, int UserId, bool ShowDeleted)
        {
            
            // Loads every set of the form in the portal, filters by user in memory, then makes one
            // extra provider call per matching set to attach its answers. A user with 3 sets
            // therefore costs 4 calls.
            List<ResultSetInfo> rsetinfoall = this.GetResultSets(FormIdName, PortalId, ShowDeleted, null);
            List<ResultSetInfo> rsetinfoUserSpecific = new List<ResultSetInfo>();
            foreach (ResultSetInfo rsetinfo1 in rsetinfoall)
            {
                if (rsetinfo1.UserId == UserId)
                {
                    rsetinfo1.Results = this.GetResultsForResultSetId(rsetinfo1.ResultsetId);
                    rsetinfoUserSpecific.Add(rsetinfo1);
                }
            }
            return rsetinfoUserSpecific;
        }

        public int GetResultSetsCountForUser(string FormIdName, int PortalId, int UserId, bool ShowDeleted)
        {

            // Uses the same in-memory filter as GetResultSetsForUser but loads no answers, so both
            // give matching counts for the same stored data.
            List<ResultSetInfo> rsetinfoall = this.GetResultSets(FormIdName, PortalId, ShowDeleted, null);
            int ResultSetsCount = 0;
            foreach (ResultSetInfo rsetinfo1 in rsetinfoall)
            {
                if (rsetinfo1.UserId == UserId)
                {
                    ResultSetsCount = ResultSetsCount + 1;
                }
            }
            return ResultSetsCount;
        }


        /// <summary>
        /// IPortable is used so that any DNN module that implements this
        /// interface will be portable.  ExportModule is called when the user
        /// decides to export the module to a template.  ImportModule is called
        /// when the user decides to import a previously exported module template.
        /// </summary>
        public string ExportModule(int ModuleId)
        {
            // The XML is built by joining strings. Values that may hold markup characters are
            // encoded; id names cannot hold any. Element names and nesting must match what
            // ImportModule reads.
            string SerializedForm = "";

            // data is stored as an xml string serialize (I didn't want to stray from xml)

            FormInfo fi = GetForm(ModuleId);
            // Numbers are written in their default string form and booleans as 'True' or 'False',
            // the forms int.Parse and bool.Parse read back in ImportModule.
            SerializedForm += "<Belmerix_Form>\r\n";
            SerializedForm += "<FormType>" + fi.FormType + "</FormType>\r\n";

            SerializedForm += "<FormIdName>" + fi.FormIdName + "</FormIdName>\r\n";
            SerializedForm += "<DefaultLangCode>" + fi.DefaultLangCode + "</DefaultLangCode>\r\n";
            // HtmlEncode escapes markup characters such as '<' and '&' so that free text stays
            // inside its element; the XML parser turns the entities back into characters on
            // import.
            SerializedForm += "<ThankYouUrl>" + HttpUtility.HtmlEncode(fi.ThankYouUrl) + "</ThankYouUrl>\r\n";
            SerializedForm += "<EmailTo>" + HttpUtility.HtmlEncode(fi.EmailTo) + "</EmailTo>\r\n";
            SerializedForm += "<FormHookControl>" + fi.FormHookControl + "</FormHookControl>\r\n";
            SerializedForm += "<CssFile>" + fi.CssFile + "</CssFile>\r\n";

            // the strings in the form
            List<StringInfo> Strings = GetAllStrings(fi.FormId);
            // Every language row of every string is written, so import rebuilds all translations
            // rather than only the best match.
            foreach (StringInfo si in Strings)
            {
                SerializedForm += "<string>\r\n";

                SerializedForm += "<IDName>" + si.IDName + "</IDName>\r\n";
                SerializedForm += "<LangCode>" + si.LangCode + "</LangCode>\r\n";
                SerializedForm += "<Text>" + HttpUtility.HtmlEncode(si.Text) + "</Text>\r\n";
                SerializedForm += "<Help>" + HttpUtility.HtmlEncode(si.Help) + "</Help>\r\n";

                SerializedForm += "</string>\r\n";
            }
            // the groups in the form
            List<GroupInfo> Groups = GetGroups(fi.FormId);
            // The nesting of groups, questions, options and depends matches the way ImportModule
            // walks them. Children are fetched by their parent's database id, which is not written
            // out, because import assigns new ids.
            foreach (GroupInfo gi in Groups)
            {
                SerializedForm += "<group>\r\n";

                SerializedForm += "<GroupIdName>" + gi.GroupIdName + "</GroupIdName>\r\n";
                SerializedForm += "<GroupControlName>" + gi.GroupControlName + "</GroupControlName>\r\n";
                SerializedForm += "<GroupNo>" + gi.GroupNo + "</GroupNo>\r\n";

                // the questions in the group
                List<QuestionInfo> Questions = GetQuestions(gi.GroupId);
                foreach (QuestionInfo qi in Questions)
                {
                    SerializedForm += "<question>\r\n";

                    SerializedForm += "<QuestionIdName>" + qi.QuestionIdName + "</QuestionIdName>\r\n";
                    SerializedForm += "<DisplayStyle>" + qi.DisplayStyle + "</DisplayStyle>\r\n";
                    SerializedForm += "<Required>" + qi.Required + "</Required>\r\n";
                    SerializedForm += "<DNNProperty>" + qi.DNNProperty + "</DNNProperty>\r\n";
                    SerializedForm += "<DefaultValue>" + HttpUtility.HtmlEncode(qi.DefaultValue) + "</DefaultValue>\r\n";
                    SerializedForm += "<QuestionControlName>" + qi.QuestionControlName + "</QuestionControlName>\r\n";
                    SerializedForm += "<QuestionTypeName>" + qi.QuestionTypeName + "</QuestionTypeName>\r\n";
                    SerializedForm += "<QuestionNo>" + qi.QuestionNo + "</QuestionNo>\r\n";

                    // the question options
                    List<QuestionOptionInfo> QuestionOptions = GetQuestionOptions(qi.QuestionId);
                    // Options and depends are written inside the question element, so SelectNodes
                    // on import finds them as direct children of that question.
                    foreach (QuestionOptionInfo qoi in QuestionOptions)
                    {
                        SerializedForm += "<questionoption>\r\n";

                        SerializedForm += "<QuestionOptionIdName>" + qoi.QuestionOptionIdName + "</QuestionOptionIdName>\r\n";
                        SerializedForm += "<QuestionOption>" + HttpUtility.HtmlEncode(qoi.QuestionOption) + "</QuestionOption>\r\n";
                        SerializedForm += "<Specify>" + qoi.Specify + "</Specify>\r\n";
                        SerializedForm += "<Checked>" + qoi.Checked + "</Checked>\r\n";
                        SerializedForm += "<Javascript>" + HttpUtility.HtmlEncode(qoi.Javascript) + "</Javascript>\r\n";

                        SerializedForm += "</questionoption>\r\n";
                    }

                    // the question Depends
                    List<QuestionDependInfo> QuestionDepends = GetQuestionDepends(qi.QuestionId);
                    foreach (QuestionDependInfo qdi in QuestionDepends)
                    {
                        SerializedForm += "<questiondepend>\r\n";

                        SerializedForm += "<DependsOnQuestionIdName>" + qdi.DependsOnQuestionIdName + "</DependsOnQuestionIdName>\r\n";
                        SerializedForm += "<ComparisonType>" + qdi.ComparisonType + "</ComparisonType>\r\n";
                        SerializedForm += "<ComparisonOperator>" + qdi.ComparisonOperator + "</ComparisonOperator>\r\n";
                        SerializedForm += "<ComparisonValue>" + HttpUtility.HtmlEncode(qdi.ComparisonValue) + "</ComparisonValue>\r\n";

                        SerializedForm += "</questiondepend>\r\n";
                    }

                    SerializedForm += "</question>\r\n";
                }
                

                SerializedForm += "</group>\r\n";
            }

            // The root must stay Belmerix_Form, the name ImportModule passes to
            // Globals.GetContent.
            SerializedForm += "</Belmerix_Form>\r\n";

            return SerializedForm;

        }

        public void ImportModule(int ModuleId, string Content, string Version, int UserId)
        {
            // FormId stays 0 until AddForm returns, which tells the catch block whether there is a
            // new form to remove.
            int FormId = 0;
            try
            {
                // the content will be xml that is exactly the same as what export saves in SerializedForm above

                XmlNode RootNode = Globals.GetContent(Content, "Belmerix_Form");
                
                // Required elements are read with GetNodeText, which throws when one is missing.
                // The parse calls throw on text that is not a number, and either failure goes to
                // the catch block.
                int FormType = int.Parse(GetNodeText(RootNode, "FormType"));

                string FormIdName = GetNodeText(RootNode, "FormIdName");
                string DefaultLangCode = GetNodeText(RootNode, "DefaultLangCode");
                string ThankYouUrl = GetNodeText(RootNode, "ThankYouUrl");
                string EmailTo = GetNodeText(RootNode, "EmailTo");
                // These two elements are optional and become empty strings when missing.
                string FormHookControl = GetEmptyNodeText(RootNode, "FormHookControl");
                string CssFile= GetEmptyNodeText(RootNode, "CssFile");
                // AddForm runs its own checks, so an invalid id name or an over-long language code
                // in the content also aborts the import.
                FormId = AddForm(ModuleId, FormIdName, FormType, DefaultLangCode, UserId, ThankYouUrl, EmailTo, FormHookControl, CssFile);

                // the strings in the form
                foreach (XmlNode stringNode in RootNode.SelectNodes("string"))
                {
                    // GetNodeText never returns null, so an empty Text or Help element gives an
                    // empty string, which AddString accepts.
                    string IDName = GetNodeText(stringNode, "IDName");
                    string LangCode = GetNodeText(stringNode, "LangCode");
                    string Text = HttpUtility.HtmlDecode(GetNodeText(stringNode, "Text"));
                    string Help = HttpUtility.HtmlDecode(GetNodeText(stringNode, "Help"));
                    AddString(FormId, IDName, LangCode, Text, Help);
                }
                
                // the groups in the form
                foreach (XmlNode groupNode in RootNode.SelectNodes("group"))
                {
                    string GroupIdName = GetNodeText(groupNode, "GroupIdName");
                    string GroupControlName = GetNodeText(groupNode, "GroupControlName");
                    int GroupNo = int.Parse(GetNodeText(groupNode, "GroupNo"));
                    // The questions below attach to this new group id, so each group must be
                    // inserted before its questions.
                    int GroupId = AddGroup(FormId, GroupIdName, GroupControlName, GroupNo);

                    // the questions in a group
                    foreach (XmlNode questionNode in groupNode.SelectNodes("question"))
                    {
                        string QuestionIdName = GetNodeText(questionNode, "QuestionIdName");
                        string DisplayStyle = GetNodeText(questionNode, "DisplayStyle");
                        bool Required = bool.Parse(GetNodeText(questionNode, "Required"));
                        string DefaultValue = GetNodeText(questionNode, "DefaultValue");
                        string QuestionControlName = GetNodeText(questionNode, "QuestionControlName");
                        string QuestionTypeName = GetNodeText(questionNode, "QuestionTypeName");
                        int QuestionNo = int.Parse(GetNodeText(questionNode, "QuestionNo"));
                        // DNNProperty is optional and becomes an empty string when missing, which
                        // AddQuestion accepts.
                        string DNNProperty = GetEmptyNodeText(questionNode, "DNNProperty");
                        
                        int QuestionId = AddQuestion(GroupId, QuestionIdName, DisplayStyle, Required, DNNProperty, DefaultValue, QuestionControlName, QuestionTypeName, QuestionNo);

                        // the options in a question
                        foreach (XmlNode qoptionNode in questionNode.SelectNodes("questionoption"))
                        {
                            string QuestionOptionIdName = GetNodeText(qoptionNode, "QuestionOptionIdName");
                            // the version number in the format is important here
                            XmlNode QuestionOptionNo = qoptionNode.SelectSingleNode("QuestionOptionNo");
                            string QuestionOption = null;
                            // When a QuestionOptionNo element is present, its text becomes the
                            // option text and QuestionOption is not read; otherwise QuestionOption
                            // must be present.
                            if (QuestionOptionNo != null)
                            {
                                QuestionOption = QuestionOptionNo.InnerText;
                            }
                            else
                            {
                                QuestionOption = GetNodeText(qoptionNode, "QuestionOption");
                            }
                            bool Specify = bool.Parse(GetNodeText(qoptionNode, "Specify"));
                            bool Checked = bool.Parse(GetNodeText(qoptionNode, "Checked"));
                            // Javascript is required in the content here, even though
                            // AddQuestionOption itself would accept a null.
                            string Javascript = GetNodeText(qoptionNode, "Javascript");
                        
                            AddQuestionOption(QuestionId, QuestionOptionIdName, QuestionOption, Specify, Checked, Javascript);
                        }
                        // the depends of a question
                        foreach (XmlNode qdependNode in questionNode.SelectNodes("questiondepend"))
                        {
                            string DependsOnQuestionIdName = GetNodeText(qdependNode, "DependsOnQuestionIdName");
                            string ComparisonType = GetNodeText(qdependNode, "ComparisonType");
                            string ComparisonOperator = GetNodeText(qdependNode, "ComparisonOperator");
                            string ComparisonValue = GetNodeText(qdependNode, "ComparisonValue");
                            
                            // The depended-on question is named by id name, so it may appear later
                            // in the content without affecting this insert.
                            AddQuestionDepend(QuestionId, DependsOnQuestionIdName, ComparisonType, ComparisonOperator, ComparisonValue);
                        }
                    }
                }

                // remove the forms the module had before, now that the new one is whole: GetForm
                // gives the oldest first
                for (FormInfo OldForm = GetForm(ModuleId); OldForm.FormId != FormId; OldForm = GetForm(ModuleId))
                {
                    // Each pass reads the first form again, because deleting one makes the next
                    // older form come first. With old forms 3 and 5 and new form 8, it deletes 3,
                    // then 5, and stops at 8.
                    DeleteForm(ModuleId, OldForm.FormId);
                }
            }
            catch (Exception ex)
            {
                // a part-imported form goes, and the module keeps the form it had
                if (FormId != 0)
                {
                    DeleteForm(ModuleId, FormId);
                }
                // The exception is logged through DNN and then thrown again, so the caller still
                // sees the import fail.
                Exceptions.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the InnerText of the first child matching nodeName, which joins the text of all
        /// its descendants. A missing element throws with a message listing each child of the
        /// parent as name:text, showing what the content held.
        /// </summary>
        private string GetNodeText(XmlNode parent, string nodeName)
        {
            XmlNode node = parent.SelectSingleNode(nodeName);
            if (node == null)
            {
                // error handling code
                // report  what attributes are in the node that is searched
                string err = "No element '" + nodeName + "' in node '" + parent.Name + "'";
                // Building this listing is guarded, so a failure while reading the children never
                // hides the missing-element error.
                try
                {
                    foreach (XmlNode nodepart in parent)
                    {
                        err += " [" + nodepart.Name + ":" + nodepart.InnerText + "]";
                    }
                }
                catch (Exception) { }
                throw new Exception(err);
            }
            return node.InnerText;
        }
        /// <summary>
        /// Same lookup without the error. A missing element and an empty one both give an empty
        /// string, so callers cannot tell them apart.
        /// </summary>
        private string GetEmptyNodeText(XmlNode parent, string nodeName)
        {
            XmlNode node = parent.SelectSingleNode(nodeName);
            if (node == null)
            {
                return "";
            }
            return node.InnerText;
        }

    }
}
