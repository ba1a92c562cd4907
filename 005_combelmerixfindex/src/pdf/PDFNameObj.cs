using System;
using System.Text;


namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Summary description for PDFNameObj.
	/// </summary>
	public class  PDFNameObj:PDFObject
	{
		private StringBuilder val;
		
		public PDFNameObj()
		{
			type = PDFOBJ_NAME;
			this.val = new StringBuilder();
		}
		
		public void  Empty()
		{
			val.Length = 0;
		}
		
		/// <returns> A .NET string containing name
		/// </returns>
		public string GetName()
		{
			return this.val.ToString();
		}
		
		/// <summary>
		/// Add a byte to the name in the required way
		/// </summary>
		/// <param name="b"></param>
		public void  AddByte(char b)
		{
			if (val.Length >= 127)
			{
				throw new System.Exception("Name longer than 127 characters");
			}
			this.val.Append(b);
		}
	}
}
