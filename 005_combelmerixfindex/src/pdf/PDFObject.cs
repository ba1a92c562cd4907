using System;
using System.Text;
using System.IO;

namespace com.belmerix.findex.pdf
{



	/// <summary> This is the base class for all PDFObjects.
	/// </summary>
	public class PDFObject
	{
		/// <summary> This method will return the type of the object,
		/// one of the PDFOBJ_ values below.
		/// </summary>
		/// <returns> see above
		/// 
		/// </returns>
		public virtual int GetType()
		{
			return type;
		}

		public const int PDFOBJ_NULL = 1;
		public const int PDFOBJ_BOOL = 2;
		public const int PDFOBJ_NUMBER = 3;
		public const int PDFOBJ_STRING = 5;
		public const int PDFOBJ_NAME = 6;
		public const int PDFOBJ_ARRAY = 7;
		public const int PDFOBJ_DICTIONARY = 8;
		public const int PDFOBJ_STREAM = 9;
		public const int PDFOBJ_REFERENCE = 10;
		public const int PDFOBJ_DELIMITER = 11;

		public const int PDFCOMP_LZW = 1;
		public const int PDFCOMP_FLATE = 2;
		public const int PDFCOMP_ASCII85 = 3;


		public const int PDFDocEncoding = 0;
		public const int StandardEncoding = 1;
		public const int MacRomanEncoding = 2;
		public const int WinAnsiEncoding = 3;
		public const int MacExpert = 4;
		public static readonly int DefaultEncoding = 5;
		public const int SafeEncoding = 5;
		public const int CustomEncoding = 6;
		public const int IdentityEncoding = 7;
		public const int IgnoreThisEncoding = 8;
		public const int MaxEncoding = 8;
		internal const int MAXLINELENGTH = 256;

		// seek origins
		internal const int begin = 0;
		internal const int current = 1;
		internal const int end = 2;
		protected internal int type;
		// stores the type of the object
		/// <summary> Constructor of this class. 
		/// 
		/// Initializes the type of the object to 0
		/// </summary>
		public PDFObject()
		{
			type = 0;
			// type for error detection
		}
	}

	public class LowLevel:PDFObject
	{
		internal System.Text.StringBuilder LineBuf;
        internal byte[] MainBuffer;
		internal int MainBufferSize;
        private byte[] ExtraBuffer;
		private int ExtraBufferSize;
		private int BufferPtr;
		private bool EOFOK = false;

		internal LowLevel()
		{
			MainBuffer = new byte[0];
			MainBufferSize = 0;
            ExtraBuffer = new byte[0];
			ExtraBufferSize = 0;
			BufferPtr = 0;
		}

		internal void  ReadFileIntoMemory(System.IO.Stream inStream)
		{
            // A seekable stream allocates its full length plus one byte so the first read does not
            // fill the buffer and trigger growth.
            int BufSize = 2048; // start small
			if (inStream.CanSeek)
			{
				BufSize = (int) inStream.Length + 1;
			}
			BufferPtr = 0;
			int Ptr = 0;
			MainBuffer = new byte[BufSize];
			MainBufferSize = 0;
			while (true)
			{
				int ReadSize = BufSize - Ptr;
				int num = inStream.Read(MainBuffer, Ptr, ReadSize);
				if (num == 0) 
					return;	// end of file

				MainBufferSize += num;
				Ptr += num;
				// A read that fills the space left means more data may remain; the buffer grows
				// fourfold, e.g. 2048 to 8192, keeping the bytes read so far.
				if (num == ReadSize)
				{
					// we need to increase the buffer size, since the old one is too small
					int NewSize = BufSize;
					BufSize <<= 2;
					byte[] NewBuffer = new byte[BufSize];
					Array.Copy(MainBuffer, NewBuffer, NewSize);
					MainBuffer = NewBuffer;
				}
			}
		}

		// return buffer pointer
		internal int PDFGetPosition()
		{
			return BufferPtr;
		}

		// non recursive buffer is used
        internal void StartUsingExtraBuffer(byte[] buf, int BufSize)
		{
			ExtraBuffer = buf;
			ExtraBufferSize = BufSize;
		}

