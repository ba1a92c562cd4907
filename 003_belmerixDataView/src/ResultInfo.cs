/*
 * Holds one stored answer: its question name, option name and value. ViewController fills lists of
 * it with CBO.FillCollection, which copies reader columns into properties of matching names, so
 * these names must match the result columns.
 */
namespace belmerix.Data.View
{
	///<summary>
	///	Summary description for ResultInfo.
	///</summary>
	public class ResultInfo
	{
		private string _lcQuestionIdName;
		private string _lcQuestionOptionIDName;
		private string _ResultValue;

		public string QuestionIdName {
			get {
				return _lcQuestionIdName;
			}
			set {
				_lcQuestionIdName = value;
			}
		}

		public string QuestionOptionIDName {
			get {
				return _lcQuestionOptionIDName;
			}
			set {
				_lcQuestionOptionIDName = value;
			}
		}

		public string ResultValue {
			get {
				return _ResultValue;
			}
			set {
				_ResultValue = value;
			}
		}

		public ResultInfo()
		{
		}

	}
}
