/*
 * Implements the data contract against SQL Server through the Data Application Block. Each query
 * runs a stored procedure by name, passes its arguments in order and returns the open reader. The
 * constructor reads the default data provider's settings once per instance. They fix the
 * connection string and the owner and qualifier prefixes that GetFullyQualifiedName joins to every
 * procedure name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;


namespace belmerix.Data.List 
{
    public class SqlDataProvider : DataProvider 
    {
        private const string ProviderType = "data";
        private const string ModuleQualifier = "belmerix_";

        /// <summary>
        /// Read when each instance is created. The attributes of the default provider named here
        /// supply every setting the constructor reads.
        /// </summary>
        private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
        private string _connectionString;
        private string _providerPath;
        private string _objectQualifier;
        private string _databaseOwner;

        public SqlDataProvider() {
            Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
            // The connection string is resolved in order: a named entry in connectionStrings, then
            // an appSettings key of that name, then the provider's own connectionString attribute.
            if (objProvider.Attributes["connectionStringName"] != "" && ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]] != null)
            {
                // get from connectionStrings
                ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]];
                _connectionString = connectionStringSettings.ConnectionString;
            }
            else if (objProvider.Attributes["connectionStringName"] != "" && !String.IsNullOrEmpty(ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]))
            {
                // get from appSettings
                _connectionString = ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];
            }
            else
            {
                // get connection string directly from connectionString
                _connectionString = objProvider.Attributes["connectionString"];
            }
            _providerPath = objProvider.Attributes["providerPath"];
            _objectQualifier = objProvider.Attributes["objectQualifier"];
            // Adds the separator so names join cleanly: owner "dbo" and qualifier "dnn" give
            // "dbo.dnn_belmerix_Data_List_GetForm".
            if (_objectQualifier != "" && _objectQualifier.EndsWith("_") == false)
            {
                _objectQualifier += "_";
            }
            _databaseOwner = objProvider.Attributes["databaseOwner"];
            // Likewise for the owner: "dbo" becomes "dbo." so it joins directly onto the
            // qualifier.
            if (_databaseOwner != "" && _databaseOwner.EndsWith(".") == false)
            {
                _databaseOwner += ".";
            } 
        }

        public string ConnectionString {
            get { return _connectionString; }
        }
        public string ProviderPath {
            get { return _providerPath; }
        }
        public string ObjectQualifier {
            get { return _objectQualifier; }
        }
        public string DatabaseOwner {
            get { return _databaseOwner; }
        }

        private string GetFullyQualifiedName(string name) {
            // Either prefix may be empty, leaving "belmerix_Data_List_GetForm" when neither is
            // configured.
            return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
        }

        /// <summary>
        /// Returns DBNull.Value when Field equals DotNetNuke's null placeholder for its type, and
        /// Field itself otherwise.
        /// </summary>
        private object GetNull(object Field) {
            return DotNetNuke.Common.Utilities.Null.GetNull(Field, DBNull.Value);
        }

        #region Forms

        public override IDataReader GetForm(string FormIdName, int PortalId)
        {
            // SqlHelper derives the procedure's parameters and assigns these values by position,
            // so argument order must match the procedure's declaration. The connection closes when
            // the caller closes the returned reader.
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetForm"), FormIdName, PortalId);
        }

        public override IDataReader GetForms(int PortalId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetForms"), PortalId);
        }

        public override IDataReader GetFormDefinition(int FormId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetFormDefinition"), FormId);
        }

        public override IDataReader GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetLastAuthorisedProfileResultSet"), PortalId, FormIdName, UserId);
        }

        public override IDataReader GetStrings(int FormId, string DefaultLangCode)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetStrings"), FormId, DefaultLangCode);
        }

        #endregion

        #region Results

        public override IDataReader GetResultsForResultSetId(int ResultSetId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetResultsForResultSetId"), ResultSetId);
        }

        public override IDataReader GetResultSets(int PortalId, string FormIdName, string QuestionIdName, string SearchAnywhere)
        {
            // ResultSets passes null here for an empty question name or search text. How those
            // values narrow the results is decided inside the procedure.
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetResultSets"), PortalId, FormIdName, QuestionIdName, SearchAnywhere);
        }

        public override IDataReader GetResultSet(int ResultSetId, int PortalId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("Data_List_GetResultSet"), ResultSetId, PortalId);
        }

        #endregion
    }
}
