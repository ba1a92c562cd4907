/*
 * Lets page controls receive a button question's click as a submit.
 */
using System;

namespace belmerix.Data.Form
{
    public interface IQuestionCallback
    {
        void CallSubmit(object sender, EventArgs e);
    }
}
