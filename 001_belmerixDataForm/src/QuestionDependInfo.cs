/*
 * Holds one dependency rule for a question as four plain strings: the IdName of the question it
 * depends on, a comparison type, an operator and a value.
 */
namespace belmerix.Data.Form
{
	public class QuestionDependInfo
	{
		//note default data flow direction is column to instance
		private string _DependsOnQuestionIdName;
		/// <summary>
		/// Type, operator and value are stored exactly as set, and nothing here parses, checks or
		/// compares them.
		/// </summary>
		private string _ComparisonType;
		private string _ComparisonOperator;
		private string _ComparisonValue;
		
		public QuestionDependInfo()
		{
		}

		//==============Properties================//

		#region Data Properties
		public string DependsOnQuestionIdName
		{
			get {return _DependsOnQuestionIdName;}
			set {_DependsOnQuestionIdName = value;}
		}
		public string ComparisonType
		{
			get {return _ComparisonType;}
			set {_ComparisonType = value;}
		}
		public string ComparisonOperator
		{
			get {return _ComparisonOperator;}
			set {_ComparisonOperator = value;}
		}
		public string ComparisonValue
		{
			get {return _ComparisonValue;}
			set {_ComparisonValue = value;}
		}
		#endregion Data Properties
	}
}
