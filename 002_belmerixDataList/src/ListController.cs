/*
 * Reads forms, form definitions, language strings and result sets from DataProvider and maps the
 * rows to info objects with CBO. It also implements DotNetNuke export and import of the list
 * module's settings as XML. The loaders that return a single result set also attach its answers
 * through GetResultsForResultSetId, which lowercases question and option names. ExportModule
 * writes each setting and embeds the contents of the filter/sort, CSS and item template files in
 * CDATA. ImportModule deletes every known setting, stores form and search settings under their
 * ordinary keys, and stores display page and file settings under "Imported..." keys. ExportModule
 * falls back to those "Imported..." keys when the ordinary ones are absent, so an imported module
 * can be exported again without its files on disk.
 */
using System.Linq;
using System.Xml;
using System.IO;
using System.Web;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Security;

namespace belmerix.Data.List
{
    /// <summary>
    /// Implementing IPortable lets DotNetNuke call ExportModule and ImportModule when module
    /// content is exported or imported.
    /// </summary>
    public class ListController : DotNetNuke.Entities.Modules.IPortable
    {
        public ListController()
        { 
        }


        /// <summary>
        /// The arguments go straight to the provider. This method never calls
        /// GetResultsForResultSetId, so it does not fill the answers of the returned sets.
        /// </summary>
        public List<ResultSetInfo> GetResultSets(int PortalId,string FormIdName, string QuestionIdName, string SearchAnywhere)
        {
            return CBO.FillCollection<ResultSetInfo>(
                DataProvider.Instance().GetResultSets(PortalId, FormIdName, QuestionIdName, SearchAnywhere));
        }

        public ResultSetInfo GetLastAuthorisedProfileResultSet(int PortalId, string FormIdName, int UserId)
        {
            ResultSetInfo resultSetInfo = null;
            try
            {
                // FillObject maps at most one row. A null object or a ResultSetId of -1 is treated
                // as no set found, so no results are loaded.
                IDataReader rdrResult = DataProvider.Instance().GetLastAuthorisedProfileResultSet(PortalId, FormIdName, UserId);
                resultSetInfo = CBO.FillObject<ResultSetInfo>(rdrResult);
                if (resultSetInfo != null && resultSetInfo.ResultSetId != -1)
                {
                    // Results are attached only for a real set, with names lowercased by
                    // GetResultsForResultSetId.
                    resultSetInfo.Results = GetResultsForResultSetId(resultSetInfo.ResultSetId);
                }
            }
            catch (Exception)
            {
                // ignore the exception and return nothing
                resultSetInfo = null;
            }
            // Any exception from the provider or the mapping also yields null, so callers see an
            // error and a missing set the same way.
            return resultSetInfo;
        }

        public List<ResultInfo> GetResultsForResultSetId(int ResultSetId)
        {
            // Each row becomes one ResultInfo. The names are lowercased below so that lookups
            // which lowercase their key can match them, for example "EmailAddress" stored as
            // "emailaddress".
            List<ResultInfo> results = CBO.FillCollection<ResultInfo>(
                DataProvider.Instance().GetResultsForResultSetId(ResultSetId));
            // set names to lowercase
            foreach (ResultInfo resultInfo in results)
            {
                if (!string.IsNullOrEmpty(resultInfo.QuestionIdName))
                {
                    resultInfo.QuestionIdName = resultInfo.QuestionIdName.ToLower();
                }
                if (!string.IsNullOrEmpty(resultInfo.QuestionOptionIDName))
                {
                    resultInfo.QuestionOptionIDName = resultInfo.QuestionOptionIDName.ToLower();
                }
            }
            return results;
        }

        /// <summary>
        /// The provider gets both the form name and the portal, and the rows come back as a list,
        /// not a single object.
        /// </summary>
        public List<FormInfo> GetForm(string FormIdName, int PortalId)
        {
            return CBO.FillCollection<FormInfo>(
                DataProvider.Instance().GetForm(FormIdName, PortalId));
        }

        public List<FormInfo> GetForms(int PortalId)
        {
            return CBO.FillCollection<FormInfo>(
                DataProvider.Instance().GetForms(PortalId));
        }

