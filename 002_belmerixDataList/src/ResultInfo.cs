/*
 * Holds one answer in a result set: a question name, an option name and a value.
 * GetResultsForResultSetId lowercases both names after loading, and FilterSortBase.Form relies on
 * that when it matches names.
 */
namespace belmerix.Data.List
{
    public class ResultInfo
    {
        private string _lcQuestionIdName = null;
        public string QuestionIdName
        {
            get { return _lcQuestionIdName; }
            set { _lcQuestionIdName = value; }
        }

        private string _lcQuestionOptionIDName = null;
        public string QuestionOptionIDName
        {
            get { return _lcQuestionOptionIDName; }
            set { _lcQuestionOptionIDName = value; }
        }
        
        private string _ResultValue = null;
        public string ResultValue
        {
            get { return _ResultValue; }
            set { _ResultValue = value; }
        }

    }
}
