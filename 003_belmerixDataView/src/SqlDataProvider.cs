/*
 * SQL Server implementation of the form-view queries. The constructor reads the default "data"
 * provider's settings, resolves the connection string and normalises the owner and qualifier
 * prefixes. Each query method then prefixes a stored procedure name and runs it through
 * SqlHelper.ExecuteReader, returning the open reader for the caller to consume.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Framework;
using Microsoft.ApplicationBlocks.Data;

namespace belmerix.Data.View
{
	///<summary>
	/// Summary description for SqlDataProvider.
	///</summary>
	public class SqlDataProvider : DataProvider
	{

		#region Private Members

		private const string ProviderType = "data";
		private const string ModuleQualifier = "belmerix_";

		/// <summary>
		/// Loaded from the DotNetNuke provider configuration when the field initialiser runs,
		/// before the constructor body reads the default provider from it.
		/// </summary>
		private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
		private string _connectionString;
		private string _providerPath;
		private string _objectQualifier;
		private string _databaseOwner;

		#endregion

		#region Constructors

		public SqlDataProvider()
		{

			// Read the configuration specific information for this provider
			Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));

			// Read the attributes for this provider

            // check for connection string
            if (objProvider.Attributes["connectionStringName"] != "" && System.Configuration.ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]] != null)
            {
                _connectionString = System.Configuration.ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]].ConnectionString;
            }
            else // check for connection string in <appsettings>
                if (objProvider.Attributes["connectionStringName"] != "" && !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]))
            {
                _connectionString = System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];
            }
            else
			{
			    _connectionString = objProvider.Attributes["connectionString"];
            }


			_providerPath = objProvider.Attributes["providerPath"];
			_objectQualifier = objProvider.Attributes["objectQualifier"];

			// Ensures the qualifier ends in an underscore, e.g. "dnn" becomes "dnn_"; an empty
			// qualifier stays empty, so no stray separator is added.
			if (_objectQualifier != "" && _objectQualifier.EndsWith("_") == false) 
			{
				_objectQualifier += "_";
			}

			_databaseOwner = objProvider.Attributes["databaseOwner"];

			// Same rule for the owner with a dot, e.g. "dbo" becomes "dbo."; an empty owner leaves
			// the name unqualified.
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
		/// Builds names such as "dbo.dnn_belmerix_Data_View_GetForm"; the stored procedures must be
		/// created with this exact prefix.
		/// </summary>
		private string GetFullyQualifiedName(string name)
		{
			// With an empty owner and qualifier, the name "Data_View_GetForms" yields
			// "belmerix_Data_View_GetForms"; the module prefix is always added.
			return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
		}

		private object GetNull(object Field)
		{
			// Null.GetNull maps a DotNetNuke null placeholder such as Null.NullInteger to
			// DBNull.Value for use as a SQL parameter and returns other values unchanged.
			return Null.GetNull(Field, DBNull.Value);
		}

		#endregion

		#region Public Methods

		public override IDataReader GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId) {

			// SqlHelper discovers the procedure's parameters and assigns these values by position,
			// so the argument order must match the procedure's parameter order; the returned
			// reader stays open and belongs to the caller.
			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetLastAuthorisedProfileResultSet"), PortalId, FormIdName, UserId);

		}

		public override IDataReader GetResultsForResultSetId(int ResultSetId) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetResultsForResultSetId"), ResultSetId);

		}

		public override IDataReader GetForm(string FormIdName, int PortalId) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetForm"), FormIdName, PortalId);

		}

		public override IDataReader GetForms(int PortalId) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetForms"), PortalId);
		}

		public override IDataReader GetFormDefinition(int FormId) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetFormDefinition"), FormId);

		}

		public override IDataReader GetResultSet(int ResultSetId, int PortalId) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetResultSet"), ResultSetId, PortalId);

		}

		public override IDataReader GetStrings(int FormId, string DefaultLangCode) {

			return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_View_GetStrings"), FormId, DefaultLangCode);

		}

		#endregion

	}
}