        public List<FormDefinitionInfo> GetFormDefinition(int FormId)
        {
            return CBO.FillCollection<FormDefinitionInfo>(
                DataProvider.Instance().GetFormDefinition(FormId));
        }

        // language support
        public List<StringInfo> GetStrings(int FormId, string DefaultLangCode)
        {
            // DefaultLangCode is passed to the provider unchanged, and the provider decides how
            // the default language affects which strings come back.
            return CBO.FillCollection<StringInfo>(
                DataProvider.Instance().GetStrings(FormId, DefaultLangCode));
        }

        /// <summary>
        /// Returns a result set only if it exists, is authorised and validates, and its submitter
        /// is neither a superuser nor a deleted user. In every other case it returns null.
        /// </summary>
        public ResultSetInfo GetResultSetAndResults(int ResultSetId, int PortalId)
        {
            ResultSetInfo resultSetInfo = null;
            try
            {
                IDataReader rdrResult = DataProvider.Instance().GetResultSet(ResultSetId,PortalId);
                resultSetInfo = CBO.FillObject<ResultSetInfo>(rdrResult);
                if (resultSetInfo != null && resultSetInfo.ResultSetId != -1)
                {
                    // These checks run before any results are loaded, so a rejected set costs no
                    // second query.
                    if (!resultSetInfo.Authorised || !resultSetInfo.Validates)
                    {
                        return null;
                    }
                    UserInfo submittingUser = UserController.GetUser(PortalId, resultSetInfo.UserId, false);
                    // If no user is found, the set is not rejected, and its results are still
                    // loaded.
                    if (submittingUser != null)
                    {
                        // Submissions from superusers or deleted users are not shown: the whole
                        // set comes back as null.
                        if (submittingUser.IsSuperUser || FormInfo.isUserDeleted(submittingUser))
                        {
                            return null;
                        }
                    }
                    resultSetInfo.Results = GetResultsForResultSetId(resultSetInfo.ResultSetId);
                }
            }
            catch (Exception exc)
            {
                // Errors from the provider, the user lookup or the results query all collapse to
                // null.
                resultSetInfo = null;
            }
            return resultSetInfo;
        }

        #region IPortable Implementation 

