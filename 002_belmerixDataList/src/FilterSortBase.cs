/*
 * A user control that derived list controls build on. FilterSort returns the whole table as an
 * unfiltered view, and derived controls can override it. Form reads answers from a result set,
 * which SetResultSetId must load first.
 */
using System;
using System.Web;
using System.Data;

namespace belmerix.Data.List
{

public class FilterSortBase : System.Web.UI.UserControl
{
	public object Caller;
    private ResultSetInfo rsi = null;

	protected void Page_Load(object sender,System.EventArgs e)
	{
	}

    public virtual DataView FilterSort(DataTable dtForm)
    {
        return new DataView(dtForm);
    }

    public void SetResultSetId(int ResultSetId)
    {
        rsi = ResultSets.GetLoadedRSI(ResultSetId,Caller);
    }

    public string Form(string QuestionIdName)
    {
        if (string.IsNullOrEmpty(QuestionIdName))
        {
            return null;
        }
        if (rsi == null)
        {
            return null;
        }
        // The argument is lowercased but stored names are compared exactly, so a name matches only
        // if it was stored lowercase, as GetResultsForResultSetId stores it. Only the first
        // non-empty value is returned, HTML-encoded.
        QuestionIdName = QuestionIdName.ToLower();
        foreach (ResultInfo resultInfo in rsi.Results)
        {
            if (resultInfo.QuestionIdName == QuestionIdName && !string.IsNullOrEmpty(resultInfo.ResultValue))
            {
                return Server.HtmlEncode(resultInfo.ResultValue);
            }
        }
        // didn't find result
        return null;
    }
}
}
