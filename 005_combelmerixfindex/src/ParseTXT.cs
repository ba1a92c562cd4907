/*
 * Reads a plain text file into memory and passes it to a ParseHandler line by line, using the
 * first non-blank line as the title. Files beginning with the bytes FF FE are read as UTF-16
 * little-endian, all others as one byte per character. GetPosition reports the current line number
 * once a parse has loaded the text.
 */
using System;
using System.Text;
using System.IO;
using w = System.Threading.Timeout;

namespace com.belmerix.findex
{
	/// <summary> Parser for plain text files
	/// </summary>
	public sealed class ParseTXT : fisParser
	{
		private MemoryInputStream mis = null;

		public string GetPosition()
		{
			if (mis == null)
				return null;
			
			return "line " + CurrentLineNo;
		}


		public void  SetCharset(int charset)
		{	
		}

		public int parse(System.IO.Stream inputstream, ParseHandler callback, fisParserInformation info)
		{
			if (!(callback is FullTextScanner) && !(callback is TextExtractor))
				return - 1;

			mis = new MemoryInputStream();
			mis.ReadStreamIntoMemory(inputstream);
			inputstream.Close();
			inputstream = null;

			UserCallback = callback;
			CurrentLineNo = 0;
			int n = doparse(); 
			UserCallback = null;
			return n;
		}

		private ParseHandler UserCallback;

		private int CurrentLineNo;

		private int doparse()
		{
			// create fake title since we don't extract the actual text titles
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();
			int len = 0;
			bool titled = true;
			int progCount = 0;

			try
			{
				// Check unicode file
				bool UnicodeFile = false;
				// The first two bytes are peeked for the byte order mark; in 8-bit mode they are
				// replayed as the first characters so they are not lost.
				int i = mis.ReadByte();
				int j = mis.ReadByte();
				char ch1 = (char) i;
				char ch2 = (char) j;
				bool ch1ok = i >= 0;
				bool ch2ok = j >= 0;
				if (ch1ok)
				{
					if (ch2ok)
					{
						if (ch1 == 0xff && ch2 == 0xfe)
						{
							UnicodeFile = true;
						}
					}
				}

				//Read the next line
				StringBuilder sb1= new StringBuilder();
				// Abort is checked once per line and progress is shown every 100 lines.
				while (!UserCallback.AbortNow())
				{
					if ((++progCount % 100) == 0)
					{
						UserCallback.ShowProgress();
					}

					CurrentLineNo++;
					bool eof = false;
					if (UnicodeFile)
					{
						sb1.Length = 0;
						while (true)
						{
							i = mis.ReadByte();
							j = mis.ReadByte();
							if (i < 0 || j < 0)
							{
								eof = true;
								break;
							}
							// Little-endian pair: bytes 41 00 give 'A'. A trailing odd byte counts
							// as end of input and is dropped.
							char ch = (char)((j << 8) + i);
							// CR is discarded and LF is kept as the line's last character, so CRLF
							// and LF files give the same lines; a line made only of CRs comes out
							// empty and is skipped.
							if (ch != 13)
							{		// ignore CR
								sb1.Append(ch);
								if (ch == 10)
									break;
							}
						} 
						int Length = sb1.Length;
						if (Length == 0)
						{
							if (eof)
								break;
							continue;
						}
						// len counts the bytes kept, two per UTF-16 character, excluding CRs and
						// the byte order mark, so it can be less than the file size.
						len = len + (Length << 1);
					}
					else
					{
						sb1.Length = 0;
						while (true)
						{
							char ch;
							if (ch1ok)
							{
								ch = ch1;
								ch1ok = false;
							}
							else if (ch2ok)
							{
								ch = ch2;
								ch2ok = false;
							}
							else
							{
								i = mis.ReadByte();
								if (i < 0)
								{
									eof = true;
									break;
								}
								ch = (char)i;
							}
							if (ch != 13)
							{		// ignore CR
								sb1.Append(ch);
								if (ch == 10)
									break;
							}
						} 
						int Length = sb1.Length;
						if (Length == 0)
						{
							if (eof)
								break;
							continue;
						}
						// E.g. "ab\r\ncd" gives the lines "ab\n" and "cd" and len 5 for a 6-byte
						// file.
						len = len + Length;
					}
					// NULs are removed only after counting, so they still add to len.
					sb1.Replace("\0", "");
					// Until a title is found, lines that are blank after trimming are skipped
					// entirely and never sent as plain text.
					if (titled)
					{
						string lin = sb1.ToString();
						lin = lin.Trim();
						if (lin.Length == 0)
							continue;

						UserCallback.Tag("title");
						UserCallback.TagEnd();
						UserCallback.Tag("/title");
						UserCallback.TagEnd();
						UserCallback.TaggedText(lin);
						titled = false;
					}
					UserCallback.PlainText(sb1.ToString());
				}
			}
			catch(System.IO.IOException)
			{
			}
			// An IOException ends reading early, and the byte count reached so far is returned.
			return len;
		}
	}
}
