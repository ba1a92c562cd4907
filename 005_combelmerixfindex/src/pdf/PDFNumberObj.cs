/*
 * Holds a PDF number as an int or a float, as SetVal's flag says, and converts on read to
 * whichever form is asked for.
 */
namespace com.belmerix.findex.pdf
{
	/// <summary>An integer or real number.</summary>
	public class PDFNumberObj : PDFObject
	{
		private bool isFloat;
		private int intVal;
		private float floatVal;

		public PDFNumberObj()
		{
			type = PDFOBJ_NUMBER;
		}

		public void SetVal(bool _isFloat, int _intVal, float _floatVal)
		{
			isFloat = _isFloat;
			intVal = _intVal;
			floatVal = _floatVal;
		}

		public int GetIntVal()
		{
			// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
			return isFloat ? (int)floatVal : intVal;
		}

		public float GetFloatVal()
		{
			return isFloat ? floatVal : intVal;
		}
	}
}
