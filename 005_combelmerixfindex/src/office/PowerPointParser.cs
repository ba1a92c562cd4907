/*
 * Extracts text and metadata from a presentation stream for a ParseHandler callback. Parse buffers
 * the whole input in memory, then branches on the first two bytes. A zip package goes to the OOXML
 * path, which reads slide, notes and comment parts plus core properties through OpenXMLCommon.
 * Otherwise the data is opened as a POIFS compound file: the Current User stream is validated,
 * summary properties become title and meta tags, and the "PowerPoint Document" stream is walked
 * record by record until end of stream. Errors are reported through the callback, and Parse
 * returns ReadStreamIntoMemory's result.
 */
using System;

using IOException = System.IO.IOException;

namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using POIFSFileSystem = org.apache.poi.poifs.filesystem.POIFSFileSystem;
	using DWord = org.apache.poi.hpsf.littleendian.DWord;

	/// <summary>
	/// Signals a clean end of the record stream. Parse catches it before the general IOException
	/// handler, so the endless record loop stops without an error report.
	/// </summary>
	public class PPT_EOFException : IOException
	{

		public PPT_EOFException(string msg) : base(msg)
		{
		}
	}

	public class PowerPointParser
	{

		/// <summary>
		/// ReadCurrentUser compares this constant with the magic field of the Current User atom.
		/// </summary>
		private const int HEADER_MAGIC_NUM = -476987297;

		internal const int PST_UserEditAtom = 0x0FF5;
		/// <summary>
		/// FindAnyText emits text from these two record types: two bytes per character for
		/// TextChars and one byte per character for TextBytes.
		/// </summary>
		internal const int PST_TextCharsAtom = 0x0FA0;
		internal const int PST_TextBytesAtom = 0x0FA8;
		internal const int PST_CString = 0x0FBA;

		internal const int PSFLAG_CONTAINER = (0xFF);


		private System.IO.Stream inputStream = null;
		private string Filename = null;
		private DocumentInputStream mainstream = null;
		/// <summary>
		/// ReadCurrentUser fills this field from the Current User atom before checking that atom's
		/// validity.
		/// </summary>
		private int offsetToCurrentEdit = -1;
		private ParseHandler UserCallback;


		public PowerPointParser(System.IO.Stream _is, ParseHandler callback, string _Filename)
		{
			inputStream = _is;
			UserCallback = callback;
			Filename = _Filename;
		}

		public virtual int Parse()
		{
			int ret = 0;
			try
			{
				MemoryInputStream mis = new MemoryInputStream();

				ret = mis.ReadStreamIntoMemory(inputStream);

				// The caller's stream is closed here once it has been copied.
				inputStream.Close();
				inputStream = null;

				int ch0, ch1;

				ch0 = mis.ReadByte();
				ch1 = mis.ReadByte();
				// Rewinding after the peek lets the zip reader and POIFS both start at the first
				// byte.
				mis.Seek(0, System.IO.SeekOrigin.Begin);

				// "PK" is the zip signature, so OOXML packages take the ParsePowerpoint2007 path
				// and skip everything below.
				if (ch0 == 'P' && ch1 == 'K')
				{
					ParsePowerpoint2007(mis);
					return ret;
				}
				else
				{
					// A compound-file signature with a .pptx or .pptm name is reported as
					// unsupported. Without a filename, or with another extension, the data falls
					// through to POIFS.
					if (ch0 == 0xD0 && ch1 == 0xCF && Filename != null)
					{
						// probably an encrypted file
						if (Filename.EndsWith(".pptx") || Filename.EndsWith(".pptm"))
						{
							UserCallback.ReportError("Encrypted and Restricted permission Powerpoint 2007 files are not supported");
							return ret;
						}
					}
				}

				POIFSFileSystem fs = new POIFSFileSystem(mis);
				mis.Close();
				mis = null;

				DocumentInputStream is1 = fs.createDocumentInputStream("Current User");

				// Check Current User stream is valid
				if (!ReadCurrentUser(is1))
				{
					UserCallback.ReportError("Not a PowerPoint 97 or later file");
					return ret;
				}

				// Get the document properties, when there are any
				try
				{
					DocumentInputStream summstream = fs.createDocumentInputStream("\u0005SummaryInformation");
					// A missing or unreadable summary stream only skips metadata; text extraction
					// still runs.
					ReadSummary(summstream);
				}
				catch (IOException)
				{
					// no properties
				}

				// Grab the "PowerPoint Document" stream, which contains the text
				mainstream = fs.createDocumentInputStream("PowerPoint Document");

				// Now we can dive in and start processing the file

				// Keep going until we hit the end of the stream
				while (true)
					FindAnyText();
			}
			catch (PPT_EOFException)
			{
				// Don't complain, we should always hit this eventually
			}
			catch (IOException e)
			{
				// Messages containing either phrase are replaced with a fixed not-this-format
				// message. Any other IOException text is reported unchanged.
				string errorMsg = e.Message;
				if (errorMsg.IndexOf("Invalid header signature") != -1 ||
					errorMsg.IndexOf("Unable to read entire") != -1)
				{
					errorMsg = "Not a PowerPoint 97 or later file";
				}
				UserCallback.ReportError(errorMsg);
			}
			return ret;
		}

		/// <summary>
		/// Each text record is followed by a single space so that text from adjacent records stays
		/// apart.
		/// </summary>
		public virtual void OutputStringBuffer(System.Text.StringBuilder sb)
		{
			UserCallback.PlainText(sb.ToString());
			UserCallback.PlainText(" ");
		}

		/// <summary>
		/// pid is 1-based, indexing props[pid - 1]. The value must be a byte array, decoded with
		/// code page cp, and trailing NULs are trimmed, so "Title" followed by two NULs becomes
		/// "Title".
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
				return s;
			}
			catch (Exception)
			{
				// a short property set, a value of another type or an unsupported code page
				return null;
			}
		}

		/// <summary>
		/// For a SummaryInformation set, the code page comes from bytes 4-7 of the first property's
		/// value and is used to decode properties 2, 5 and 3 into title, keywords and description.
		/// Any other set contributes only its second property, as the title, and only when it has
		/// more than two properties.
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
				if (set1 is org.apache.poi.hpsf.SummaryInformation)
				{
					props = set1.getProperties();

				}
				else
				{
					if (set1.getProperties().Length > 2)
					{
						string title = (string)set1.getProperties()[1].getValue();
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
			catch (Exception )
			{
				return;
			}
			if (props == null)
				return;
			object ooo = props[0].getValue();
			byte[] sbytes = (byte[])ooo;
			int cp = (new DWord(sbytes, 4)).intValue();
			// This code-page value ends metadata output without emitting anything.
			if (cp == 0x46464F53)
				return;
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

		/// <summary>
		/// Pads with leading zeros up to digits characters and never truncates, so toHex(255, 4)
		/// gives "00ff".
		/// </summary>
		internal static string toHex(int ii, int digits)
		{
			string s = System.Convert.ToString(ii, 16);
			if (digits > 0)
			{
				int diff = s.Length;
				for (; diff++ < digits; )
					s = "0" + s;
			}
			return s;
		}

		/// <summary>
		/// Little-endian unsigned 16-bit read: bytes 0x34 0x12 at o give 0x1234.
		/// </summary>
		internal static int getWord(byte[] ba, int o)
		{
			int i = ba[o] & 0xFF;
			int j = ba[o + 1] & 0xFF;
			return (j << 8) + i;
		}

		/// <summary>
		/// Reads one record at the current position and returns the bytes consumed, header
		/// included. Containers recurse until their recLen is covered, so nesting is handled by the
		/// call stack. Text atoms are emitted and other records are skipped.
		/// </summary>
		private int FindAnyText()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			int count = 0;
			// Find the header
			PPT_RecordHeader header = new PPT_RecordHeader(mainstream, -1);

			count += 8;

			// Is it a container? - if so, recurse
			if (header.recVer == PSFLAG_CONTAINER || (header.recVer & 0xf) == 0xf)
			{
				int sc = 0;
				// For example, a container with recLen 40 holding two 12-byte-data records loops
				// twice (20 + 20) and returns 8 + 40.
				for (; sc < header.recLen; ) sc += FindAnyText();
				count += sc;
				return count;
			}

			// No, not a container

			if (header.recType == PST_TextCharsAtom)
			{
				sb.Length = 0;
				// Validating the length before allocating stops a corrupt length from requesting a
				// buffer larger than the rest of the stream.
				CheckRecordLength(header.recLen);
				byte[] ca = new byte[header.recLen];
				if (mainstream.Read(ca, 0, ca.Length) != ca.Length)
				{
					throw new IOException("ParseSlide: curtext read fail A");
				}

				ConvertToSB(ca, sb);
				OutputStringBuffer(sb);
			}
			else if (header.recType == PST_TextBytesAtom)
			{
				sb.Length = 0;
				CheckRecordLength(header.recLen);
				byte[] ca = new byte[header.recLen];
				if (mainstream.Read(ca, 0, ca.Length) != ca.Length)
				{
					throw new IOException("ParseSlide: curtext read fail B");
				}

				ConvertToSBfromBytes(ca, sb);
				OutputStringBuffer(sb);
			}
			else
			{
				CheckRecordLength(header.recLen);
				// Other records are skipped by seeking forward recLen bytes from the current
				// position.
				System.IO.Stream s = mainstream;
				long p = s.Position;
				// Record data - skip over it
				long skip = s.Seek(header.recLen, System.IO.SeekOrigin.Current) - p;
			}

			// The returned count tells an enclosing container how much of its recLen has been
			// consumed.
			count += header.recLen;
			return count;
		}

		private void CheckRecordLength(int recLen)
		{
			System.IO.Stream s = mainstream;
			// Rejects negative lengths and lengths past the end of the stream; for example, recLen
			// 500 with 300 bytes left throws.
			if (recLen < 0 || recLen > s.Length - s.Position)
			{
				throw new IOException("ParseSlide: invalid record length");
			}
		}

		private void ConvertToSB(byte[] curtext, System.Text.StringBuilder sb)
		{
			// Reads two bytes per character, low byte first. An odd trailing byte is dropped.
			for (int j = 0; j + 1 < curtext.Length; j += 2)
			{
				int charval = getWord(curtext, j);
				char ch = (char)charval;
				sb.Append(ch);
			}
		}

		private void ConvertToSBfromBytes(byte[] curtext, System.Text.StringBuilder sb)
		{
			for (int j = 0; j < curtext.Length; j++)
			{
				// Each byte becomes the char with the same value; no code page is applied.
				int charval = curtext[j] & 0xFF;
				char ch = (char)charval;
				sb.Append(ch);
			}
		}

		/// <summary>
		/// Seeks to offset 0, consumes the 8-byte record header, then reads 20 bytes of atom data.
		/// The result is true only when the size field equals 20, the magic matches
		/// HEADER_MAGIC_NUM and the word at offset 12 is at most 0xFF. A short read returns false.
		/// </summary>
		private bool ReadCurrentUser(DocumentInputStream custream)
		{
			PPT_RecordHeader Header = new PPT_RecordHeader(custream, 0);

			byte[] cuContents = new byte[20];
			int length = custream.Read(cuContents, 0, cuContents.Length);
			if (length != cuContents.Length)
			{
				return false;
			}

			DWord hdrCurUsrAtomSize = new DWord(cuContents, 0);
			DWord hdrMagic = new DWord(cuContents, 4);
			DWord hdrOffsetToCurrentEdit = new DWord(cuContents, 8);

			// Save offsets
			offsetToCurrentEdit = hdrOffsetToCurrentEdit.intValue();

			int Major = getWord(cuContents, 12);
			bool retval = (hdrCurUsrAtomSize.intValue() == cuContents.Length && hdrMagic.intValue() == HEADER_MAGIC_NUM && Major <= 0xFF);
			return retval;
		}

		/*For Powerpoint 2007 and later*/
		private void ParsePowerpoint2007(MemoryInputStream mis)
		{
			try
			{
				using (ICSharpCode.SharpZipLib.Zip.ZipFile zFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(mis))
				{
					ICSharpCode.SharpZipLib.Zip.ZipEntry ze = zFile.GetEntry("[Content_Types].xml");

					System.Xml.XmlDocument typesDocument = new System.Xml.XmlDocument();
					typesDocument.XmlResolver = null;
					typesDocument.Load(zFile.GetInputStream(ze));
					System.Xml.XmlNamespaceManager nsmgr = OpenXMLCommon.CreateNsMgr(typesDocument, "ct");
					System.Xml.XmlNodeList nodes = typesDocument.SelectNodes("/ct:Types/ct:Override", nsmgr);


					// Finding no slides is reported, but core properties are still read
					// afterwards.
					if (FindSlideWord(zFile, nodes) == 0)
					{
						UserCallback.ReportError("Error reading Powerpoint 2007+ presentation: no slides found");
					}

					OpenXMLCommon.GetCoreProperties(UserCallback, zFile, nodes);
				}
			}
			catch (Exception e)
			{
				UserCallback.ReportError("Error reading Powerpoint 2007+ presentation: " + e.Message);
			}
		}

		/// <summary>
		/// Walks the Override list in order. Slides give their a:t text and external hyperlinks,
		/// notes give a:t text, and comment parts give p:text. Only slides are counted in the
		/// return value.
		/// </summary>
		private int FindSlideWord(ICSharpCode.SharpZipLib.Zip.ZipFile zFile, System.Xml.XmlNodeList nodesContent)
		{
			int retval = 0;
			foreach (System.Xml.XmlNode node in nodesContent)
			{
				if (node.Attributes != null)
				{
					System.Xml.XmlNode typeAttr = node.Attributes["ContentType"];
					System.Xml.XmlNode pathAttr = node.Attributes["PartName"];
					if (typeAttr != null && pathAttr != null)
					{
						if (typeAttr.Value == "application/vnd.openxmlformats-officedocument.presentationml.slide+xml")
						{
							retval++;
							FindWords(zFile, pathAttr.Value, "a:t");
							OpenXMLCommon.LoadFileHyperlinks(UserCallback, zFile, pathAttr.Value);
						}
						if (typeAttr.Value == "application/vnd.openxmlformats-officedocument.presentationml.notesSlide+xml")
						{
							FindWords(zFile, pathAttr.Value, "a:t");
						}
						if (typeAttr.Value == "application/vnd.openxmlformats-officedocument.presentationml.comments+xml")
						{
							FindWords(zFile, pathAttr.Value, "p:text");
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Emits the inner text of every element matching the prefixed name, each followed by a
		/// space. The prefix must be declared on the part's root, because CreateNsMgr reads only
		/// root attributes.
		/// </summary>
		private void FindWords(ICSharpCode.SharpZipLib.Zip.ZipFile zFile, string ZipFilePath, string xpathText)
		{
			if (ZipFilePath == null)
			{
				return;
			}
			if (ZipFilePath.StartsWith("/"))
			{
				ZipFilePath = ZipFilePath.Substring(1);
			}
			ICSharpCode.SharpZipLib.Zip.ZipEntry zipDocEntry = zFile.GetEntry(ZipFilePath);

			System.Xml.XmlDocument docDocument = new System.Xml.XmlDocument();
			docDocument.XmlResolver = null;
			docDocument.Load(zFile.GetInputStream(zipDocEntry));
			System.Xml.XmlNamespaceManager nsmgr = OpenXMLCommon.CreateNsMgr(docDocument, "def");
			System.Xml.XmlNodeList hlinks = docDocument.SelectNodes("descendant::" + xpathText, nsmgr);

			foreach (System.Xml.XmlNode hlink in hlinks)
			{
				UserCallback.PlainText(hlink.InnerText);
				UserCallback.PlainText(" ");
			}
		}
	}
}
