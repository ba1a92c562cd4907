namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// The object and generation numbers of an indirect object. Object number -1 marks "none yet".
	/// </summary>
	public class PDFObjRefNos
	{
		public int objno;
		public int genno;

		public PDFObjRefNos()
		{
			objno = 0;
			genno = 0;
		}

		public static PDFObjRefNos getDuff()
		{
			PDFObjRefNos duff = new PDFObjRefNos();
			duff.objno = -1;
			return duff;
		}

		public bool isDuff()
		{
			return objno == -1;
		}
	}
}
