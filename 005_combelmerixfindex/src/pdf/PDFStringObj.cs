using System.Text;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// A string. Its bytes are kept as read (and decrypted): a content stream's text is decoded
	/// from them through the font. GetString gives the bytes as characters 0..255, or the text of a
	/// UTF-16 string, which starts with the bytes FE FF.
	/// </summary>
	public class PDFStringObj : PDFObject
	{
		private PDFObjRefNos objref;
		internal StringBuilder raw = new StringBuilder();
		private StringBuilder text = new StringBuilder();

		/// <param name="_objref">the object the string belongs to, which its decryption needs; null inside arrays and content</param>
		public PDFStringObj(PDFObjRefNos _objref)
		{
			type = PDFOBJ_STRING;
			objref = _objref;
		}

		public void Empty()
		{
			raw.Length = 0;
			text.Length = 0;
		}

		public void AddByte(char b)
		{
			raw.Append((char)(b & 0xFF));
		}

		/// <summary>Decrypts the bytes with the key of the object the string stands in.</summary>
		public void DecryptDecodeBuffer(PDFFile file)
		{
			if (file.DontDecryptStrings || objref == null || raw.Length == 0 || (objref.objno == 0 && objref.genno == 0))
				return;
			byte[] bytes = new byte[raw.Length];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)raw[i];
			file.DecryptBuffer(bytes, bytes.Length, objref);
			raw.Length = 0;
			foreach (byte b in bytes)
				raw.Append((char)b);
		}

		public void ConvertToUnicode()
		{
			text.Length = 0;
			if (raw.Length >= 2 && raw[0] == 0xFE && raw[1] == 0xFF)
			{
				for (int i = 2; i + 1 < raw.Length; i += 2)
					text.Append((char)((raw[i] << 8) | raw[i + 1]));
			}
			else
				text.Append(raw.ToString());
		}

		public StringBuilder GetString()
		{
			return text;
		}

		public int GetStringLen()
		{
			return text.Length;
		}
	}
}
