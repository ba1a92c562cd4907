/*
 * One stored answer: group, question and option id names plus the value as text. GetLastResult and
 * GetLastResultAuthorised match rows on QuestionIdName, and on QuestionOptionIdName when the
 * caller names an option.
 */
using DotNetNuke;

namespace belmerix.Data.Form
{
    public class ResultInfo
    {
        public ResultInfo()
        {
        }

        // Result GroupId
        private string _GroupIdName;
        public string GroupIdName
        {
            get { return _GroupIdName; }
            set { _GroupIdName = value; }
        }
        // Result QuestionIdName
        private string _QuestionIdName;
        public string QuestionIdName
        {
            get { return _QuestionIdName; }
            set { _QuestionIdName = value; }
        }
        // Result QuestionOptionIdName
        private string _QuestionOptionIdName;
        public string QuestionOptionIdName
        {
            get { return _QuestionOptionIdName; }
            set { _QuestionOptionIdName = value; }
        }
        // Result ResultValue
        private string _ResultValue;
        public string ResultValue
        {
            get { return _ResultValue; }
            set { _ResultValue = value; }
        }
    }
}
