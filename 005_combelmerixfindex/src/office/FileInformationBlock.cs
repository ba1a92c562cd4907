/*
 * Reads the fixed header and three count-prefixed tables at the start of a document stream, then
 * answers indexed lookups into them. read must run first. Every getter builds a POI ShortField or
 * IntegerField over the bytes that read stored, at an offset scaled from the index.
 */
using IOException = System.IO.IOException;

namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using IntegerField = org.apache.poi.util.IntegerField;
	using ShortField = org.apache.poi.util.ShortField;

	public class FileInformationBlock
	{
		/// <summary>
		/// This fixed 32-byte header supplies the short at offset 2 that read checks, and the flag
		/// word at offset 10 that read, IsFileComplex and GetTableStreamNum test.
		/// </summary>
		internal byte[] header = new byte[32];
		internal bool complex = false;
		internal byte[] shortarray;
		internal byte[] longarray;
		internal byte[] fclcbarray;

		public virtual void read(DocumentInputStream docstream)
		{
			docstream.Read(header, 0, header.Length);
			ShortField shortfield = new ShortField(2, header);
			// Header values below 193 are rejected. The message text is what the parsers'
			// IOException handlers look for.
			if (shortfield.Value < 193)
			{
				throw new IOException("Unable to read entire");
			}
			shortfield = new ShortField(10, header);
			// Bit 256 of the flag word stops reading with a WDPException rather than an
			// IOException.
			if ((shortfield.Value & 256) != 0)
			{
				throw new WDPException("File is encrypted");
			}
			// The same field object pulls each next 16-bit count from the stream, so the three
			// count-then-array reads must stay in this order. Counts are scaled by 2, 4 and 8
			// bytes; for example, a count of 93 gives a 744-byte fclcb array.
			shortfield.readFromStream(docstream);
			shortarray = new byte[shortfield.Value * 2];
			docstream.Read(shortarray, 0, shortarray.Length);
			shortfield.readFromStream(docstream);
			longarray = new byte[shortfield.Value * 4];
			docstream.Read(longarray, 0, longarray.Length);
			shortfield.readFromStream(docstream);
			fclcbarray = new byte[shortfield.Value * 8];
			docstream.Read(fclcbarray, 0, fclcbarray.Length);
		}

		public virtual bool IsFileComplex()
		{
			bool b = false;
			ShortField shortfield = new ShortField(10, header);
			if ((shortfield.Value & 4) != 0)
			{
				b = true;
			}
			return b;
		}

		public virtual int GetTableStreamNum()
		{
			ShortField shortfield = new ShortField(10, header);
			// Bit 9 of the flag word is shifted down to 0 or 1. For example, flags 0x0204 yields
			// 1.
			int bit = (shortfield.Value & 512) >> 9;
			return bit;
		}

		public virtual short GetShortAt(int index)
		{
			ShortField shortfield = new ShortField(index * 2, shortarray);
			return shortfield.Value;
		}

		public virtual int GetLongAt(int index)
		{
			IntegerField field = new IntegerField(index * 4, longarray);
			return field.get();
		}

		public virtual fclcb GetFCLCBAt(int index)
		{
			// Each entry is 8 bytes, fc then lcb, so index 3 reads offsets 24 and 28.
			IntegerField field1 = new IntegerField(index * 8, fclcbarray);
			IntegerField field2 = new IntegerField(index * 8 + 4, fclcbarray);

			return new fclcb(field1.get(), field2.get());
		}
	}
}
