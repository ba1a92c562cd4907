/*
 * Reads the connection string, object qualifier and database owner from the default "data"
 * provider in the configuration. Each data call then runs as a stored procedure through the Data
 * Application Block's SqlHelper. Every method builds the procedure name with GetFullyQualifiedName
 * and passes its arguments by position, so their order must match the procedure's parameter order.
 * Readers are returned open for the caller to consume and close. The Add methods that return an
 * int read the new value from ExecuteScalar. Configuration is read once per instance, in the field
 * initialiser and the constructor.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

using Microsoft.ApplicationBlocks.Data;
using DotNetNuke;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;

namespace belmerix.Data.Form
{
	public class SqlDataProvider : DataProvider
	{
		// The constructor will initialize all private variables
		#region Private Members
		private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
		private const string ProviderType = "data";
		private string _connectionString;
		private string _providerPath;
		private string _objectQualifier;
		private string _databaseOwner;
        private const string ModuleQualifier = "belmerix_";
		#endregion

		#region Constructors
		/// <summary>
		/// Connection string precedence is a connectionStrings entry named by connectionStringName,
		/// then a non-empty appSettings value of that name, then the provider's own
		/// connectionString attribute. If a name exists in both sections, the connectionStrings
		/// entry wins.
		/// </summary>
		public SqlDataProvider() 
		{
			// Read the configuration specific information for this provider
			Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
            //we might have been supplied with a connectionStrings style connectionStringName reference
            if (objProvider.Attributes["connectionStringName"] != "" && System.Configuration.ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]] != null)
            {
                System.Configuration.ConnectionStringSettings connectionStringSetting = System.Configuration.ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]];
                _connectionString = connectionStringSetting.ConnectionString;
            }
            //could have been supplied with an appSettings style connectionStringName reference
            else if (objProvider.Attributes["connectionStringName"] != "" && !String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]))
            {
                _connectionString = System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];
            }
            else
            {
                // Used when connectionStringName is empty or matches neither configuration
                // section.
                _connectionString = objProvider.Attributes["connectionString"];
            }
			_providerPath = objProvider.Attributes["providerPath"];
			_objectQualifier = objProvider.Attributes["objectQualifier"];
			// Appends the separator so names join cleanly: "dnn" becomes "dnn_", "dnn_" is left
			// alone and an empty qualifier stays empty.
			if (_objectQualifier != "" && _objectQualifier.EndsWith("_") == false) 
			{
				_objectQualifier += "_";
			}
			_databaseOwner = objProvider.Attributes["databaseOwner"];
			// The same rule with a dot: "dbo" becomes "dbo.", while an empty owner adds nothing to
			// procedure names.
			if (_databaseOwner != "" && _databaseOwner.EndsWith(".") == false) 
			{
				_databaseOwner += ".";
			}
		}
		#endregion

		#region Properties
		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public string ProviderPath
		{
			get { return _providerPath; }
		}

		public string ObjectQualifier
		{
			get { return _objectQualifier; }
		}

		public string DatabaseOwner
		{
			get { return _databaseOwner; }
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// With owner "dbo.", qualifier "dnn_" and name "Data_Form_GetForm" this gives
		/// "dbo.dnn_belmerix_Data_Form_GetForm". The "belmerix_" prefix is always added, so every
		/// procedure must carry it.
		/// </summary>
		private string GetFullyQualifiedName(string name)
		{
			return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
		}

		private object GetNull(object Field)
		{
			// Passes the field to DNN's Null.GetNull with DBNull.Value as the value to use when
			// DNN treats the field as null.
			return Null.GetNull(Field, DBNull.Value);
		}
		#endregion

		#region Public Methods

		// Form
		
		public override IDataReader GetForm(int ModuleId)
		{
			// The returned reader owns the connection opened for it, so the caller must close it
			// to release that connection.
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetForm"), ModuleId);
		}

		public override IDataReader GetStrings(int FormId, string DefaultLangCode, string UserLangCode)
		{
			// Passes the form's default language code and then the user's, in the order the
			// procedure's parameters expect.
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetStrings"), 
				FormId, DefaultLangCode, UserLangCode);
		}

		public override IDataReader GetGroups(int FormId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetGroups"), FormId);
		}

		public override IDataReader GetQuestions(int GroupId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetQuestions"), GroupId);
		}

		public override IDataReader GetQuestionOptions(int QuestionId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetQuestionOptions"), QuestionId);
		}
		public override IDataReader GetQuestionDepends(int QuestionId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetQuestionDepends"), QuestionId);
		}

		public override IDataReader GetAllStrings(int FormId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetAllStrings"), FormId);
		}

		public override void DeleteForm(int ModuleId, int FormId)
		{
			// Calls the procedure named Data_Form_DeleteAllForm with both the module id and the
			// form id.
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_DeleteAllForm"), ModuleId, FormId);
		}

        public override int AddForm(int ModuleId, string FormIdName, int FormType, string DefaultLangCode, int UserId, string ThankYouUrl, string EmailTo, string FormHookControl, string CssFile)
		{
            // ExecuteScalar returns the first column of the first row the procedure yields.
            object cmdscalar = SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("Data_Form_AddForm"), 
				ModuleId, FormIdName, FormType, DefaultLangCode, UserId, ThankYouUrl, EmailTo, FormHookControl, CssFile);
            // Only a boxed int is accepted. A null result, or a number of another type such as
            // decimal or long, throws, so the procedure must return an SQL int.
            if (cmdscalar is int) return (int)(cmdscalar); else throw new Exception("belmerix.Data.Form AddForm type return error");
		}

		public override void AddString(int FormId, string IDName, string LangCode, string Text, string Help)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_AddString"), 
				FormId, IDName, LangCode, Text, Help);

		}

		public override void DeleteString(int FormId, string IDName, string LangCode)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_DeleteString"), 
				FormId, IDName, LangCode);

		}
		public override int AddGroup(int FormId, string GroupIdName, string GroupControlName, int GroupNo)
		{
			object cmdscalar = SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("Data_Form_AddGroup"), 
				FormId, GroupIdName, GroupControlName, GroupNo);
			// Same int check as AddForm, and the scalar is returned as the group id.
			if (cmdscalar is int) return (int)(cmdscalar); else throw new Exception("belmerix.Data.Form AddGroup type return error");
		}
        
        //DNNProperty is not an actual DNN property, it maps a fully qualified class and name within a class e.g.
        //.FirstName, .AddressX.Street etc.
        public override int AddQuestion(int GroupId, string QuestionIdName, string DisplayStyle, bool Required, string DNNProperty, string DefaultValue, string QuestionControlName, string QuestionTypeName, int QuestionNo)
		{
			object cmdscalar = SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("Data_Form_AddQuestion"), 
				GroupId, QuestionIdName, DisplayStyle, Required, DNNProperty, DefaultValue, QuestionControlName, QuestionTypeName, QuestionNo);
			// Same int check as AddForm.
			if (cmdscalar is int) return (int)(cmdscalar); else throw new Exception("belmerix.Data.Form AddQuestion type return error");
		}
		public override void AddQuestionOption(int QuestionId, string QuestionOptionIdName, string QuestionOption, bool Specify, bool Checked, string Javascript)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_AddQuestionOption"), 
				QuestionId, QuestionOptionIdName, QuestionOption, Specify, Checked, Javascript);
		}
		public override void AddQuestionDepend(int QuestionId, string DependsOnQuestionIdName ,string ComparisonType, string ComparisonOperator, string ComparisonValue)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_AddQuestionDepend"), 
				QuestionId, DependsOnQuestionIdName, ComparisonType, ComparisonOperator, ComparisonValue);
		}

        public override int AddResultSet(string FormIdName, int PortalId, int UserId, string UserName, string LangCode, bool Validates, bool Authorised, string IPaddress, string Action)
		{
			object cmdscalar = SqlHelper.ExecuteScalar(ConnectionString, GetFullyQualifiedName("Data_Form_AddResultSet"), 
				FormIdName, PortalId, UserId, UserName, LangCode, Validates, Authorised, IPaddress, Action);
			// Same int check as AddForm. The result set is keyed by the form's IdName and the
			// portal rather than a numeric form id, along with user, language, validation and
			// authorisation flags, IP address and action.
			if (cmdscalar is int) return (int)(cmdscalar); else throw new Exception("belmerix.Data.Form AddResultSet type return error");
		}

		public override void AddResult(int ResultSetId, string GroupIdName, string QuestionIdName, string OptionIdName, string val)
		{
			// Each call stores one value tagged with the group, question and option IdNames inside
			// the given result set.
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_AddResult"), 
				ResultSetId, GroupIdName, QuestionIdName, OptionIdName, val); 
		}

        public override IDataReader GetLastResultSet(string FormIdName, int PortalId, int UserId, bool ShowDeleted)
		{
			// The user id and the ShowDeleted flag are the last two procedure arguments, in that
			// order.
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetLastResultSet"), FormIdName, PortalId, UserId, ShowDeleted);
		}
		
		public override IDataReader GetLastResults(int ResultSetId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetLastResults"), ResultSetId);
		}

		public override IDataReader GetResultSets(string FormIdName, int PortalId, bool ShowDeleted, string UserSearch)
		{
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetResultSets"), FormIdName, PortalId, ShowDeleted, UserSearch);
		}

		public override IDataReader GetResultSetsToModerate(string FormIdName, int PortalId, string UserSearch)
		{
            // Takes no ShowDeleted flag, unlike GetResultSets; the other arguments are the same
            // and in the same order.
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_Form_GetResultSetsToModerate"), FormIdName, PortalId, UserSearch);
		}

		public override void DeleteResultSet(int ResultSetId)
		{
			// Calls the delete procedure for the set. SetResultSetDeletedFlag below is a separate
			// call that only passes a Deleted flag.
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_DeleteResultSet"), ResultSetId);
		}

		public override void SetResultSetDeletedFlag(int ResultSetId, bool Deleted)
		{
			// Passing false as Deleted sends false to the same procedure, so this one call both
			// sets and clears the flag.
			SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("Data_Form_SetResultSetDeletedFlag"), ResultSetId, Deleted);
		}

		#endregion
	}

}
