/*
 * Decodes one 8-byte piece entry into a stream offset, a text width and a modifier, bounded by the
 * two character positions passed in. It then reads that piece's characters one at a time from the
 * stream.
 */
namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using IntegerField = org.apache.poi.util.IntegerField;
	using ShortField = org.apache.poi.util.ShortField;

	public class PieceDescriptor
	{
		internal short flags;
		internal int fc;
		internal int cp;
		internal int length;
		internal bool unicode;
		internal PropertyModifier prm;

		public PieceDescriptor(byte[] buf, int start, int end)
		{
			ShortField temp = new ShortField(0, buf);
			flags = temp.Value;
			IntegerField fcfield = new IntegerField(2, buf);
			fc = fcfield.get();
			// When bit 0x40000000 is set, characters are one byte each, and the stored value with
			// that bit cleared is twice the real offset: 0x40000800 becomes 0x400. Otherwise the
			// offset is used as is and characters are two bytes.
			if ((fc & 0x40000000) == 0x40000000)
			{
				fc = (fc & unchecked((int)0xBFFFFFFF)) / 2;
				unicode = false;
			}
			else
			{
				unicode = true;
			}
			temp = new ShortField(6, buf);
			prm = new PropertyModifier(temp.Value);
			// length counts characters between the two positions, not bytes.
			cp = start;
			length = end - start;
		}

		public virtual void SeekToFC(DocumentInputStream docstream)
		{
			docstream.Seek(fc, System.IO.SeekOrigin.Begin);
		}

		public virtual int GetLength()
		{
			return length;
		}

		public virtual int GetFC()
		{
			return fc;
		}

		/// <summary>
		/// The caller must call SeekToFC first. Each call advances the stream by 2 bytes (low byte
		/// first) or by 1 byte.
		/// </summary>
		public virtual char GetNextChar(DocumentInputStream docstream)
		{
			char retchar;
			if (unicode)
			{
				int charval;

				charval = docstream.ReadByte();
				charval += docstream.ReadByte() << 8;

				retchar = (char)charval;
			}
			else
			{
				retchar = (char)docstream.ReadByte();
			}

			return retchar;
		}
	}
}
