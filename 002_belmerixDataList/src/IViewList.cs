/*
 * Contract for list views: reading form answers by form, question and option name, loading a
 * result set, and reporting display page and page index.
 */
using System.Collections.Generic;
using System.Collections;

namespace belmerix.Data.List
{
    public  interface IViewList
    {
        string FormValue(string FormIdName, string QuestionIdName, string QuestionOptionIdName);
        IList FormValues(string FormIdName, string QuestionIdName);
        ResultSetInfo SetResultSet(int ResultSetId);
        string GetDisplayPage();
        int GetPageIndex();
    }
}