		internal void StopUsingExtraBuffer()
		{
			ExtraBuffer = null;
			ExtraBufferSize = 0;
		}

		/// <summary>
		/// EOFOK is reset in finally so a throw cannot leave later reads in tolerant mode.
		/// </summary>
		internal char PDFGetByteEOFOK()
		{
			try
			{
				EOFOK = true;
				char ch = PDFGetByte();
				return ch;
			}
			finally
			{
				EOFOK = false;
			}
		}

		// reads one octet and updates the buffer pointer
		internal char PDFGetByte()
		{
			if (BufferPtr < 0) 
			{
				throw new System.IO.EndOfStreamException("PDFGetByte: Read before start of file");
            }
			short val2;
			// Positions past the main buffer continue into the extra buffer, so the two act as one
			// contiguous range.
			if (BufferPtr >= MainBufferSize) 
			{
				int number = BufferPtr - MainBufferSize;
				if (number >= ExtraBufferSize) 
				{
					// In EOF-tolerant mode a read past both buffers returns char 0; callers cannot
					// tell this from a real NUL byte.
					if (EOFOK)
						return (char)0;
					throw new System.IO.EndOfStreamException("PDFGetByte: invalid BufferPtr");
                }
				BufferPtr++;
				val2 = (short) ExtraBuffer[number];
			}
			else 
			{
				val2 = (short) MainBuffer[BufferPtr++];
			}
			return (char) (val2 & 0xff);
		}

		// reads bytes and updates
		internal void PDFGetBytes(byte[] buf, int length)
		{
			// Bulk reads come only from the main buffer and never cross into the extra buffer.
			if (BufferPtr + length > MainBufferSize) 
			{
				throw new System.Exception("PDFGetBytes: not enough data in file");
			}
			Array.Copy(MainBuffer, BufferPtr, buf, 0, length);
			BufferPtr += length;
		}

		// sets the buffer pointer to the offset (absolute from start of file)
		internal long PDFSeek(long lOff)
		{
			return PDFSeek(lOff, begin);
		}

		// sets the buffer pointer to the offset (absolute or relative)
		internal long PDFSeek(long lOff, int nFrom)
		{
			switch (nFrom) 
			{
				case begin: 
					BufferPtr = (int) lOff;
					break;

				case current: 
					BufferPtr += (int) lOff;
					break;

				case end: 
					BufferPtr = MainBufferSize + (int) lOff;
					break;

				default: 
					throw new System.Exception("PDFSeek: Bad nFrom");
			}
			return BufferPtr;
		}

		// reads the line and updates the buffer pointer
		// until CR or NL and not CRNL or NLCR have been encountered
		internal void  ReadLine()
		{
			ReadLine(- 1);
		}

		// maxsize is -1 for "no limit" 
		internal void ReadLine(int maxsize)
		{
            int count = 0;

			LineBuf.Length = 0;	// clear the line buffer
			while (true)
			{
			    char oneByte = PDFGetByteEOFOK();
				if (oneByte == (char)(0)) // EOF
					return;

                // CR, LF, CRLF and LFCR each end a line; any other following byte is pushed back
                // for the next read.
                if (oneByte == '\n')
				{
					switch (PDFGetByteEOFOK())
					{
                        case (char)(0):
							break;

                        case '\r':
							break;

						default:
							PDFSeek(-1, current);
							return;
					}
					break;
				}

                if (oneByte == '\r')
				{
					switch (PDFGetByteEOFOK())
					{
                        case (char)(0):
							break;

                        case '\n':
							break;

						default:
							PDFSeek(-1, current);
							return;
					}
					break;
				}

				if (maxsize != -1 && count >= maxsize)
					break;

				// Characters past MAXLINELENGTH (256) are consumed but not stored, so long lines
				// are cut while the pointer still moves past them.
				if (count < MAXLINELENGTH)
				{
					LineBuf.Append(oneByte);
					count++;
				}
			}
		}

