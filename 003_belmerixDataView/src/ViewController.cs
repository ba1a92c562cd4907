/*
 * Business layer over DataProvider.Instance(): each method runs one or two provider queries and
 * maps the readers into info objects with CBO. The two result-set methods first load the header
 * row. When it has a real ResultSetId they then load its answers into Results. They return null on
 * any exception, whereas the list methods let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke;
using DotNetNuke.Entities.Users;
using System.Xml.XPath;

namespace belmerix.Data.View
{
    ///<summary>
    ///  Summary description for ViewController.
    ///</summary>
    public class ViewController
    {

    	public ViewController()
        {
        }

        public ResultSetInfo GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId)
        {

            ResultSetInfo rsi = null;

            try
            {

                System.Data.IDataReader dr = DataProvider.Instance().GetLastAuthorisedProfileResultSet(PortalId, FormIdName, UserId);
                rsi = CBO.FillObject<ResultSetInfo>(dr);

                // ResultSetId keeps its -1 default when no id was mapped, so answers are loaded
                // only for a real result set.
                if ((rsi != null && rsi.ResultSetId != -1))
                {

                    IDataReader dr2 = DataProvider.Instance().GetResultsForResultSetId(rsi.ResultSetId);
                    rsi.Results = CBO.FillCollection<ResultInfo>(dr2);

                }

            }
            catch(Exception)
            {
                // Any failure in either query or in the mapping yields null, the same as "not
                // found".
                rsi = null;
            }

            return rsi;

        }

        public ResultSetInfo GetRecordsetResultSet(int ResultSetId, int PortalId)
        {

            ResultSetInfo rsi = null;

            try
            {

                System.Data.IDataReader dr = DataProvider.Instance().GetResultSet(ResultSetId, PortalId);
                rsi = CBO.FillObject<ResultSetInfo>(dr);

                if (rsi != null && rsi.ResultSetId != -1)
                {

                    // return null it if wasn't authorised or didn't validate
                    if (!rsi.Authorised || !rsi.Validates)
                    {
                        return null;
                    }

                    // return null if user is not available
                    UserInfo ui = UserController.GetUser(PortalId, rsi.UserId, false);
                    // A user that cannot be found does not block the result; only superusers and
                    // users flagged as deleted are hidden.
                    if (ui != null)
                    {
                        if (ui.IsSuperUser || FormInfo.isUserDeleted(ui))
                        {
                            return null;
                        }
                    }

                    IDataReader dr2 = DataProvider.Instance().GetResultsForResultSetId(rsi.ResultSetId);
                    rsi.Results = CBO.FillCollection<ResultInfo>(dr2);

                }

            }
            catch(Exception)
            {
                rsi = null;
            }

            return rsi;

        }

        public List<FormDefinitionInfo> GetFormDefinition(int FormId)
        {
            // Unlike the result-set methods, these list loaders have no try/catch, so provider or
            // mapping errors reach the caller.
            return CBO.FillCollection<FormDefinitionInfo>(DataProvider.Instance().GetFormDefinition(FormId));
        }

        public List<FormInfo> GetForms(int PortalId)
        {
            return CBO.FillCollection<FormInfo>(DataProvider.Instance().GetForms(PortalId));
        }

        public List<StringInfo> GetStrings(int FormId, string DefaultLangCode)
        {
            return CBO.FillCollection<StringInfo>(DataProvider.Instance().GetStrings(FormId, DefaultLangCode));
        }

        public List<FormInfo> GetForm(string FormIdName, int PortalId)
        {
            return CBO.FillCollection<FormInfo>(DataProvider.Instance().GetForm(FormIdName, PortalId));
        }

        public string ExportModule(int ModuleID)
        {
            return "";
        }

        public void ImportModule(int ModuleID, string Content, string Version, int UserId)
        {
        }

    }

}
