/*
 * Extracts indexable metadata from image files that System.Drawing can decode and feeds it to a
 * ParseHandler as title, meta and text events. parse buffers the whole stream in memory, walks the
 * image's property items, and routes each one through ReportField, which maps numeric tag ids to a
 * title or a named meta field. XMP packets are decoded by DecodeXMPData, either from the TIFF XMP
 * property or, for files named .jpg/.jpeg, from the APP1 segment that GetJPEG_XMPData finds in the
 * raw bytes. The handler is kept in UserCallback only for the duration of one parse call, and
 * every helper writes through it.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace com.belmerix.findex
{
	/// <summary> Integrated parser for all image formats supported by the .NET framework
	/// </summary>

	public sealed class ParseImage : fisParser
	{
		public string GetPosition()
		{
			return null;
		}

		public void  SetCharset(int charset)
		{
		}

		public int parse(System.IO.Stream stream, ParseHandler callback, fisParserInformation info)
		{
			return parse(stream, callback, info, null);
		}

		public int parse(System.IO.Stream stream, ParseHandler callback, fisParserInformation info, String AltTitle)
		{
			// Stored in a field so ReportField and the XMP helpers can reach the handler; it is
			// cleared again before the method returns.
			UserCallback = callback;
			// Any other handler type is refused with -1 before anything is read or emitted.
			if (!(UserCallback is FullTextScanner) && !(UserCallback is TextExtractor))
				return - 1;

			// Lower-cased so the extension test further down matches .JPG as well as .jpg.
			String filename = info.GetParam("Filename");
			if (filename != null)
				filename = filename.ToLower();

			// create fake title since we don't extract the actual image name (external references)
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();
			// A supplied alternative title becomes the title text; without one the title stays
			// empty unless a title property adds another title element later.
			if (AltTitle != null)
				UserCallback.TaggedText(AltTitle);

			int Size = 0;

			try
			{
				MemoryInputStream mis2 = new MemoryInputStream();
				// The whole input is copied into memory because the bytes are needed twice: once
				// by Image.FromStream and again for the raw JPEG XMP scan. Size is the byte count
				// and is also the return value.
				Size  = mis2.ReadStreamIntoMemory(stream);
				stream.Close();
				stream = null;
			
				// An empty stream is reported and yields 0 without any attempt to decode an image.
				if (Size == 0)
				{
					UserCallback.ReportError("Image file has no content - length 0 bytes");
					return 0;
				}

				System.Drawing.Image image = System.Drawing.Image.FromStream(mis2);

				// Property items that are not XP text, not of ASCII type and not the TIFF XMP tag,
				// such as numeric or rational values, are skipped.
				foreach (PropertyItem item in image.PropertyItems)
				{
					byte[] bItem = item.Value;
					// The XP tags form the consecutive id range 0x9c9b to 0x9c9f and hold UTF-16
					// little-endian text, so they are tested before the generic ASCII type check.
					if (item.Id >= PropertyTagXPTitle && item.Id <= PropertyTagXPSubject)
					{
						System.Text.UnicodeEncoding unicode = new System.Text.UnicodeEncoding();
						String str = unicode.GetString(bItem);
						// Only one trailing NUL is removed; e.g. bytes 41 00 42 00 00 00 decode to
						// "AB\0" and become "AB".
						if (str.Length > 0 && str[str.Length-1] == '\0')
							str = str.Substring(0, str.Length-1);

						ReportField(item.Id, str);
					}
					else if (item.Type == PropertyTagTypeASCII)
					{
						// Each byte is widened to the char with the same number, so bytes above
						// 127 become the matching Latin-1 code points, and embedded NULs are
						// dropped instead of ending the string.
						StringBuilder sb = new StringBuilder(bItem.Length);
						int j;
						for (j = 0; j < bItem.Length; j++)
						{
							char ch = (char) (bItem[j]);
							if (ch != 0)
								sb.Append(ch);
						}
						ReportField(item.Id, sb.ToString());
					}
					else
						if (item.Id == PropertyTagTIFF_XMP)
					{
						// decode xmp packet in tif image
						DecodeXMPData(item.Value);
					}
				}
				image.Dispose();

				// The JPEG XMP scan depends only on the file name's extension, not on the decoded
				// format, and runs on the same in-memory buffer after the image has been released.
				if (filename != null)
				{
					if (filename.EndsWith(".jpg") || filename.EndsWith(".jpeg"))
					{
						// try to read xmp header of jpeg
						GetJPEG_XMPData(mis2, Size);
					}
				}

				mis2.Close();
				mis2 = null;
			}
			catch(Exception e)
			{
				// Any failure, including an undecodable image, is reported through the handler;
				// the method still returns the byte count read so far.
				UserCallback.ReportError("ParseImage.parse Exception " + e.Message);
			}
			UserCallback = null;
			return Size;
		}

		/// <summary>
		/// Routes one property value by id: title ids produce a title element followed by the text,
		/// description and keyword ids produce meta elements named description or keywords, and
		/// every other id becomes a meta element whose name comes from the lookup below, or "field"
		/// when the id is not listed.
		/// </summary>
		internal void  ReportField(int id, String str)
		{
			if (id == PropertyTagImageTitle || id == PropertyTagXPTitle)
			{
				UserCallback.Tag("title");
				UserCallback.TagEnd();
				UserCallback.Tag("/title");
				UserCallback.TagEnd();
				UserCallback.TaggedText(str);
			}
			else if (id == PropertyTagImageDescription || id == PropertyTagXPSubject
				|| id == PropertyTagExifUserComment || id == IPTC_Description)
			{			
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "description");
				UserCallback.Attribute("content", str);
				UserCallback.TagEnd();
			}						
			else if (id == PropertyTagXPKeywords || id == IPTC_Keywords)
			{
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "keywords");
				UserCallback.Attribute("content", str);
				UserCallback.TagEnd();
			}
			else
			{
				// unstructured attribute sent to gathertext
				String name = "field";
				if (id == PropertyTagImageDescription)
					name = "ImageDescription";
				else if (id == PropertyTagEquipMake)
					name = "Make";
				else if (id == PropertyTagEquipModel)
					name = "Model";
				else if (id == PropertyTagSoftwareUsed)
					name = "Software";
				else if (id == PropertyTagDateTime)
					name = "DateTime";
				else if (id == PropertyTagExifDTOrig)
					name = "DateTimeOriginal";
				else if (id == PropertyTagExifDTDigitized)
					name = "DateTimeDigitized";
				else if (id == PropertyTagExifUserComment)
					name = "UserComment";
				else if (id == PropertyTagArtist)
					name = "Artist";
				else if (id == PropertyTagCopyright)
					name = "Copyright";
				else if (id == PropertyTagExifDTSubsec)
					name = "SubSecTime";
				else if (id == PropertyTagExifSpectralSense)
					name = "SpectralSensitivity";
				else if (id == PropertyTagXPTitle)
					name = "Title";
				else if (id == PropertyTagXPComment)
					name = "Comment";
				else if (id == PropertyTagXPAuthor)
					name = "Author";
				else if (id == PropertyTagXPKeywords)
					name = "Keywords";
				else if (id == PropertyTagXPSubject)
					name = "Subject";
				else if (id == IPTC_ObjectName)
					name = "ObjectName";
				else if (id == IPTC_Urgency)
					name = "Urgency";
				else if (id == IPTC_Category)
					name = "Category";
				else if (id == IPTC_Keywords)
					name = "Keywords";
				else if (id == IPTC_SpecialInstructions)
					name = "SpecialInstructions";
				else if (id == IPTC_DateCreated)
					name = "DateCreated";
				else if (id == IPTC_TimeCreated)
					name = "TimeCreated";
				else if (id == IPTC_Byline)
					name = "Byline";
				else if (id == IPTC_BylineTitle)
					name = "BylineTitle";
				else if (id == IPTC_City)
					name = "City";
				else if (id == IPTC_State)
					name = "State";
				else if (id == IPTC_CountryCode)
					name = "CountryCode";
				else if (id == IPTC_Country)
					name = "Country";
				else if (id == IPTC_OriginalTransmissionReference)
					name = "OriginalTransmissionReference";
				else if (id == IPTC_Headline)
					name = "Headline";
				else if (id == IPTC_Credit)
					name = "Credit";
				else if (id == IPTC_Source)
					name = "Source";
				else if (id == IPTC_Copyright)
					name = "Copyright";
				else if (id == IPTC_Description)
					name = "Description";
				else if (id == IPTC_WriterEditor)
					name = "WriterEditor";
				else if (id == IPTC_SupplementalCategories)
					name = "SupplementalCategories";
				// For example an item with id PropertyTagEquipMake yields a meta element named
				// Make with the value text as content.
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", name);
				UserCallback.Attribute("content", str);
				UserCallback.TagEnd();
			}
		}

		/// <summary>
		/// Finds the XMP packet in the JPEG bytes by locating the XMP namespace string and reading
		/// the APP1 segment header just before it; a layout that does not fit, or a copy past the
		/// end of the buffer, ends in the empty catch and reports nothing.
		/// </summary>
		private void GetJPEG_XMPData(MemoryInputStream mis, int TotalSize)
		{
			try
			{
				// The search below is limited to the first TotalSize bytes of this buffer.
				byte[] bTotalFile = mis.GetBuffer();

				// look for XMP content in jpeg app1 segment
				int len = ParseHTML.ByteMemCmpLC(bTotalFile, TotalSize, "http://ns.adobe.com/xap/1.0/");
				// len is used as the offset where the namespace string starts; at least four bytes
				// must precede it to hold the FF E1 marker and the two length bytes.
				if (len == -1 || len < 4)
					return; // no xmp

				// valid app1 header?
				if (bTotalFile[len - 4] != 0xff || bTotalFile[len - 3] != 0xe1)
					return; // no

				// The segment length is big-endian and counts its own two length bytes plus the
				// 29-byte namespace identifier with its terminating NUL, so the packet starts 29
				// bytes after len. E.g. length bytes 0x10 0x00 give 4096, and 4065 packet bytes
				// are copied.
				int TotalSegLen = bTotalFile[len - 2] * 256 + bTotalFile[len - 1];
				TotalSegLen -= 31; // subtract header length to get packet length

				byte[] bXMPPacket = new byte[TotalSegLen];
				Array.Copy(bTotalFile, len + 29, bXMPPacket, 0, TotalSegLen);
				DecodeXMPData(bXMPPacket);
			}
			catch(Exception)
			{
			}
		}


		/// <summary>
		/// Parses an XMP packet as UTF-8 XML and reports selected dc, exif, xmp and tiff properties
		/// that are direct child elements of any rdf:Description; a parse or lookup error is
		/// swallowed, so a bad packet simply adds nothing.
		/// </summary>
		private void DecodeXMPData(byte [] bXMPPacket)
		{
			try
			{
				String xmlStr = new String(Encoding.UTF8.GetChars(bXMPPacket));
				XmlDocument doc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while the packet
				// loads.
				doc.XmlResolver = null;
				doc.Load(new StringReader(xmlStr));
				// Relies on the packet's second top-level node having, as its first child, the
				// element that carries the xmlns declarations; a different layout throws and ends
				// the decode.
				XmlNode nTopNode = doc.ChildNodes[1].ChildNodes[0]; // enclosing xmpmeta tag
				XmlNamespaceManager nsmgrRDF = CreateNsMgr2(doc, nTopNode);		// namespace table		
				// The rdf prefix must be declared on nTopNode's attributes, otherwise the XPath
				// query throws and nothing is reported.
				XmlNodeList rdfNodes = nTopNode.SelectNodes("descendant::rdf:Description", nsmgrRDF);
				foreach (XmlNode node in rdfNodes)
				{
					foreach (XmlNode nChild in node.ChildNodes)
					{
						// Names are compared as written in the packet, prefix included, so the
						// same property under another prefix is not matched; properties written as
						// attributes of rdf:Description are not visited.
						if (nChild.Name == "dc:subject")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "dc:title")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "dc:creator")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "dc:description")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "dc:rights")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "exif:UserComment")
						{
							ReportLiElements(nChild.Name, nChild, nsmgrRDF);
						}
						else if (nChild.Name == "xmp:Rating" || nChild.Name == "tiff:Artist")
						{
							// simple
							UserCallback.Tag("meta");
							// These single-valued properties are reported with their whole text
							// content rather than one entry per rdf:li item.
							UserCallback.Attribute("name", nChild.Name);
							UserCallback.Attribute("content", nChild.InnerText);
							UserCallback.TagEnd();
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Builds the namespace table from the xmlns:prefix attributes of the given node only; a
		/// default xmlns declaration has an empty prefix and is not added, and declarations on
		/// deeper elements are ignored.
		/// </summary>
		private XmlNamespaceManager CreateNsMgr2(XmlDocument doc, XmlNode node)
		{
			// Compose and xml namespace resolver to store XMP namespaces into
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);

			// Add all the namespaces that are in the XMP-Packet
			foreach (XmlAttribute a in node.Attributes)
			{
				if (a.Prefix == "xmlns")
				{
					nsmgr.AddNamespace(a.LocalName, a.Value);
				}
			}
			return nsmgr;
		}

		/// <summary>
		/// Emits one meta element per rdf:li anywhere beneath the property, each named with the
		/// property's qualified name; e.g. a dc:subject bag of three keywords yields three
		/// dc:subject meta elements, and a property with no rdf:li yields none.
		/// </summary>
		private void ReportLiElements(String FieldName, XmlNode node, XmlNamespaceManager nsmgrRDF)
		{
			XmlNodeList blnodes = node.SelectNodes("descendant::rdf:li", nsmgrRDF);
			foreach (XmlNode blnode in blnodes)
			{
				String lang2 = blnode.InnerText;
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", FieldName);
				UserCallback.Attribute("content", lang2);
				UserCallback.TagEnd();
			}
		}

		/// <summary> gets a callback to get binary contents of one image file
		/// 
		/// </summary>
		private ParseHandler UserCallback;

		/* Document Property */
		internal const int PropertyTagEquipMake = 0x010F;
		internal const int PropertyTagEquipModel = 0x0110;
		internal const int PropertyTagSoftwareUsed = 0x0131; 
		internal const int PropertyTagDateTime = 0x0132;
		internal const int PropertyTagArtist = 0x013B;
		internal const int PropertyTagImageDescription = 0x010E;
		internal const int PropertyTagImageTitle = 0x0320;
		internal const int PropertyTagCopyright = 0x8298;

		/* Exif Property */
		internal const int PropertyTagExifSpectralSense  = 0x8824;
		internal const int PropertyTagExifDTOrig         = 0x9003; // Date & time of original
		internal const int PropertyTagExifDTDigitized    = 0x9004; // Date & time of digital data generation
		internal const int PropertyTagExifUserComment	 = 0x9286; // Exif User Comment
		internal const int PropertyTagExifDTSubsec       = 0x9290; // DateTime subseconds

		/* Windows Extended Properties */
		internal const int PropertyTagTIFF_XMP = 700;
		/// <summary>
		/// XPTitle through XPSubject must stay consecutive because parse selects UTF-16 decoding
		/// with a range test from the first to the last.
		/// </summary>
		internal const int PropertyTagXPTitle = 0x9c9b;
		internal const int PropertyTagXPComment = 0x9c9c;
		internal const int PropertyTagXPAuthor = 0x9c9d;
		internal const int PropertyTagXPKeywords = 0x9c9e;
		internal const int PropertyTagXPSubject = 0x9c9f;

		/* IPTC tags */
		internal const int IPTC_ObjectName = 517;
		internal const int IPTC_Urgency = 522;
		internal const int IPTC_Category = 527;
		internal const int IPTC_Keywords = 537;
		internal const int IPTC_SpecialInstructions = 552;
		internal const int IPTC_DateCreated = 567;
		internal const int IPTC_TimeCreated = 572;
		internal const int IPTC_Byline = 592;
		internal const int IPTC_BylineTitle = 597;
		internal const int IPTC_City = 602;
		internal const int IPTC_State = 607;
		internal const int IPTC_CountryCode = 612;
		internal const int IPTC_Country = 613;
		internal const int IPTC_OriginalTransmissionReference = 615;
		internal const int IPTC_Headline = 617;
		internal const int IPTC_Credit = 622;
		internal const int IPTC_Source = 627;
		internal const int IPTC_Copyright = 628;
		internal const int IPTC_Description = 632;
		internal const int IPTC_WriterEditor = 634;
		internal const int IPTC_SupplementalCategories = 1543;

		/* PropertyType */
		internal const short PropertyTagTypeByte	  = 1;
		/// <summary>
		/// Items of this type are read in parse as NUL-padded 8-bit text.
		/// </summary>
		internal const short PropertyTagTypeASCII     = 2;
		internal const short PropertyTagTypeShort	  = 3;
		internal const short PropertyTagTypeLong	  = 4;
		internal const short PropertyTagTypeRational  = 5;
		internal const short PropertyTagTypeUndefined = 7;
		internal const short PropertyTagTypeSLONG     = 9;
		internal const short PropertyTagTypeSRational = 10;
	}
}
