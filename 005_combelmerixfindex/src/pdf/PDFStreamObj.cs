using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// A stream: its dictionary and its bytes. DecryptAndDecode turns the bytes as read into the
	/// data they stand for.
	/// </summary>
	public class PDFStreamObj : PDFObject
	{
		public static ParseHandler UserCallback;

		private Output output;
		private PDFDictObj dict;
		private PDFObjRefNos objref;
		public byte[] buf;
		public int length;

		public PDFStreamObj(Output _output, PDFDictObj _dict, PDFObjRefNos _objref)
		{
			type = PDFOBJ_STREAM;
			output = _output;
			dict = _dict;
			objref = _objref;
		}

		public bool GetDictIntValue(string key, cInt pi, PDFFile m_PDFFile)
		{
			return dict.GetIntValue(key, pi, m_PDFFile);
		}

		public byte[] AllocBuf(int size)
		{
			buf = new byte[size];
			length = size;
			return buf;
		}

		public void SetType(int t)
		{
			type = t;
		}

		public void DeleteBuf()
		{
			buf = null;
			length = 0;
		}

		/// <summary>
		/// Decrypts the bytes when the file is encrypted, then undoes each /Filter in turn:
		/// FlateDecode, LZWDecode, ASCII85Decode and ASCIIHexDecode. False for any other filter
		/// (images) or bad data, which leave nothing to read as text.
		/// </summary>
		public bool DecryptAndDecode(PDFFile file)
		{
			if (file.DecryptNow && objref != null && !(objref.objno == 0 && objref.genno == 0))
				file.DecryptBuffer(buf, length, objref);
			PDFObject filter = dict.GetValue("/Filter");
			if (filter == null)
				return true;
			PDFArrayObj filters = file.DerefTypedObj(filter, PDFOBJ_ARRAY) as PDFArrayObj;
			int count = filters != null ? filters.GetSize() : 1;
			try
			{
				for (int i = 0; i < count; i++)
				{
					PDFNameObj name = (PDFNameObj)file.DerefTypedObj(filters != null ? filters.GetAt(i) : filter, PDFOBJ_NAME);
					if (name == null)
						return false;
					byte[] data;
					switch (name.GetName())
					{
						case "/FlateDecode": case "/Fl": data = Inflate(); break;
						case "/LZWDecode": case "/LZW": data = LZWDecode(); break;
						case "/ASCII85Decode": case "/A85": data = ASCII85Decode(); break;
						case "/ASCIIHexDecode": case "/AHx": data = ASCIIHexDecode(); break;
						default: return false;
					}
					buf = data;
					length = data.Length;
				}
			}
			catch (Exception e)
			{
				if (UserCallback != null)
					UserCallback.ReportError("Stream could not be decoded: " + e.Message);
				return false;
			}
			return true;
		}

		private byte[] Inflate()
		{
			MemoryStream result = new MemoryStream();
			using (InflaterInputStream inflater = new InflaterInputStream(new MemoryStream(buf, 0, length)))
			{
				byte[] chunk = new byte[4096];
				int n;
				try
				{
					while ((n = inflater.Read(chunk, 0, chunk.Length)) > 0)
						result.Write(chunk, 0, n);
				}
				catch (Exception)
				{
					// A stream cut short keeps what was inflated before the break.
					if (result.Length == 0)
						throw;
				}
			}
			return result.ToArray();
		}

		/// <summary>LZW with early change, codes of 9 to 12 bits, 256 to clear and 257 to end.</summary>
		private byte[] LZWDecode()
		{
			MemoryStream result = new MemoryStream();
			byte[][] table = new byte[4096][];
			for (int i = 0; i < 256; i++)
				table[i] = new byte[] { (byte)i };
			int next = 258, width = 9, bits = 0, bitCount = 0;
			byte[] previous = null;
			for (int pos = 0; pos < length; )
			{
				while (bitCount < width && pos < length)
				{
					bits = (bits << 8) | buf[pos++];
					bitCount += 8;
				}
				if (bitCount < width)
					break;
				int code = (bits >> (bitCount - width)) & ((1 << width) - 1);
				bitCount -= width;
				if (code == 256)
				{
					next = 258;
					width = 9;
					previous = null;
					continue;
				}
				if (code == 257)
					break;
				byte[] entry;
				if (code < next && table[code] != null)
					entry = table[code];
				else if (code == next && previous != null)
				{
					entry = new byte[previous.Length + 1];
					previous.CopyTo(entry, 0);
					entry[previous.Length] = previous[0];
				}
				else
					throw new IOException("bad LZW code");
				result.Write(entry, 0, entry.Length);
				if (previous != null && next < 4096)
				{
					byte[] added = new byte[previous.Length + 1];
					previous.CopyTo(added, 0);
					added[previous.Length] = entry[0];
					table[next++] = added;
				}
				previous = entry;
				if (next + 1 >= (1 << width) && width < 12)
					width++;
			}
			return result.ToArray();
		}

		/// <summary>Groups of five characters '!'..'u' for four bytes, 'z' for four zeros, ending at "~>".</summary>
		private byte[] ASCII85Decode()
		{
			MemoryStream result = new MemoryStream();
			long group = 0;
			int count = 0;
			for (int i = 0; i < length; i++)
			{
				int c = buf[i];
				if (c == '~')
					break;
				if (c == 'z' && count == 0)
				{
					result.Write(new byte[4], 0, 4);
					continue;
				}
				if (c < '!' || c > 'u')
					continue;
				group = group * 85 + (c - '!');
				if (++count == 5)
				{
					for (int s = 24; s >= 0; s -= 8)
						result.WriteByte((byte)(group >> s));
					group = 0;
					count = 0;
				}
			}
			if (count > 1)
			{
				// A last group of n characters, padded with 'u', gives n-1 bytes.
				for (int pad = count; pad < 5; pad++)
					group = group * 85 + 84;
				for (int b = 0, s = 24; b < count - 1; b++, s -= 8)
					result.WriteByte((byte)(group >> s));
			}
			return result.ToArray();
		}

		/// <summary>Pairs of hex digits, white space skipped, ending at '>'; an odd last digit is followed by 0.</summary>
		private byte[] ASCIIHexDecode()
		{
			MemoryStream result = new MemoryStream();
			int high = -1;
			for (int i = 0; i < length && buf[i] != '>'; i++)
			{
				int digit = Uri.IsHexDigit((char)buf[i]) ? Uri.FromHex((char)buf[i]) : -1;
				if (digit < 0)
					continue;
				if (high < 0)
					high = digit;
				else
				{
					result.WriteByte((byte)((high << 4) | digit));
					high = -1;
				}
			}
			if (high >= 0)
				result.WriteByte((byte)(high << 4));
			return result.ToArray();
		}
	}
}
