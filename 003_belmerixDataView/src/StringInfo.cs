/*
 * One localised text row, an identifier name and its text, filled through CBO by
 * ViewController.GetStrings from matching reader columns.
 */
namespace belmerix.Data.View
{
    ///<summary>
    ///  Summary description for StringInfo.
    ///</summary>
	public class StringInfo
	{
		private string _IDName;
		private string _Text;

		public string IDName {
			get {
				return _IDName;
			}
			set {
				_IDName = value;
			}
		}

		public string Text {
			get {
				return _Text;
			}
			set {
				_Text = value;
			}
		}

		public StringInfo()
		{
		}
	}
}
