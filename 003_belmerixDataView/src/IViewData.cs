/*
 * Contract that a hosting view control implements so embedded templates can read form answers,
 * fetch the current result set and toggle blank-value display.
 */
using System.Collections.Generic;

namespace belmerix.Data.View
{
    public interface IViewData
    {
        string FormValue(string FormIdName, string QuestionIdName, string QuestionOptionIdName);
        System.Collections.IList FormValues(string FormIdName, string QuestionIdName);
        ResultSetInfo GetResultSet();
        string SetShowBlankFormValues(bool _ShowBlankFormValues);
    }
}
