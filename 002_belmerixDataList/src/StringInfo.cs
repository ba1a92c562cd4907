/*
 * Pairs a string's identifying name with its text as plain settable properties.
 */
namespace belmerix.Data.List
{
    public class StringInfo
    {
        private string _IDName;
        public string IDName
        {
            get { return _IDName; }
            set { _IDName = value; }
        }
        private string _Text;
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }
    }
}
