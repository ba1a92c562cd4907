using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DotNetNuke;  // for Globals
using DotNetNuke.Common;  // for Globals 
using DotNetNuke.Entities.Portals; // for PortalSettings
using DotNetNuke.Entities.Users; // for UserInfo 


namespace belmerix.Data.Form
{
	/// <summary>
	///		The base class for a question (DNN control).  Essentially
	///     displays the question and some interaction with other
	///     questions.
	///	</summary>
	public class QuestionUserControlBase : System.Web.UI.UserControl 
	{
        public QuestionControl qc;
		/// <summary>
		/// Every member is an empty default. A question control overrides only what it supports.
		/// </summary>
		virtual public void Page_Loading() { }

		/// <summary>
		/// The property is write-only, and the base ignores the value.
		/// </summary>
		virtual public bool Enabled { set { } }

		virtual public void Crystalise() {}

		/// <summary>
		/// Null means the control has no answer to give.
		/// </summary>
		virtual public string GetAnswer() { return null; }

		virtual public void SetAnswer(string answer) {}

		/// <summary>
		/// The ref parameters let each question add to results shared across calls. The base leaves
		/// all of them unchanged, so an unoverridden question always passes.
		/// </summary>
		virtual public void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, 
			ref string ControlToGetFocusId, ref bool DoNotStore)
		{
		}

		/// <summary>
		/// The base stores nothing, so a question without an override leaves no result.
		/// </summary>
		virtual public void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
		{
		}
	}
}
