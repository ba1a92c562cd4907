/*
 * Base user control for one group of questions. SetGroup creates one question control per
 * QuestionInfo in list order and stores it on the question. It numbers only the visible questions,
 * injects the form data into each control and then passes it to the caller's addQuestion delegate.
 * Subclasses supply the abstract SetGroup overload.
 */
using System;
using System.Web.UI;

namespace belmerix.Data.Form
{
    public abstract class GroupControl : UserControl
    {
        public delegate void AddQuestion(QuestionControl ctlQuestion);
        protected int GroupNo;
        protected FormInfo form;
        protected GroupInfo group;

        public abstract void SetGroup(int _GroupNo, FormInfo _form, GroupInfo _group);
        public void SetGroup(int _GroupNo, FormInfo _form, GroupInfo _group, AddQuestion addQuestion)
        {
            GroupNo = _GroupNo;
            form = _form;
            group = _group;
            // Form and group ids together keep this control's ID distinct when several groups or
            // forms share a page.
            ID = "Group_" + form.FormId + "_" + group.GroupId;
            int QuestionNo = 1;
            foreach (QuestionInfo qi in group.questions)
            {
                QuestionControl ctlQuestion = null;
                bool IsHidden = false;
                try
                {
                    // can we skip the actual question?
                    if (qi.QuestionTypeName == "hiddenfield" && !form.moduleControl.EditMode)
                    {
                        IsHidden = true;
                    }

                    // or should we hide it based on session variables set in other places?
                    object Sess = Session[qi.QuestionIdName];
                    string SessVal = Sess as string;
                    if (!String.IsNullOrEmpty(SessVal))
                    {
                        SessVal = SessVal.ToLower();
                        if (SessVal == QuestionInfo.CommandHidden && !form.moduleControl.EditMode)
                        {
                            IsHidden = true;
                        }
                    }
                    // Captchas are hidden for authenticated users outside edit mode. When the
                    // captcha is the group's only question, the group's existing child controls
                    // are hidden too.
                    if (qi.QuestionTypeName == "captcha" && form.moduleControl.Request.IsAuthenticated && (!form.moduleControl.EditMode))
                    {
                        IsHidden = true;
                        if (group.questions.Count == 1)
                        {
                            foreach (System.Web.UI.Control ctl in this.Controls)
                            {
                                ctl.Visible = false;
                            }
                        }
                    }
                    string QuestionUserControlName = IsHidden ? "Question_Hidden" : qi.QuestionControlName;
                    ctlQuestion = (QuestionControl)LoadControl(QuestionUserControlName + ".ascx");
                }
                catch (Exception ex)
                {
                    if (qi.QuestionControlName == "Question_Standard")
                    {
                        throw ex;
                    }
                    ctlQuestion = (QuestionControl)LoadControl("Question_Standard.ascx");
                }
                qi.control = ctlQuestion;
                // Hidden questions take no number, so visible ones count 1, 2, 3 in list order.
                if (!IsHidden)
                    qi.QuestionNo = QuestionNo++;
                // The control gets its form, group and question before it is handed to the caller.
                ctlQuestion.SetQuestion(form, group, qi); // inject QuestionInfo
                addQuestion(ctlQuestion);
            }
        }
    }
}
