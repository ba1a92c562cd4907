/*
 * Defines the data-access contract for the list module. The static constructor builds one concrete
 * provider through the DotNetNuke reflection helper when the class is first used. Callers reach
 * that single object through Instance, and each query returns an IDataReader.
 */
using DotNetNuke;
using DotNetNuke.Framework.Providers;

namespace belmerix.Data.List
{
    public abstract class DataProvider
    {
        private static DataProvider objProvider;

        /// <summary>
        /// Runs once per application domain before first use, so Instance never builds a provider
        /// itself and always returns the same object.
        /// </summary>
        static DataProvider()
        {
            CreateProvider();
        }

        private static void CreateProvider()
        {
            objProvider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject("data", "belmerix.Data.List", "");
        }

        public static DataProvider Instance()
        {
            return objProvider;
        }

        public abstract System.Data.IDataReader GetForm(string FormIdName, int PortalId);
        public abstract System.Data.IDataReader GetForms(int PortalId);
        public abstract System.Data.IDataReader GetFormDefinition(int FormId);
        public abstract System.Data.IDataReader GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId);
        public abstract System.Data.IDataReader GetResultsForResultSetId(int ResultSetId);
        public abstract System.Data.IDataReader GetResultSets(int PortalId, string FormIdName, string QuestionIdName, string SearchAnywhere);
        public abstract System.Data.IDataReader GetStrings(int FormId, string DefaultLangCode);
        public abstract System.Data.IDataReader GetResultSet(int ResultSetId, int PortalId);

    }
}
