namespace com.belmerix.findex.pdf
{
	/// <summary>An indirect reference, "objno genno R".</summary>
	public class PDFObjRef : PDFObject
	{
		private PDFObjRefNos objref = new PDFObjRefNos();

		public PDFObjRef()
		{
			type = PDFOBJ_REFERENCE;
		}

		public void SetObjGenNo(int objno, int genno)
		{
			objref.objno = objno;
			objref.genno = genno;
		}

		public PDFObjRefNos GetObjRef()
		{
			PDFObjRefNos copy = new PDFObjRefNos();
			GetObjRef(copy);
			return copy;
		}

		public void GetObjRef(PDFObjRefNos fill)
		{
			fill.objno = objref.objno;
			fill.genno = objref.genno;
		}

		/// <summary>The integer the reference leads to; false if it leads to no number.</summary>
		public bool GetIntValue(cInt pi, PDFFile m_PDFFile)
		{
			PDFNumberObj num = (PDFNumberObj)m_PDFFile.DerefTypedObj(this, PDFOBJ_NUMBER);
			if (num == null)
				return false;
			pi.value = num.GetIntVal();
			return true;
		}
	}
}
