/*
 * Abstract query contract for viewing form data: each method returns an open reader for one
 * lookup. The static constructor runs once per app domain and builds the concrete subclass through
 * DotNetNuke reflection for the "data" provider type in this namespace. Instance then returns that
 * single shared object to all callers.
 */
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using System.Web.Caching;
using System.Web;

namespace belmerix.Data.View
{
	///<summary>
	/// Summary description for DataProvider.
	///</summary>
	public abstract class DataProvider
	{
		private static DataProvider objProvider;

		public abstract IDataReader GetForm(string FormIdName, int PortalId);
		public abstract IDataReader GetForms(int PortalId);
		public abstract IDataReader GetFormDefinition(int FormId);
		public abstract IDataReader GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId);
		public abstract IDataReader GetResultSet(int ResultSetId, int PortalId);
		public abstract IDataReader GetResultsForResultSetId(int ResultSetId);
		public abstract IDataReader GetStrings(int FormId, string DefaultLangCode);

		static DataProvider()
		{
			CreateProvider();
		}

		private static void CreateProvider()
		{
			objProvider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject("data","belmerix.Data.View", "");
		}

		// return the provider
		public static DataProvider Instance()
		{
			return objProvider;
		}
	}
}
