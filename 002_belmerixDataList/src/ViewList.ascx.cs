using System;
using System.Collections;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;

namespace belmerix.Data.List
{
    /// <summary>
    /// The module's main view (ViewList.ascx): lists the result sets of the form named in the
    /// module's settings, each row through the item template file, with paging, sorting and the
    /// filter/sort control named in the settings.
    /// </summary>
    public class ViewList : PortalModuleBase, IViewList
    {
        protected Panel pnlList;
        protected PlaceHolder phFilterSort;
        protected GridView grdList;
        protected ObjectDataSource odsList;

        private string FormIdName;
        private ResultSetInfo current;

        /// <summary>
        /// A setting, or after an import the setting that came with it; for a file, the imported
        /// contents are written to the module's folder when the file is not there.
        /// </summary>
        private string Setting(string name, bool isFile = false)
        {
            string value = Settings[name] as string;
            if (!String.IsNullOrEmpty(value))
                return value;
            value = Settings["Imported" + name] as string;
            string contents = Settings["Imported" + name + "Contents"] as string;
            if (isFile && !String.IsNullOrEmpty(value) && contents != null && !File.Exists(MapPath(value)))
                File.WriteAllText(MapPath(value), contents);
            return value;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            FormIdName = Setting("FormId");
            if (String.IsNullOrEmpty(FormIdName))
            {
                pnlList.Controls.Clear();
                pnlList.Controls.Add(new System.Web.UI.LiteralControl("This list has no form yet: import its settings."));
                return;
            }
            string CssFile = Setting("CssFile", true);
            if (!String.IsNullOrEmpty(CssFile))
            {
                HtmlLink css = new HtmlLink();
                css.Href = ResolveUrl(CssFile);
                css.Attributes["rel"] = "stylesheet";
                css.Attributes["type"] = "text/css";
                Page.Header.Controls.Add(css);
            }
            pnlList.CssClass = Setting("CssClass");

            // The filter/sort control is registered before the data source selects.
            string FilterSortFile = Setting("FilterSortFile", true);
            System.Web.UI.Control filterSort = ResultSets.LoadFilterSort(this, PortalId, FilterSortFile);
            if (filterSort != null)
                phFilterSort.Controls.Add(filterSort);

            string ItemTemplateFile = Setting("ItemTemplateFile", true);
            ((TemplateField)grdList.Columns[0]).ItemTemplate = LoadTemplate(String.IsNullOrEmpty(ItemTemplateFile) ? "DefaultItemTemplate.ascx" : ItemTemplateFile);

            System.Collections.Generic.List<FormInfo> forms = new ListController().GetForm(FormIdName, PortalId);
            ParameterCollection parameters = odsList.SelectParameters;
            parameters["sPortalId"].DefaultValue = PortalId.ToString();
            parameters["FormIdName"].DefaultValue = FormIdName;
            parameters["QuestionIdName"].DefaultValue = Setting("SearchQuestion");
            parameters["SearchAnywhere"].DefaultValue = Setting("SearchAnywhere");
            parameters["FilterSortFile"].DefaultValue = FilterSortFile;
            parameters["sIsProfile"].DefaultValue = (forms.Count > 0 && forms[0].FormTypeIsProfile()).ToString();

            int PageIndex;
            if (!IsPostBack && int.TryParse(Request.QueryString["PageIndex"], out PageIndex))
                grdList.PageIndex = PageIndex;
        }

        // Mono's data source sorts only a returned DataTable, so the grid's sort is put on the view.
        protected void odsList_Selected(object sender, ObjectDataSourceStatusEventArgs e)
        {
            System.Data.DataView view = e.ReturnValue as System.Data.DataView;
            if (view != null && !String.IsNullOrEmpty(grdList.SortExpression))
                view.Sort = grdList.SortExpression + (grdList.SortDirection == SortDirection.Descending ? " DESC" : "");
        }

        public ResultSetInfo SetResultSet(int ResultSetId)
        {
            current = ResultSets.GetLoadedRSI(ResultSetId, this);
            return current;
        }

        /// <summary>The set of this list's form, or the same user's set of another form.</summary>
        private ResultSetInfo FormSet(string FormIdName)
        {
            if (current == null || FormIdName == null || String.Compare(FormIdName, this.FormIdName, true) == 0)
                return current;
            return ResultSets.LoadOrGetRSI(PortalId, current.UserId, FormIdName, this);
        }

        /// <summary>
        /// A question's answer, HTML encoded, or null when there is none: with an option, that
        /// option's answer; without, the whole answer, or the options' answers joined by commas.
        /// </summary>
        public string FormValue(string FormIdName, string QuestionIdName, string QuestionOptionIdName)
        {
            ResultSetInfo rsi = FormSet(FormIdName);
            if (rsi == null || rsi.Results == null)
                return null;
            string whole = null, options = null;
            foreach (ResultInfo ri in rsi.Results)
            {
                if (ri.QuestionIdName != QuestionIdName.ToLower())
                    continue;
                if (QuestionOptionIdName != null)
                {
                    if (ri.QuestionOptionIDName == QuestionOptionIdName.ToLower())
                        return Server.HtmlEncode(ri.ResultValue);
                }
                else if (String.IsNullOrEmpty(ri.QuestionOptionIDName))
                    whole = ri.ResultValue;
                else
                    options = options == null ? ri.ResultValue : options + "," + ri.ResultValue;
            }
            string value = whole ?? options;
            return value == null ? null : Server.HtmlEncode(value);
        }

        public IList FormValues(string FormIdName, string QuestionIdName)
        {
            ArrayList values = new ArrayList();
            ResultSetInfo rsi = FormSet(FormIdName);
            if (rsi != null && rsi.Results != null)
                foreach (ResultInfo ri in rsi.Results)
                    if (ri.QuestionIdName == QuestionIdName.ToLower())
                        values.Add(ri);
            return values;
        }

        public string GetDisplayPage()
        {
            int TabId;
            if (int.TryParse(Setting("DisplayPage"), out TabId))
                return Globals.NavigateURL(TabId);
            return Setting("DisplayPageName") ?? "";
        }

        public int GetPageIndex()
        {
            return grdList.PageIndex;
        }
    }
}
