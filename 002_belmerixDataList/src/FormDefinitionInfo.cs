/*
 * Carries one question entry of a form definition: the form, group and question names, a type name
 * and a question number. These are plain get/set properties with no checks, so nulls and any
 * integer are stored as given.
 */
namespace belmerix.Data.List
{
    public class FormDefinitionInfo
    {
        private string _FormIdName;
        public string FormIdName
        {
            get { return _FormIdName; }
            set { _FormIdName = value; }
        }
        private string _GroupIdName;
        public string GroupIdName
        {
            get { return _GroupIdName; }
            set { _GroupIdName = value; }
        }
        private string _QuestionIDName;
        public string QuestionIDName
        {
            get { return _QuestionIDName; }
            set { _QuestionIDName = value; }
        }
        private string _QuestionTypeName;
        public string QuestionTypeName
        {
            get { return _QuestionTypeName; }
            set { _QuestionTypeName = value; }
        }
        private int _QuestionNo;
        public int QuestionNo
        {
            get { return _QuestionNo; }
            set { _QuestionNo = value; }
        }
    }
}
