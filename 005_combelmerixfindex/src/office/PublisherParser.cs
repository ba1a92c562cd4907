/*
 * Extracts text from a publication held in a POIFS compound file. Parse buffers the input and
 * reads optional summary metadata into title and meta tags. It then loads Quill/QuillSub/CONTENTS,
 * checks its 7-byte identifier and length field, and emits the text block at offset 0x200 in one
 * PlainText call. Every exception is reported through the callback, and Parse returns
 * ReadStreamIntoMemory's result.
 */
using System;
using IOException = System.IO.IOException;

namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using POIFSFileSystem = org.apache.poi.poifs.filesystem.POIFSFileSystem;
	using DWord = org.apache.poi.hpsf.littleendian.DWord;

	public class PublisherParser
	{
		private ParseHandler UserCallback;

		public PublisherParser(System.IO.Stream _inputstream, ParseHandler callback)
		{
			inputstream = _inputstream;
			UserCallback = callback;
		}

		private System.IO.Stream inputstream = null;

		public virtual int Parse()
		{
			int ret = 0;
			try
			{
				MemoryInputStream mis = new MemoryInputStream();

				ret = mis.ReadStreamIntoMemory(inputstream);
				inputstream.Close();
				inputstream = null;


				POIFSFileSystem pfs = new POIFSFileSystem(mis);
				mis.Close();
				mis = null;

				// Get the document properties
				// The summary information is not always present in Publisher files
				try
				{
					DocumentInputStream summstream = pfs.createDocumentInputStream("\u0005SummaryInformation");
					ReadSummary(summstream);
					summstream.Close();
				}
				catch (IOException)
				{
					// no properties
				}

				org.apache.poi.poifs.filesystem.Entry e;

				org.apache.poi.poifs.filesystem.DirectoryNode root = pfs.getRoot();
				// The casts require Quill and QuillSub to be directories. If either is missing or
				// of another kind, one of the catch blocks below reports the resulting exception.
				org.apache.poi.poifs.filesystem.DirectoryNode quill = (org.apache.poi.poifs.filesystem.DirectoryNode)root.getEntry("Quill");

				org.apache.poi.poifs.filesystem.DirectoryNode quillSubDir = (org.apache.poi.poifs.filesystem.DirectoryNode)quill
					.getEntry("QuillSub");

				e = quillSubDir.getEntry("CONTENTS");
				if (!e.isDocumentEntry())
				{
					throw new IOException("Entry 'CONTENTS' is not a DocumentEntry");
				}

				DocumentInputStream contentsIS = new DocumentInputStream((org.apache.poi.poifs.filesystem.DocumentEntry)e);
				// The whole stream is read into one buffer, and a short read is treated as
				// unrecognised content.
				int totalLength = (int)contentsIS.Length;

				byte[] buffer = new byte[totalLength];
				int contentsRead = contentsIS.Read(buffer, 0, totalLength);
				contentsIS.Close();
				if (contentsRead != totalLength)
				{
					throw new WDPException("Could not read CONTENTS");
				}

				// At least 0x238 bytes are required before any header field is read.
				if (totalLength < 0x238)
				{
					throw new WDPException("CONTENTS unrecognised");
				}

				// check the identifier entry at the start
				byte[] valid = new byte[]{0x43, 0x48, 0x4e, 0x4b, 0x49, 0x4e, 0x4b};
				// The first 7 bytes must equal the identifier exactly.
				for (int i = 0; i < valid.Length; i++)
				{
					if (valid[i] != buffer[i])
					{
						throw new WDPException("CONTENTS unrecognised");
					}
				}

				// Bytes 0x34-0x37 hold the text length in bytes, little-endian; 00 02 00 00 gives
				// 512.
				int length = (((((buffer[0x37] << 8) + buffer[0x36]) << 8) + buffer[0x35]) << 8) + buffer[0x34];

				// The text must fit after offset 0x200, so a length of 512 needs a totalLength of
				// at least 1024.
				if (length + 0x200 > totalLength)
				{
					throw new WDPException("CONTENTS unrecognised");
				}

				// ASSUMPTION 2 - that text is UTF16-LE coded

				int charCount = length / 2;
				// An odd length drops its last byte; 513 gives 256 characters.
				System.Text.StringBuilder message = new System.Text.StringBuilder(charCount);
				int ptr = 0x200;
				for (int i = 0; i < charCount; i++)
				{
					// Low byte first, so 0x41 0x00 yields char 0x0041.
					int charval = buffer[ptr++];
					charval += buffer[ptr++] << 8;
					char ch = (char)charval;
					message.Append(ch);
				}

				// All the text goes out in one call, with no separator added.
				UserCallback.PlainText(message.ToString());
			}
			catch (IOException e)
			{
				// Messages with either phrase become a fixed not-this-format message; other
				// messages are reported unchanged.
				string errorMsg = e.Message;
				if (errorMsg.IndexOf("Invalid header signature") != -1 || errorMsg.IndexOf("Unable to read entire") != -1)
				{
					errorMsg = "Not a Publisher file";
				}
				UserCallback.ReportError(errorMsg);
				return ret;
			}
			catch (WDPException wd)
			{
				UserCallback.ReportError(wd.Message);
				return ret;
			}
			catch (Exception ex1)
			{
				UserCallback.ReportError(ex1.Message);
				return ret;
			}
			return ret;
		}

		/// <summary>
		/// Behaves like PowerPointParser.getProperty, but after trimming trailing NULs it also
		/// returns null when a NUL remains inside the text.
		/// </summary>
		internal virtual string getProperty(org.apache.poi.hpsf.Property[] props, int pid, int cp)
		{
			try
			{
				byte[] sa = (byte[])props[pid - 1].getValue();
				System.Text.Encoding decoder = System.Text.Encoding.GetEncoding(cp);
				char[] ca = decoder.GetChars(sa);
				string s = new string(ca);
				//Strip trailing NULs
				int len = s.Length;
				while (len > 0)
				{
					if (s[len - 1] != 0)
					{
						break;
					}
					s = s.Substring(0, len - 1);
					len--;
				}
				if (s.IndexOf('\0') != -1)
				{
					return null;
				}
				return s;
			}
			catch (Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// Differs from PowerPointParser.ReadSummary in three ways. Sets with fewer than three
		/// properties are ignored, creation failures are reported through ReportError, and the two
		/// listed code-page values fall back to a default instead of stopping.
		/// </summary>
		private void ReadSummary(DocumentInputStream stream)
		{
			org.apache.poi.hpsf.Property[] props;
			org.apache.poi.hpsf.PropertySet set1;
			try
			{
				set1 = org.apache.poi.hpsf.PropertySetFactory.create(stream);

				if (set1 == null)
				{
					return;
				}

				props = set1.getProperties();

				if (props.Length < 3)
				{
					return;
				}

				if (set1 is org.apache.poi.hpsf.SummaryInformation)
				{
					props = set1.getProperties();

				}
				else
				{
					if (set1.getProperties().Length > 2)
					{
						// as string gives null for a non-string value, so such a second property
						// emits no title.
						string title = set1.getProperties()[1].getValue() as string;
						if (title != null && title.Length > 0)
						{
							UserCallback.Tag("title");
							UserCallback.TagEnd();
							UserCallback.Tag("/title");
							UserCallback.TagEnd();
							UserCallback.TaggedText(title);
						}
					}
					return;
				}
			}
			catch (Exception ex1)
			{
				UserCallback.ReportError(ex1.ToString());
				return;
			}
			if (props == null)
				return;
			object ooo = props[0].getValue();
			byte[] sbytes = (byte[])ooo;
			int cp = (new DWord(sbytes, 4)).intValue();
			if (cp == 0x46464F53 || cp == 0x4F574E49)
				cp = 0x4e4; // assume defaults - 1252
			string prop2 = getProperty(props, 2, cp);
			if (prop2 != null && prop2.Length > 0)
			{
				UserCallback.Tag("title");
				UserCallback.TagEnd();
				UserCallback.Tag("/title");
				UserCallback.TagEnd();
				UserCallback.TaggedText(prop2);
			}
			string prop5 = getProperty(props, 5, cp);
			if (prop5 != null && prop5.Length > 0)
			{
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "keywords");
				UserCallback.Attribute("content", prop5);
				UserCallback.TagEnd();
				UserCallback.PlainText(" ");
			}
			string prop3 = getProperty(props, 3, cp);
			if (prop3 != null && prop3.Length > 0)
			{
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "description");
				UserCallback.Attribute("content", prop3);
				UserCallback.TagEnd();
				UserCallback.PlainText(" ");
			}
		}
	}
}
