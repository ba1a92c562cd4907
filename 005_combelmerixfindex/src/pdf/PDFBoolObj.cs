namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Summary description for PDFBoolObj.
	/// </summary>
	public class  PDFBoolObj:PDFObject
	{
		/// <summary>
		/// The value is fixed at construction, since no member changes it.
		/// </summary>
		public PDFBoolObj(bool b)
		{
			type = PDFOBJ_BOOL;
			val = b;
		}
		
		public bool GetValue()
		{
			return val;
		}
		
		private bool val;
	}
}