        /// <param name="ModuleID">Module ID</param>
        public string ExportModule (int ModuleID)
        {
            // begin XML
            string XML = "";
            // The XML is built by concatenation. Values go through SecurityElement.Escape, which
            // returns null for null input, so a missing setting becomes an empty element such as
            // "<FormId></FormId>".
            XML += "<belmerix_Data_List>\r\n";
            // get module settings
            ModuleController objModules = new ModuleController();
            // A missing key gives null through the "as string" casts. Those nulls select the
            // "Imported..." fallbacks below.
            System.Collections.Hashtable settings = objModules.GetModuleSettings(ModuleID);
            string FormIdName = settings["FormId"] as string;
            string FormTabId = settings["FormTabId"] as string;
            string FormDefaultLangCode = settings["FormDefaultLangCode"] as string;
            string DisplayPage = settings["DisplayPage"] as string;
            string DisplayPageName = settings["DisplayPageName"] as string;
            string SearchAnywhere = settings["SearchAnywhere"] as string;
            string SearchQuestion = settings["SearchQuestion"] as string;
            string FilterSortFile = settings["FilterSortFile"] as string;
            string CssFile = settings["CssFile"] as string;
            string CssClass = settings["CssClass"] as string;
            string ItemTemplateFile = settings["ItemTemplateFile"] as string;
            // A module with settings from an import has only the imported display page.
            if (DisplayPage == null)
            {
                // ImportModule stores the display page only under these keys, so without this
                // fallback a re-export would lose it.
                DisplayPage = settings["ImportedDisplayPage"] as string;
                DisplayPageName = settings["ImportedDisplayPageName"] as string;
            }
            // write XML
            XML += "<FormId>" + SecurityElement.Escape(FormIdName) + "</FormId>\r\n";
            XML += "<FormTabId>" + SecurityElement.Escape(FormTabId) + "</FormTabId>\r\n";
            XML += "<FormDefaultLangCode>" + SecurityElement.Escape(FormDefaultLangCode) + "</FormDefaultLangCode>\r\n";
            XML += "<DisplayPage>" + SecurityElement.Escape(DisplayPage) + "</DisplayPage>\r\n";
            XML += "<DisplayPageName>" + SecurityElement.Escape(DisplayPageName) + "</DisplayPageName>\r\n";
            XML += "<SearchAnywhere>" + SecurityElement.Escape(SearchAnywhere) + "</SearchAnywhere>\r\n";
            XML += "<SearchQuestion>" + SecurityElement.Escape(SearchQuestion) + "</SearchQuestion>\r\n";
            XML += "<CssClass>" + SecurityElement.Escape(CssClass) + "</CssClass>\r\n";
            // Supporting files need to be handled specially. 
            string filePath = HttpContext.Current.Server.MapPath("~/DesktopModules/belmerix.Data.List/");
            string FilterSortContents = null;
            // With no ordinary setting, the name and contents come from a previous import.
            // Contents default to "" so the disk read below is skipped even when no contents were
            // imported, and an empty CDATA section is written.
            if (FilterSortFile == null)
            {
                FilterSortFile = settings["ImportedFilterSortFile"] as string;
                FilterSortContents = settings["ImportedFilterSortFileContents"] as string;
                if (FilterSortContents == null)
                {
                    FilterSortContents = "";
                }
            }
            XML += "<FilterSortFile>" + SecurityElement.Escape(FilterSortFile) + "</FilterSortFile>\r\n";
            // The file is read only when no imported contents were set and a name exists. A failed
            // read leaves contents null, so the contents element is simply left out.
            if (FilterSortContents == null && !string.IsNullOrEmpty(FilterSortFile))
            {
                try
                {
                    FilterSortContents = File.ReadAllText(filePath + FilterSortFile);
                }
                catch (Exception exc)
                {
                }
            }
            // A CDATA section ends at the first "]]>", so contents that contain it are left out
            // entirely. The file name element is still written, and the import then stores no
            // contents for it.
            if (FilterSortContents != null && !FilterSortContents.Contains("]]>")) // not XML safe?
            {
                // Inside CDATA the contents are written unescaped. This is why the "]]>" check
                // above is required.
                XML += "<FilterSortFileContents><![CDATA[" + FilterSortContents + "]]></FilterSortFileContents>\r\n";
            }
            // css file  
            string CssContents = null;
            // The CSS file uses the same sequence as the filter/sort file: imported fallback, then
            // a disk read, then CDATA only when the contents are safe.
            if (CssFile == null)
            {
                CssFile = settings["ImportedCssFile"] as string;
                CssContents = settings["ImportedCssFileContents"] as string;
                if (CssContents == null)
                {
                    CssContents = "";
                }
            }
            XML += "<CssFile>" + SecurityElement.Escape(CssFile) + "</CssFile>\r\n";
            if (CssContents == null && !string.IsNullOrEmpty(CssFile))
            {
                try
                {
                    CssContents = File.ReadAllText(filePath + CssFile);
                }
                catch (Exception exc)
                {
                }
            }
            if (CssContents != null && !CssContents.Contains("]]>")) // not XML safe?
            {
                XML += "<CssFileContents><![CDATA[" + CssContents + "]]></CssFileContents>\r\n";
            }
            // item template file
            string ItemTemplateContents = null;
            // The item template follows the same three steps. Because of the "" default, a module
            // with imported settings never tries to read this file from disk.
            if (ItemTemplateFile == null)
            {
                ItemTemplateFile = settings["ImportedItemTemplateFile"] as string;
                ItemTemplateContents = settings["ImportedItemTemplateFileContents"] as string;
                if (ItemTemplateContents == null)
                {
                    ItemTemplateContents = "";
                }
            }
            XML += "<ItemTemplateFile>" + SecurityElement.Escape(ItemTemplateFile) + "</ItemTemplateFile>\r\n";
            if (ItemTemplateContents == null && !string.IsNullOrEmpty(ItemTemplateFile))
            {
                try
                {
                    ItemTemplateContents = File.ReadAllText(filePath + ItemTemplateFile);
                }
                catch (Exception exc)
                {
                }
            }
            if (ItemTemplateContents != null && !ItemTemplateContents.Contains("]]>")) // not XML safe?
            {
                XML += "<ItemTemplateFileContents><![CDATA[" + ItemTemplateContents + "]]></ItemTemplateFileContents>\r\n";
            }
            // end XML
            XML += "</belmerix_Data_List>\r\n";
            // return result
            return XML;
        }

