/*
 * Base user control for view templates. On load it climbs the control tree to find the enclosing
 * IViewData host, and every helper then forwards to that host. When no host is found, lookups
 * return "ERROR" markers or nulls instead of throwing. Subclasses call SetResultSet to cache the
 * host's current result set, after which the rsi-backed properties return its values.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace belmerix.Data.View
{
    ///<summary>
    ///  Summary description for TemplateBase.
    ///</summary>
	public abstract class TemplateBase : UserControl
	{

        #region Private Members

        /// <summary>
        /// Set only by Page_Load; stays null when no ancestor implements IViewData.
        /// </summary>
        private IViewData CallingPage;
        private ResultSetInfo _rsi;

        #endregion

        #region Public Properties

        public ResultSetInfo rsi
        {
            get
            {
                return _rsi;
            }
        }

        public int UserId
        {
            get
            {
                // These properties return -1, null or DateTime.MinValue until SetResultSet has
                // cached a non-null result set.
                return (_rsi != null ? _rsi.UserId : -1);
            }
        }

        public string UserName
        {
            get
            {
                return (_rsi != null ? _rsi.UserName : null);
            }
        }

        public DateTime ResultTime
        {
            get
            {
                return (_rsi != null ? _rsi.ResultTime : DateTime.MinValue);
            }
        }

        public int ResultSetId
        {
            get
            {
                return (_rsi != null ? _rsi.ResultSetId : -1);
            }
        }

        public abstract bool IsCSharp { get;}

        #endregion

        #region Protected Methods

        protected void Page_Load(Object sender, EventArgs e)
        {

            // find the parent .ascx
            Control c = this.Parent;
            // Starts at the direct parent and stops at the nearest IViewData ancestor, so with
            // nested hosts the innermost one wins.
            while (c != null)
            {
                // if the parent is the View .ascx, save a reference to it
                if (c is IViewData)
                {
                    CallingPage = (IViewData)c;
                    return;
                }

                c = c.Parent;

            }

        }

        protected void SetResultSet()
        {
            // Must run after Page_Load has found the host; called earlier, or with no host, _rsi
            // keeps its previous value.
            if (CallingPage != null)
            {
                _rsi = CallingPage.GetResultSet();
            }
        }

        protected string Form(string QuestionIdName)
        {
            return FormX(null, QuestionIdName, null);
        }

        protected string Form(string QuestionIdName, string QuestionOptionIdName)
        {
            return FormX(null, QuestionIdName, QuestionOptionIdName);
        }

        protected string FormDefault(string QuestionIdName, string QuestionOptionIdName, string Default)
        {
            // Only null triggers the default; the "ERROR" marker and empty strings pass through
            // unchanged.
            string s=FormX(null,QuestionIdName,QuestionOptionIdName);
            if (s==null)
            {
                s=Default;
            }
            return s;
        }

        protected string FormX(string FormIdName, string QuestionIdName)
        {
            return FormX(FormIdName, QuestionIdName, null);
        }

        protected string FormX(string FormIdName, string QuestionIdName, string QuestionOptionIdName)
        {
            if (CallingPage != null)
            {
                // A null FormIdName from the Form overloads is passed on as is, and the host
                // decides how to treat it.
                return CallingPage.FormValue(FormIdName, QuestionIdName, QuestionOptionIdName);
            }
            else
            {
                // Puts a visible marker in the rendered template rather than throwing when the
                // control sits outside an IViewData host.
                return "ERROR";
            }
        }

        protected string FormXDefault(string FormIdName, string QuestionIdName, string QuestionOptionIdName, string Default)
        {
            string s=FormX(FormIdName, QuestionIdName, QuestionOptionIdName);
            if (s==null)
            {
                s=Default;
            }
            return s;
        }

        protected System.Collections.IList FormValues(string QuestionIdName)
        {
            return FormXValues(null, QuestionIdName);
        }

        protected System.Collections.IList FormXValues(string FormIdName, string QuestionIdName)
        {
            if (CallingPage != null)
            {
                return CallingPage.FormValues(FormIdName, QuestionIdName);
            }
            else
            {
                // Returns a one-item list whose value is "[ERROR]", so templates that loop over
                // values still render a marker.
                List<ResultInfo> ri = new List<ResultInfo>();
                ResultInfo r = new ResultInfo();
                r.ResultValue = "[ERROR]";
                ri.Add(r);
                return ri;
            }
        }

        protected string SetShowBlankFormValues(bool ShowBlankFormValues)
        {
            if (CallingPage != null)
            {
                // Passes through whatever string the host returns; returns null when there is no
                // host.
                return CallingPage.SetShowBlankFormValues(ShowBlankFormValues);
            }
            else
            {
                return null;
            }
        }

        #endregion

    }

}
