using System.Web.UI.WebControls;

namespace belmerix.Data.Form
{
    /// <summary>A group's view (Group_Standard.ascx): the group's heading and its questions.</summary>
    public class Group_Standard : GroupControl
    {
        protected PlaceHolder ph;

        public override void SetGroup(int _GroupNo, FormInfo _form, GroupInfo _group)
        {
            SetGroup(_GroupNo, _form, _group, ctlQuestion => ph.Controls.Add(ctlQuestion));
        }
    }
}
