/*
 * Per-font record; ReadPage clears FoundOnThisPage on each cached font after every page.
 */
namespace com.belmerix.findex.pdf
{
	internal class PDFFontOnPage
	{
		public string Name;
		public int Encoding;
		public PDFObjRefNos ObjectID;
		public bool FoundOnThisPage;
		public char[] pCodes;
		public int NumCodes;
	}
}
