/*
 * Wraps a PDFObjectTable as a PDF array and tags itself PDFOBJ_ARRAY, so callers can check GetType
 * before they cast.
 */
namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Summary description for PDFArrayObj.
	/// </summary>
	public class  PDFArrayObj:PDFObject
	{
		public PDFArrayObj()
		{
			array = new PDFObjectTable();
			type = PDFOBJ_ARRAY;
		}
		
		public void  AddObj(PDFObject e)
		{
			array.Add(e);
		}
		
		public int GetSize()
		{
			return array.GetSize();
		}
		
		public PDFObject GetAt(int i)
		{
			return array.GetAt(i);
		}
		
		private PDFObjectTable array;
	}
}