        /// <param name="ModuleId">Module ID</param>
        /// <param name="Content">Content to import</param>
        /// <param name="Version">Version of content to import</param>
        /// <param name="UserId">Current User ID</param>
        public void ImportModule (int ModuleId, string Content, string Version, int UserId)
        {
            // Any failure is logged through DotNetNuke's exception service and then thrown again
            // to the caller.
            try
            {
                // remove existing settings
                ModuleController objModules = new ModuleController();
                // Both the ordinary and the "Imported..." keys are removed, so values left by an
                // earlier configuration or import cannot mix with the new content.
                objModules.DeleteModuleSetting(ModuleId, "FormId");
                objModules.DeleteModuleSetting(ModuleId, "FormTabId");
                objModules.DeleteModuleSetting(ModuleId, "FormDefaultLangCode");
                objModules.DeleteModuleSetting(ModuleId, "CssFile");
                objModules.DeleteModuleSetting(ModuleId, "CssClass");
                objModules.DeleteModuleSetting(ModuleId, "FilterSortFile");
                objModules.DeleteModuleSetting(ModuleId, "DisplayPage");
                objModules.DeleteModuleSetting(ModuleId, "DisplayPageName");
                objModules.DeleteModuleSetting(ModuleId, "SearchAnywhere");
                objModules.DeleteModuleSetting(ModuleId, "SearchQuestion");
                objModules.DeleteModuleSetting(ModuleId, "ItemTemplateFile");
                objModules.DeleteModuleSetting(ModuleId, "ImportedCssFile");
                objModules.DeleteModuleSetting(ModuleId, "ImportedCssFileContents");
                objModules.DeleteModuleSetting(ModuleId, "ImportedFilterSortFile");
                objModules.DeleteModuleSetting(ModuleId, "ImportedFilterSortFileContents");
                objModules.DeleteModuleSetting(ModuleId, "ImportedItemTemplateFile");
                objModules.DeleteModuleSetting(ModuleId, "ImportedItemTemplateFileContents");
                objModules.DeleteModuleSetting(ModuleId, "ImportedDisplayPage");
                objModules.DeleteModuleSetting(ModuleId, "ImportedDisplayPageName");
                // import new settings
                XmlNode xmlDataList = DotNetNuke.Common.Globals.GetContent(Content, "belmerix_Data_List");
                // GetNodeText throws when an element is missing, so these ten elements are
                // required. A missing one ends the import through the catch below.
                string FormIdName = GetNodeText(xmlDataList, "FormId");
                string FormTabId = GetNodeText(xmlDataList, "FormTabId");
                string FormDefaultLangCode = GetNodeText(xmlDataList, "FormDefaultLangCode");
                string DisplayPage = GetNodeText(xmlDataList, "DisplayPage");
                string DisplayPageName = GetNodeText(xmlDataList, "DisplayPageName");
                string SearchAnywhere = GetNodeText(xmlDataList, "SearchAnywhere");
                string FilterSortFile = GetNodeText(xmlDataList, "FilterSortFile");
                string CssFile = GetNodeText(xmlDataList, "CssFile");
                string CssClass = GetNodeText(xmlDataList, "CssClass");
                string ItemTemplateFile = GetNodeText(xmlDataList, "ItemTemplateFile");
                // SearchQuestion is looked up first and may be absent, in which case the setting
                // is stored as null.
                string SearchQuestion = null;
                XmlNode xmlSearchQuestionNode = xmlDataList.SelectSingleNode("SearchQuestion");
                if (xmlSearchQuestionNode != null)
                {
                    SearchQuestion = GetNodeText(xmlDataList, "SearchQuestion");
                }
                string FilterSortContents = null;
                // The contents elements are optional because ExportModule leaves them out when a
                // file cannot be read or contains "]]>". Absent contents stay null.
                XmlNode xmlFilterSortContentsNode = xmlDataList.SelectSingleNode("FilterSortFileContents");
                if (xmlFilterSortContentsNode != null)
                {
                    FilterSortContents = GetNodeText(xmlDataList, "FilterSortFileContents");
                }
                string CssContents = null;
                XmlNode xmlCssContentsNode = xmlDataList.SelectSingleNode("CssFileContents");
                if (xmlCssContentsNode != null)
                {
                    CssContents = GetNodeText(xmlDataList, "CssFileContents");
                }
                string ItemTemplateContents = null;
                XmlNode xmlItemTemplateContentsNode = xmlDataList.SelectSingleNode("ItemTemplateFileContents");
                if (xmlItemTemplateContentsNode != null)
                {
                    ItemTemplateContents = GetNodeText(xmlDataList, "ItemTemplateFileContents");
                }
                // setting displaypage imported needed by module as module default
                objModules.UpdateModuleSetting(ModuleId, "FormId", FormIdName);
                objModules.UpdateModuleSetting(ModuleId, "FormTabId", FormTabId);
                objModules.UpdateModuleSetting(ModuleId, "FormDefaultLangCode", FormDefaultLangCode);
                objModules.UpdateModuleSetting(ModuleId, "CssClass", CssClass);
                objModules.UpdateModuleSetting(ModuleId, "SearchAnywhere", SearchAnywhere);
                objModules.UpdateModuleSetting(ModuleId, "SearchQuestion", SearchQuestion);
                // Writes the marker "done" under SettingsInModule along with the form settings.
                objModules.UpdateModuleSetting(ModuleId, "SettingsInModule", "done");
                // settings from imported module - look for them if module lacks them.
                objModules.UpdateModuleSetting(ModuleId, "ImportedDisplayPage", DisplayPage);
                objModules.UpdateModuleSetting(ModuleId, "ImportedDisplayPageName", DisplayPageName);
                objModules.UpdateModuleSetting(ModuleId, "ImportedCssFile", CssFile);
                // Contents are saved only when the element was present. Otherwise the key stays
                // deleted, and ExportModule later writes an empty CDATA section for this file.
                if (CssContents != null)
                {
                    objModules.UpdateModuleSetting(ModuleId, "ImportedCssFileContents", CssContents);
                }
                objModules.UpdateModuleSetting(ModuleId, "ImportedFilterSortFile", FilterSortFile);
                if (FilterSortContents != null)
                {
                    objModules.UpdateModuleSetting(ModuleId, "ImportedFilterSortFileContents", FilterSortContents);
                }
                objModules.UpdateModuleSetting(ModuleId, "ImportedItemTemplateFile", ItemTemplateFile);
                if (ItemTemplateContents != null)
                {
                    objModules.UpdateModuleSetting(ModuleId, "ImportedItemTemplateFileContents", ItemTemplateContents);
                }
            }
            catch (Exception ex)
            {
                //log it, and let it bubble up
                Exceptions.LogException(ex);
                throw ex;

            }
        }

        /// <summary>
        /// Returns the inner text of a direct child element, which is "" for an empty element. A
        /// missing child raises an exception whose message names the parent and lists every child
        /// as "[name:text]" to aid diagnosis.
        /// </summary>
        private string GetNodeText(XmlNode parent, string nodeName)
        {
            XmlNode node = parent.SelectSingleNode(nodeName);
            if (node == null)
            {
                string message = "No element '" + nodeName + "' in node '" + parent.Name + "'";
                // Errors while building the child list are ignored so that the intended "No
                // element" exception is still thrown.
                try
                {
                    foreach(XmlNode child in parent)
                    {
                        message = message + " [" + child.Name + ":" + child.InnerText + "]";
                    }
                }
                catch(Exception exc)
                {
                    // ignore
                }
                throw new Exception(message);
            }
            return node.InnerText;
        }

        #endregion


    }
}
