/*
 * Supplies a user control whose virtual methods are the default reactions to form events: loading,
 * editing, adding, amending, moderating, storing, authorising, user registration and result
 * deletion. A derived control overrides only the events it needs, and the rest do nothing or
 * return true. The editing and result-deletion overloads that take a UserId forward to the shorter
 * overloads. So overriding only the shorter one still covers calls to the longer one.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common.Utilities;

namespace belmerix.Data.Form
{
	/// <summary>
	///		Base FormHook class
	///</summary>
    public class FormHookBase : System.Web.UI.UserControl
	{
        public virtual bool FormLoaded(PortalModuleBase viewForm, FormInfo form)
        {
            return true;
        }

		public virtual void FormEditing(PortalModuleBase viewForm, FormInfo form)
		{
		}

		public virtual void FormEditing(PortalModuleBase viewForm, FormInfo form, int UserId)
		{
            FormEditing(viewForm, form);
        }

		public virtual void FormStored(PortalModuleBase viewForm, FormInfo form, ResultSetInfo rsi)
		{
		}

		public virtual void FormAuthorised(PortalModuleBase viewForm, FormInfo form, ResultSetInfo rsi)
		{
		}

		public virtual void UserRegistered(PortalModuleBase viewForm, FormInfo form, UserInfo CreatedUserInfo)
		{
		}


		public virtual bool ResultsDeleted(PortalModuleBase viewForm, FormInfo form)
		{
			return true;
		}

		public virtual bool ResultsDeleted(PortalModuleBase viewForm, FormInfo form, int UserId)
		{
			// Drops the UserId and forwards, so the result is whatever the two-argument overload
			// returns, including an override of it.
			return ResultsDeleted(viewForm, form);
		}

		public virtual void FormModerating(PortalModuleBase viewForm, FormInfo form, int UserId)
		{
		}

		public virtual void FormAmending(PortalModuleBase viewForm, FormInfo form, int UserId)
		{
		}

		public virtual void FormAdding(PortalModuleBase viewForm, FormInfo form, int UserId)
		{
		}
	}
}
