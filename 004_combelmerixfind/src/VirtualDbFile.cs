/*
 * Wraps another DbFile, forwards loading, seeking, byte reads and use counting to it, and builds
 * typed reads on top of its single byte read. Every typed read goes through readeof, so a value
 * cut short by end of file throws EndOfStreamException instead of returning part of a value.
 * Integers are little-endian, and strings are UTF-8 decoded by hand and end at NUL or, on request,
 * at a line feed. A static twin of the string reader takes a TextReader instead, so it works with
 * no database file. The constructor loads the URL at once and throws on failure.
 */
using System;
using System.Text;

namespace com.belmerix.find
{
	
	public class VirtualDbFile : DbFile
	{
		private DbFile dbfile = null;
		
		// VirtualDbFile -  - create a file that points to a larger database file
		public VirtualDbFile(DbFile _dbfile, System.Uri url)
		{
			dbfile = _dbfile;
			// A null wrapped file or a failed load throws IOException, so a constructor that
			// returns leaves an object whose file has loaded.
			if (dbfile == null)
			{
				throw new System.IO.IOException("VirtualDbFile: dbfile null");
			}
			if (!dbfile.Load(url))
			{
				throw new System.IO.IOException("VirtualDbFile: dbfile Load fail " + url.ToString());
			}
			
			return ;
		}
		
		// Load a database file via a URL
		public virtual bool Load(System.Uri url)
		{
			return dbfile.Load(url);
		}
		
		// virtual seek
		public virtual bool moveTo(long ptr)
		{
			return dbfile.moveTo(ptr);
		}
		
		// reads a byte or -1 if at eof
		public virtual int readnoeof()
		{
			return dbfile.readnoeof();
		}
		
		// increment use count
		public virtual void  startUsing()
		{
			dbfile.startUsing();
		}
		
		// decrement use count
		public virtual void  stopUsing()
		{
			dbfile.stopUsing();
		}
		
		// reads a byte, throws Eof if at eof
		public virtual int readeof()
		{
			int c = readnoeof();
			// The wrapped file reports end of file with a negative value, which becomes an
			// exception here.
			if (c < 0)
			{
				throw new System.IO.EndOfStreamException();
			}
			return c;
		}
		
		// signed int
		internal virtual sbyte ReadByte()
		{
			// The cast keeps the low 8 bits as signed, so a byte of 0xFF gives -1; callers use the
			// sign as a flag.
			return (sbyte) readeof();
		}
		
		// A 16-bit signed word
		internal virtual short ReadWord()
		{
			int lo = readeof();
			int hi = readeof();
			// Low byte first: bytes 0x34, 0x12 give 0x1234, while bytes 0x00, 0x80 give 0x8000,
			// which the short cast turns into -32768.
			return (short) ((hi << 8) + lo);
		}
		
		
		// A true 32 bit
		internal virtual int ReadDword()
		{
			int lo = readeof();
			int hi = readeof();
			int hi2 = readeof();
			int hi3 = readeof();
			// Low byte first; a top byte of 0x80 or more makes the result negative.
			return (hi3 << 24) + (hi2 << 16) + (hi << 8) + lo;
		}
		
		// read a 64 bit signed long from the database
		internal virtual long ReadLong()
		{
			// The mask drops the sign extension that casting a negative int to ulong brings, so
			// ReadDword's -1 gives 0xFFFFFFFF, which fills just the low 32 bits.
			ulong lo = (ulong) ReadDword() & 0xFFFFFFFF;
			ulong hi = (ulong) ReadDword() & 0xFFFFFFFF;
			ulong g = (hi << 32) + lo;
			return (long) g;
		}
		
		// unsigned int
		internal virtual int ReadUnsignedInt(int size)
		{
			sbyte first;
			int firstI;
            switch (size)
            {
			
                case 1: 
                    first = ReadByte();
                    firstI = (int) first;
                    if (first < 0)
                    {
                        // Rebuilds the unsigned byte from the signed one: -1 (0xFF) gives 0x7F +
                        // 0x80 = 255.
                        firstI = (first & 0x7F) + 0x80;
                    }
                    return firstI;
			
                case 2: 
                    short firstW = ReadWord();
                    int first16 = (int) firstW;
                    if (firstW < 0)
                    {
                        first16 = (firstW & 0x7FFF) + 0x8000;
                    }
                    return first16;
			
                case 4: 
                    int first32 = ReadDword();
                    if (first32 < 0)
                    {
                        // A 4-byte value at or above 2^31 can't fit a positive int, so it throws
                        // instead of wrapping.
                        throw new System.IO.IOException("Dword gone negative");
                    }
                    return first32;
			
                default: 
                    throw new System.IO.IOException("Bad ReadUnsignedInt size: " + size);
			
            }
		}
		
		
		
