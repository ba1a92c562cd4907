/*
 * Describes one option of a question: its id name, its value text, whether it is a specify option
 * with a typed answer, whether it starts checked, and a script string. Setting the value text also
 * keeps a numeric copy of it.
 */
namespace belmerix.Data.Form
{
    public class QuestionOptionInfo
    {
        public QuestionOptionInfo() { }

        string _QuestionOptionIdName;
        public string QuestionOptionIdName {
            get { return _QuestionOptionIdName; }
            set { _QuestionOptionIdName = value; }
        }

        string _QuestionOption;
        int _QuestionOptionAsInt ;
        /// <summary>
        /// Each set parses the new text again: "12" gives QuestionOptionAsInt 12, while null or
        /// "abc" leaves it 0.
        /// </summary>
        public string QuestionOption {
            get { return _QuestionOption; }
            set {
                _QuestionOption = value;
                _QuestionOptionAsInt = 0 ;
                int.TryParse ( _QuestionOption , out _QuestionOptionAsInt );
            }
        }
        public int QuestionOptionAsInt { get { return _QuestionOptionAsInt; } }

        bool _Specify;
        public bool Specify {
            get { return _Specify; }
            set { _Specify = value; }
        }

        bool _Checked;
        public bool Checked {
            get { return _Checked; }
            set { _Checked = value; }
        }

        string _Javascript;
        public string Javascript {
            get { return _Javascript; }
            set { _Javascript = value; }
        }
    }
}