		// gets a token and updates the buffer pointer
		internal void  ReadToken()
		{
            char lcOctet = (char)0;

			LineBuf.Length = 0;
			// clear the Linebuffer
			do 
			{
				lcOctet = PDFGetByte();
			}
			while (char.IsWhiteSpace(lcOctet));
			LineBuf.Append(lcOctet);
			// "<<" and ">>" are two-byte tokens; a single "<" or ">" stays a one-byte token and
			// the next byte is unread.
			switch (LineBuf[0]) 
			{
				case '<': 
					lcOctet = PDFGetByte();
					if (lcOctet == '<') 
					{
						LineBuf.Append(lcOctet);
						return ;
					}
					PDFSeek(-1, current);
					return ;
				
				case '>': 
					lcOctet = PDFGetByte();
					if (lcOctet == '>') 
					{
						LineBuf.Append(lcOctet);
						return ;
					}
					PDFSeek(-1, current);
					return ;
				
				case '(': 
				case ')': 
				case '[': 
				case ']': 
					break;
				
				default: 
					do 
					{
						lcOctet = PDFGetByte();
						// These delimiters end a name or number token and are pushed back so the
						// next ReadToken returns them.
						if (lcOctet == '/' || lcOctet == ')' || lcOctet == ']' || lcOctet == '>') 
						{
							PDFSeek(-1, current);
							break;
						}
                        if (char.IsWhiteSpace(lcOctet))
                        {
							break;
						}
						// Stored tokens are capped at 255 characters; the rest are skipped.
						if (LineBuf.Length < 255)
						    LineBuf.Append(lcOctet);
					}
					while (true);
					break;
			}
			return ;
		}

		internal bool ReadBackLine()
		{
			LineBuf.Length = 0;
			// clear the Linebuffer
			// seek to end of previous line
            char lChar;
			try
			{
				// Walks back over line-end bytes before the current position; failing at start of
				// file returns true.
				do 
				{
					PDFSeek(-1, current);
					lChar = PDFGetByte();
					PDFSeek(-1, current);
				}
				while (lChar == '\n' || lChar == '\r');
			}
			catch (System.IO.EndOfStreamException)
			{
				return true;
			}
			// find start of previous line
			try
			{
				do 
				{
					PDFSeek(-1, current);
					lChar = PDFGetByte();
					PDFSeek(-1, current);
				}
				while (lChar != '\n' && lChar != '\r');
			}
			catch (System.IO.EndOfStreamException)
			{
				// not finding CR or LF is ok -> might be start of file
			}
			// skip over LF or CR
            long pos = PDFSeek(1, current);
			// read the line
			try
			{
				ReadLine();
			}
			catch (System.Exception)
			{
			}
			// After reading, the pointer returns to the line start, so repeated calls walk the
			// file backward line by line.
			PDFSeek(pos);
			return false;
		}

		// skip any whitespace at the current position
		internal void SkipWhiteSpace()
		{
			char lcOctet;
			do 
			{
				lcOctet = PDFGetByte();
			}
			while (lcOctet == ' ' || lcOctet >= '\t' && lcOctet <= '\r');
			PDFSeek(-1, current);
		}

		// PDFGetHexByte returns the next ASCII hex encoded
		// byte in the input stream, or -1 at the closing '>';
		// if the '>' follows a single hex digit, that digit is
		// padded with '0' and the 0x8000 bit is set
		internal int PDFGetHexByte()
		{
			bool notmarker = true;

            char lcFirstByte = PDFGetByte();

            if (lcFirstByte == '>')
				return -1;

            char lcSecondByte = PDFGetByte();
            if (lcSecondByte == '>')
            {
                lcSecondByte = '0';
                notmarker = false;
            }

			int rc;
			char[] hexbuf = new char[2];
            hexbuf[0] = lcFirstByte;
            hexbuf[1] = lcSecondByte;
            rc = System.Convert.ToInt32(new string(hexbuf), 16);
            // Example: "A>" gives 0xA0 | 0x8000, marking that the closing '>' has already been
            // read.
            if (!notmarker)
                rc |= 0x8000;

			return rc;
		}
	}
}
