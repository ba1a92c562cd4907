using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;

namespace belmerix.Data.View
{
    /// <summary>
    /// The module's main view (ViewData.ascx): shows one result set, named by ResultSetId on the
    /// query string, or a user's last authorised set of the form named in the module's settings
    /// (UserId), through the template file named in the settings.
    /// </summary>
    public class ViewData : PortalModuleBase, IViewData
    {
        protected Label lblMessage;
        protected PlaceHolder phTemplate;

        private ViewController vc = new ViewController();
        private ResultSetInfo rsi;
        private Dictionary<string, ResultSetInfo> otherForms = new Dictionary<string, ResultSetInfo>(StringComparer.OrdinalIgnoreCase);
        private bool ShowBlankFormValues;

        protected void Page_Load(object sender, EventArgs e)
        {
            int id;
            if (int.TryParse(Request.QueryString["ResultSetId"], out id))
                rsi = vc.GetRecordsetResultSet(id, PortalId);
            else if (int.TryParse(Request.QueryString["UserId"], out id))
                rsi = vc.GetLastAuthorisedProfileResultSet(PortalId, Settings["FormId"] as string, id);
            if (rsi == null)
            {
                lblMessage.Text = "There is nothing to show here.";
                return;
            }
            string TemplateFile = Settings["TemplateFile"] as string;
            phTemplate.Controls.Add(LoadControl(String.IsNullOrEmpty(TemplateFile) ? "DefaultTemplate.ascx" : TemplateFile));
        }

        public ResultSetInfo GetResultSet()
        {
            return rsi;
        }

        public string SetShowBlankFormValues(bool _ShowBlankFormValues)
        {
            ShowBlankFormValues = _ShowBlankFormValues;
            return "";
        }

        /// <summary>The shown set, or the same user's last authorised set of another form.</summary>
        private ResultSetInfo FormSet(string FormIdName)
        {
            if (rsi == null || FormIdName == null || String.Compare(FormIdName, rsi.FormIdName, true) == 0)
                return rsi;
            if (!otherForms.ContainsKey(FormIdName))
                otherForms[FormIdName] = vc.GetLastAuthorisedProfileResultSet(PortalId, FormIdName, rsi.UserId);
            return otherForms[FormIdName];
        }

        /// <summary>
        /// A question's answer, HTML encoded: with an option, that option's answer; without, the
        /// whole answer, or the options' answers joined by commas. With none, "" when blank values
        /// are shown, else null.
        /// </summary>
        public string FormValue(string FormIdName, string QuestionIdName, string QuestionOptionIdName)
        {
            ResultSetInfo set = FormSet(FormIdName);
            string whole = null, options = null;
            if (set != null && set.Results != null)
                foreach (ResultInfo ri in set.Results)
                {
                    if (String.Compare(ri.QuestionIdName, QuestionIdName, true) != 0)
                        continue;
                    if (QuestionOptionIdName != null)
                    {
                        if (String.Compare(ri.QuestionOptionIDName, QuestionOptionIdName, true) == 0)
                            whole = ri.ResultValue;
                    }
                    else if (String.IsNullOrEmpty(ri.QuestionOptionIDName))
                        whole = ri.ResultValue;
                    else
                        options = options == null ? ri.ResultValue : options + "," + ri.ResultValue;
                }
            string value = whole ?? options;
            if (value == null)
                return ShowBlankFormValues ? "" : null;
            return Server.HtmlEncode(value);
        }

        public IList FormValues(string FormIdName, string QuestionIdName)
        {
            List<ResultInfo> values = new List<ResultInfo>();
            ResultSetInfo set = FormSet(FormIdName);
            if (set != null && set.Results != null)
                values = set.Results.FindAll(ri => String.Compare(ri.QuestionIdName, QuestionIdName, true) == 0);
            return values;
        }
    }
}
