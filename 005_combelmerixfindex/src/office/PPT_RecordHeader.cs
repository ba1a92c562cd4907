/*
 * Reads one 8-byte record header and splits it into version, instance, type and length. It can
 * first seek to an absolute offset. An offset of -1 reads from the current position, which is how
 * FindAnyText walks records in sequence.
 */
namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;

	public class PPT_RecordHeader
	{
		public byte[] contents = new byte[8];
		public int recVer = -1;
		public int recInstance = -1;
		public int recType = -1;
		public int recLen = -1;

		public PPT_RecordHeader(DocumentInputStream stream, long offset)
		{
			if (offset != -1)
			{
				stream.Seek(offset, System.IO.SeekOrigin.Begin);
			}

			// Get the header data
			int bytesRead = stream.Read(contents, 0, contents.Length);
			// Reading zero bytes raises PPT_EOFException, which Parse treats as the normal end. A
			// partial header raises a plain IOException.
			if (bytesRead == 0)
			{
				throw new PPT_EOFException("EOF");
			}

			if (bytesRead != contents.Length)
			{
				throw new System.IO.IOException("Error");
			}

			// Get different bits that make up the header
			int setOne = PowerPointParser.getWord(contents, 0);

			// The first little-endian word holds the version in its low 4 bits and the instance in
			// the upper 12, so 0x001F gives version 15 and instance 1.
			recVer = setOne & 0x0F;
			recInstance = (setOne >> 4) & 0x0fff;
			recType = PowerPointParser.getWord(contents, 2);
			org.apache.poi.hpsf.littleendian.DWord recLenDW = new org.apache.poi.hpsf.littleendian.DWord(contents, 4);
			recLen = recLenDW.intValue();
		}

		public override string ToString()
		{
			return "[PPT_RecordHeader: " + recVer + " " + recInstance + " " + recType + " " + recLen + "]";
		}
	}
}
