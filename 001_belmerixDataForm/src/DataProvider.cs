/*
 * Declares the data-access contract for forms, their localized strings, groups, questions,
 * options, dependencies and stored result sets, and holds one shared instance of it. The static
 * constructor runs once, before any static member is used, and builds the concrete provider
 * through DotNetNuke's Reflection.CreateObject. Instance() then hands out that same object on
 * every call. Read methods return IDataReader row sets for the caller to consume. Write methods
 * take plain values, and some of them return an int.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke;
using DotNetNuke.Framework;

namespace belmerix.Data.Form
{
    public abstract class DataProvider
    {
        // singleton reference to the instantiated object 
        private static DataProvider objProvider = null;

        // constructor
        static DataProvider()
        {
            CreateProvider();
        }

        // dynamically create provider
        private static void CreateProvider()
        {
            // The "data" provider type and this namespace tell CreateObject which configured
            // subclass to build. The cast throws if the built object is not a DataProvider.
            objProvider = (DataProvider)Reflection.CreateObject("data", "belmerix.Data.Form", "");
        }

        // return the provider
        public static DataProvider Instance()
        {
            // Creation is not lazy here: by the time this runs, the static constructor has already
            // filled objProvider, so every caller shares one object.
            return objProvider;
        }

        public abstract IDataReader GetForm(int ModuleId);
        /// <summary>
        /// Both the form's default language and the user's language are passed, so an
        /// implementation can resolve each string for either of them.
        /// </summary>
        public abstract IDataReader GetStrings(int FormId, string DefaultLangCode, string UserLangCode);
        public abstract IDataReader GetGroups(int FormId);
        public abstract IDataReader GetQuestions(int GroupId);
        public abstract IDataReader GetQuestionOptions(int QuestionId);
        public abstract IDataReader GetQuestionDepends(int QuestionId);
        public abstract IDataReader GetAllStrings(int FormId);

        public abstract void DeleteForm(int ModuleId, int FormId);

        public abstract int AddForm(int ModuleId, string FormIdName, int FormType, string DefaultLangCode, int UserId,
            string ThankYouUrl, string EmailTo, string FormHookControl, string CssFile);
        public abstract void AddString(int FormId, string IDName, string LangCode, string Text, string Help);
        public abstract void DeleteString(int FormId, string IDName, string LangCode);
        public abstract int AddGroup(int FormId, string GroupIdName, string GroupControlName, int GroupNo);

        public abstract int AddQuestion(int GroupId, string QuestionIdName, string DisplayStyle,
            bool Required, string DNNProperty, string DefaultValue, string QuestionControlName, string QuestionTypeName, int QuestionNo);
        public abstract void AddQuestionOption(int QuestionId, string QuestionOptionIdName, string QuestionOption, bool Specify, bool Checked, string Javascript);
        public abstract void AddQuestionDepend(int QuestionId, string DependsOnQuestionIdName, string ComparisonType, string ComparisonOperator, string ComparisonValue);
        /// <summary>
        /// Result sets are keyed by FormIdName and PortalId rather than by FormId, the same keys
        /// the result-set readers below take.
        /// </summary>
        public abstract int AddResultSet(string FormIdName, int PortalId, int UserId, string UserName, string LangCode, bool Validates,
            bool Authorised, string IPaddress, string Action);
        public abstract void AddResult(int ResultSetId, string GroupIdName, string QuestionIdName, string OptionIdName, string val);
        public abstract IDataReader GetLastResultSet(string FormIdName, int PortalId, int UserId, bool ShowDeleted);
        public abstract IDataReader GetLastResults(int ResultSetId);
        public abstract IDataReader GetResultSets(string FormIdName, int PortalId, bool ShowDeleted, string UserSearch);
        public abstract IDataReader GetResultSetsToModerate(string FormIdName, int PortalId, string UserSearch);
        public abstract void DeleteResultSet(int ResultSetId);
        public abstract void SetResultSetDeletedFlag(int ResultSetId, bool Deleted);
    }
}
