/*
 * Holds one form group's identifiers, its number, the questions it contains and a link back to its
 * GroupControl; each property is a plain field-backed get and set with no checks.
 */
using System.Collections.Generic;

namespace belmerix.Data.Form
{
    public class GroupInfo
    {
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add questions without creating
        /// the list first.
        /// </summary>
        public List<QuestionInfo> questions = new List<QuestionInfo>();
        public GroupControl control;  // Link to the GroupControl object

        public GroupInfo() { }

        int _GroupId;
        public int GroupId {
            get { return _GroupId; }
            set { _GroupId = value; }
        }

        string _GroupIdName;
        public string GroupIdName {
            get { return _GroupIdName; }
            set { _GroupIdName = value; }
        }

        string _GroupControlName;
        public string GroupControlName {
            get { return _GroupControlName; }
            set { _GroupControlName = value; }
        }

        int _GroupNo;
        public int GroupNo {
            get { return _GroupNo; }
            set { _GroupNo = value; }
        }
    }
}
