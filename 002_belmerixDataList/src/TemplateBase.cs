/*
 * Base for user controls placed inside a data-bound row of a list page. On load it walks up its
 * parents to find the row container and the enclosing IViewList page. It then copies the row's
 * ResultSetId, UserId, UserName and ResultTime columns. The template's markup can then ask the
 * page for answers and build links. Helpers that need the page fall back to null, an empty string
 * or a single "[ERROR]" value when none is found.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web.UI;

namespace belmerix.Data.List
{
    public abstract class TemplateBase : System.Web.UI.UserControl
    {
        public abstract bool IsCSharp { get; }

        private IDataItemContainer RowContainer;
        private IViewList CallingPage;

        private int _ResultSetId = -1;
        public int ResultSetId
        {
            get
            {
                return _ResultSetId;
            }
        }
        private int _UserId = -1;
        public int UserId
        {
            get
            {
                return _UserId;
            }
        }
        private string _UserName;
        public string UserName
        {
            get
            {
                return _UserName;
            }
        }
        private DateTime _ResultTime = DateTime.MinValue;
        public DateTime ResultTime
        {
            get
            {
                return _ResultTime;
            }
        }

        /// <summary>
        /// The helpers below rely on CallingPage and the row fields set here; until this runs they
        /// see only the defaults.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The loop climbs to the top of the tree, so with nested containers the outermost
                // IDataItemContainer and IViewList win, not the nearest.
                for (Control ctl = this.Parent; ctl != null; ctl = ctl.Parent)
                {
                    if (ctl is IDataItemContainer)
                        this.RowContainer = (System.Web.UI.IDataItemContainer)ctl;
                    if (ctl is IViewList)
                        this.CallingPage = (IViewList)ctl;
                }
                // Without a row container the fields keep -1, null and MinValue. The casts expect
                // int, int and DateTime columns; a mismatch throws into the empty catch and leaves
                // the remaining fields unset.
                if (this.RowContainer != null)
                {
                    _ResultSetId = (int)DataBinder.Eval(this.RowContainer.DataItem, "ResultSetId");
                    _UserId = (int)DataBinder.Eval(this.RowContainer.DataItem, "UserId");
                    _UserName = DataBinder.Eval(this.RowContainer.DataItem, "UserName") as string;
                    _ResultTime = (DateTime)DataBinder.Eval(this.RowContainer.DataItem, "ResultTime");
                }
            }
            catch (Exception) { }
        }

        protected string Form(string QuestionIdName)
        {
            return FormX(null, QuestionIdName, null);
        }
        protected string Form(string QuestionIdName, string QuestionOptionIdName)
        {
            return FormX(null, QuestionIdName, QuestionOptionIdName);
        }
        /// <summary>
        /// A null from FormX, whether the answer is missing or the page lookup failed, is replaced
        /// by Default.
        /// </summary>
        protected string FormDefault(string QuestionIdName, string QuestionOptionIdName, string Default)
        {
            string formResult = FormX(null, QuestionIdName, QuestionOptionIdName); 
            if (formResult == null)
                formResult = Default;
            return formResult;
        }
        
        protected string FormX(string FormIdName, string QuestionIdName)
        {
            return FormX(FormIdName, QuestionIdName, null);
        }
        /// <summary>
        /// The Form overloads pass a null form name on to the page. Exceptions from the page are
        /// swallowed and read as null.
        /// </summary>
        protected string FormX(string FormIdName, string QuestionIdName, string QuestionOptionIdName)
        {
            try
            {
                if (CallingPage != null)
                {
                    return CallingPage.FormValue(FormIdName,  QuestionIdName, QuestionOptionIdName);
                }
            }
            catch (Exception) { }
            return null;
        }
        protected string FormXDefault(string FormIdName, string QuestionIdName, string QuestionOptionIdName, string Default)
        {
            string formResult = FormX(FormIdName, QuestionIdName, QuestionOptionIdName);
            if (formResult == null)
                formResult = Default;
            return formResult;
        }

        protected IList FormValues(string QuestionIdName)
        {
            return FormXValues(null, QuestionIdName);
        }
        /// <summary>
        /// Unlike FormX, exceptions from the page are not caught here. Without a page, the list
        /// holds one ResultInfo whose ResultValue is "[ERROR]".
        /// </summary>
        protected IList FormXValues(string FormIdName, string QuestionIdName)
        {
            if (CallingPage != null)
            {
                return CallingPage.FormValues(FormIdName, QuestionIdName);
            }
            List<ResultInfo> Values = new List<ResultInfo>();
            ResultInfo bad = new ResultInfo();
            bad.ResultValue = "[ERROR]";
            Values.Add(bad);            
            return Values;
        }

        /// <summary>
        /// Asks the page to select this row's set. Before Page_Load runs, the id passed is -1.
        /// </summary>
        protected ResultSetInfo SetResultSet()
        {
            if (CallingPage != null)
            {
                return CallingPage.SetResultSet(_ResultSetId);
            }
            return null;
        }

        protected string GetDisplayPageWithUserIdJS()
        {
            // The trailing return false stops the element's own click action, so only the script
            // navigates.
            return "javascript:location.href='" + GetDisplayPageWithUserId() + "';return false;";
        }

        /// <summary>
        /// With UserId 7 on page index 2, this gives the display page plus
        /// "?UserId=7&amp;PageIndex=2". Without a page, both the path and the index are empty,
        /// giving "?UserId=7&amp;PageIndex=".
        /// </summary>
        protected string GetDisplayPageWithUserId()
        {
            return GetDisplayPage() + "?UserId=" + UserId + "&PageIndex=" + GetPageIndex();
        }

        protected string GetDisplayPage()
        {
            if (CallingPage != null)
            {
                return CallingPage.GetDisplayPage();
            }
            return "";
        }

        protected string GetPageIndex()
        {
            if (CallingPage != null)
            {
                return CallingPage.GetPageIndex().ToString();
            }
            return "";
        }

        protected string GetDisplayPageWithResultSetIdJS()
        {
            return "javascript:location.href='" + GetDisplayPageWithResultSetId() + "';return false;";
        }

        /// <summary>
        /// Same shape as the UserId link, but keyed by the row's ResultSetId.
        /// </summary>
        protected string GetDisplayPageWithResultSetId()
        {
            return GetDisplayPage() + "?ResultSetId=" + ResultSetId + "&PageIndex=" + GetPageIndex();
        }
    }
}
