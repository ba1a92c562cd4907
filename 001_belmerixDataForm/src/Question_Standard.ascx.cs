using System.Web.UI.WebControls;

namespace belmerix.Data.Form
{
    /// <summary>
    /// A question's view (Question_Standard.ascx: number, label and required mark; Question_Hidden.ascx:
    /// none of them), holding the controls of the question's type.
    /// </summary>
    public class Question_Standard : QuestionControl
    {
        protected PlaceHolder ph;

        public override void SetQuestion(FormInfo _form, GroupInfo _group, QuestionInfo _question)
        {
            SetQuestion(_form, _group, _question, ph, ctl => ph.Controls.Add(ctl));
        }
    }
}