		// ReadString - Read a string (possibly terminated by our standard string format).
		internal virtual System.String ReadString()
		{
			return ReadString(false);
		}
		
		// Read a string expressed in UTF-8 - using CRLF or NUL as string terminator
		public virtual System.String ReadString(bool CRLFend)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(16);
			while (true)
			{
				int c = readeof();
				// NUL always ends the string; with CRLFend a CR is dropped and LF ends it, so
				// "ab\r\n" gives "ab".
				if (c == 0)
				{
					break;
				}
				if (CRLFend)
				{
					if (c == '\r')
					{
						continue;
					}
				}
				if (CRLFend && c == '\n')
				{
					break;
				}
				// The lead byte's high bits give the length: each pass moves cmp to the next lower
				// bit, and the first clear bit gives i continuation bytes, with msk keeping the
				// payload bits. Example: C3 A9 clears bit 0x20 on the first pass, keeps 0x03, then
				// (3 << 6) + 0x29 = 0xE9.
				if ((c & 0x80) != 0)
				{
					// UTF-8
					int cmp = 0x20;
					int msk = 0x1F;
					// A byte of the form 10xxxxxx is a continuation byte and can't start a
					// character.
					if ((c & 0x40) == 0)
					{
						throw new System.IO.IOException("bad utf8");
					}
					for (int i = 1; i < 5; i++)
					{
						if ((c & cmp) == 0)
						{
							c &= msk;
							for (int j = 0; j < i; j++)
							{
								int c2 = readeof();
								// Each following byte must be of the form 10xxxxxx, and it adds
								// six payload bits.
								if ((c2 & 0xC0) != 0x80)
								{
									throw new System.IO.IOException("bad utf8");
								}
								c = (c << 6) + (c2 & 0x3F);
							}
							break;
						}
						cmp >>= 1;
						msk >>= 1;
					}
				}
				// A code point beyond 16 bits takes two chars.
				if (c > 0xFFFF && c <= 0x10FFFF) sb.Append(char.ConvertFromUtf32(c)); else sb.Append((char) c);
			}
			return sb.ToString();
		}
		
		private static int ReadByteSafely(System.IO.Stream stream)
		{
			// Stream.ReadByte returns -1 at the end, which becomes EndOfStreamException.
			int c = stream.ReadByte();
			if (c < 0)
			{
				throw new System.IO.EndOfStreamException();
			}
			return c;
		}

		private static int ReadByteSafely(System.IO.TextReader tr)
		{
			// TextReader.Read returns -1 at the end, which becomes EndOfStreamException.
			int c = tr.Read();
			if (c < 0)
			{
				throw new System.IO.EndOfStreamException();
			}
			return c;
		}
	    // Read a string expressed in UTF-8 - using CRLF or NUL as string terminator
        public static System.String ReadString(System.IO.TextReader tr, bool CRLFend)
        {
            // Follows the same terminator and decoding rules as the instance ReadString, but reads
            // each value from the TextReader through ReadByteSafely.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(16);
            while (true)
            {
                int c = ReadByteSafely(tr);
                if (c == 0)
                {
                    break;
                }
                if (CRLFend)
                {
                    if (c == '\r')
                    {
                        continue;
                    }
                }
                if (CRLFend && c == '\n')
                {
                    break;
                }
                if ((c & 0x80) != 0)
                {
                    // UTF-8
                    int cmp = 0x20;
                    int msk = 0x1F;
                    if ((c & 0x40) == 0)
                    {
                        throw new System.IO.IOException("bad utf8");
                    }
                    for (int i = 1; i < 5; i++)
                    {
                        if ((c & cmp) == 0)
                        {
                            c &= msk;
                            for (int j = 0; j < i; j++)
                            {
                                int c2 = ReadByteSafely(tr);
                                if ((c2 & 0xC0) != 0x80)
                                {
                                    throw new System.IO.IOException("bad utf8");
                                }
                                c = (c << 6) + (c2 & 0x3F);
                            }
                            break;
                        }
                        cmp >>= 1;
                        msk >>= 1;
                    }
                }
                if (c > 0xFFFF && c <= 0x10FFFF) sb.Append(char.ConvertFromUtf32(c)); else sb.Append((char)c);
            }
            return sb.ToString();
        }
	}
}
