/*
 * Shared helpers for reading parts of an OOXML zip package with SharpZipLib. FindContent finds a
 * part by content type in the Override list from [Content_Types].xml and loads it with external
 * resolution disabled. CreateNsMgr registers the root element's namespace declarations so that
 * prefixed XPath queries resolve. GetCoreProperties combines the two to turn core metadata into
 * title and meta tags on the callback. LoadFileHyperlinks reads a part's relationships file and
 * emits its external links as anchor tags.
 */
using System;
using System.Xml;

namespace com.belmerix.findex.office
{
	using ICSharpCode.SharpZipLib.Zip;

	public class OpenXMLCommon
	{
		/// <summary>
		/// Emits title, then meta entries named description, author, keywords and comments. Each is
		/// emitted only when its element exists and Fts.StringIsNullOrBlank does not report its
		/// text. Returns quietly when the package has no core-properties part.
		/// </summary>
		internal static void GetCoreProperties(ParseHandler UserCallback, ZipFile zFile, XmlNodeList nodesContent)
		{
			string filePath = null;
			XmlDocument xmlDoc = FindContent(zFile, nodesContent, "application/vnd.openxmlformats-package.core-properties+xml", ref filePath);
			if (xmlDoc == null)
			{
				return;
			}
			// The dc and cp prefixes below resolve only if the root element declares them, because
			// CreateNsMgr reads only the root's attributes.
			XmlNamespaceManager nsmgr = CreateNsMgr(xmlDoc, "def");

			XmlNode node = xmlDoc.SelectSingleNode("descendant::dc:title", nsmgr);
			string temp;
			if (node != null)
			{
				temp = node.InnerText;
				if (!Fts.StringIsNullOrBlank(temp))
				{
					// The title goes out as an empty open/close tag pair followed by TaggedText,
					// not as text between the tags.
					UserCallback.Tag("title");
					UserCallback.TagEnd();
					UserCallback.Tag("/title");
					UserCallback.TagEnd();
					UserCallback.TaggedText(temp);
				}
			}

			node = xmlDoc.SelectSingleNode("descendant::dc:subject", nsmgr);
			if (node != null)
			{
				temp = node.InnerText;
				if (!Fts.StringIsNullOrBlank(temp))
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "description");
					UserCallback.Attribute("content", temp);
					UserCallback.TagEnd();
					UserCallback.PlainText(" ");
				}
			}

			node = xmlDoc.SelectSingleNode("descendant::dc:creator", nsmgr);
			string creator;
			if (node != null)
			{
				creator = node.InnerText;
				if (!Fts.StringIsNullOrBlank(creator))
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "author");
					UserCallback.Attribute("content", creator);
					UserCallback.TagEnd();
					UserCallback.PlainText(" ");
				}
			}

			node = xmlDoc.SelectSingleNode("descendant::cp:keywords", nsmgr);
			string Keywords;
			if (node != null)
			{
				Keywords = node.InnerText;
				if (!Fts.StringIsNullOrBlank(Keywords))
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "keywords");
					UserCallback.Attribute("content", Keywords);
					UserCallback.TagEnd();
					UserCallback.PlainText(" ");
				}
			}

			node = xmlDoc.SelectSingleNode("descendant::dc:description", nsmgr);
			if (node != null)
			{
				string comments = node.InnerText;
				if (!Fts.StringIsNullOrBlank(comments))
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "comments");
					UserCallback.Attribute("content", comments);
					UserCallback.TagEnd();
					UserCallback.PlainText(" ");
				}
			}
		}

		/// <summary>
		/// Picks the first Override whose ContentType matches exactly and strips a leading slash
		/// from its PartName to form the zip entry name, e.g. /docProps/core.xml becomes
		/// docProps/core.xml. That path is also passed back through WorkBookPath. Matching nodes
		/// without PartName are skipped and the search continues. Returns null when nothing
		/// matches.
		/// </summary>
		internal static XmlDocument FindContent(ZipFile zFile, XmlNodeList nodesContent, string ContentType, ref string WorkBookPath)
		{
			foreach (XmlNode node in nodesContent)
			{
				if (node.Attributes != null)
				{
					XmlNode typeAttr = node.Attributes["ContentType"];
					if (typeAttr != null)
					{
						if (typeAttr.Value == ContentType)
						{
							XmlNode pathAttr = node.Attributes["PartName"];
							if (pathAttr != null)
							{
								WorkBookPath = pathAttr.Value;
								if (WorkBookPath == null)
								{
									return null;
								}
								if (WorkBookPath.StartsWith("/"))
								{
									WorkBookPath = WorkBookPath.Substring(1);
								}
								ZipEntry zipEntryWorkBook = zFile.GetEntry(WorkBookPath);
								XmlDocument workbookDocument = new XmlDocument();
								// A null XmlResolver keeps Load from fetching external DTDs or
								// entities referenced by the part.
								workbookDocument.XmlResolver = null;
								using (System.IO.Stream workbookStream = zFile.GetInputStream(zipEntryWorkBook))
									workbookDocument.Load(workbookStream);
								return workbookDocument;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps defaultName to the root's default namespace and each xmlns:prefix to its own
		/// prefix, because XPath 1.0 cannot match default-namespaced elements without a prefix;
		/// callers then query names such as def:Relationship or ct:Override. Declarations on
		/// descendant elements are not registered.
		/// </summary>
		internal static XmlNamespaceManager CreateNsMgr(XmlDocument doc, string defaultName)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			foreach (XmlAttribute attr in doc.SelectSingleNode("/*").Attributes)
			{
				if (attr.Prefix == "" && attr.LocalName == "xmlns")
				{
					nsmgr.AddNamespace(defaultName, attr.Value);
				}
				else if (attr.Prefix == "xmlns")
				{
					nsmgr.AddNamespace(attr.LocalName, attr.Value);
				}
			}
			return nsmgr;
		}

		/// <summary>
		/// Derives the relationships path from the part path, so ppt/slides/slide1.xml becomes
		/// ppt/slides/_rels/slide1.xml.rels. Parts at the package root, with no slash, are skipped.
		/// Any exception, including one from a missing rels file, is swallowed so link extraction
		/// cannot stop the caller.
		/// </summary>
		internal static void LoadFileHyperlinks(ParseHandler UserCallback, ZipFile zFile, string FilePath)
		{
			try
			{
				if (FilePath.StartsWith("/"))
				{
					FilePath = FilePath.Substring(1);
				}
				string strDirectory = FilePath;
				int lastDirPos = strDirectory.LastIndexOf('/');
				if (lastDirPos == -1)
				{
					return;
				}
				string strFileName = strDirectory.Substring(lastDirPos + 1);
				strDirectory = strDirectory.Substring(0, lastDirPos + 1);
				string relsPath = strDirectory + "_rels/" + strFileName + ".rels";
				ZipEntry zipDocEntry = zFile.GetEntry(relsPath);
				XmlDocument docDocument = new XmlDocument();
				docDocument.XmlResolver = null;
				using (System.IO.Stream relsStream = zFile.GetInputStream(zipDocEntry))
					docDocument.Load(relsStream);
				XmlNamespaceManager nsmgr = CreateNsMgr(docDocument, "def");
				// Only hyperlink relationships marked TargetMode External are kept. Relationships
				// without that attribute are ignored.
				string xpath = "descendant::def:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink'][@TargetMode='External']";
				XmlNodeList hlinks = docDocument.SelectNodes(xpath, nsmgr);
				foreach (XmlNode hlink in hlinks)
				{
					if (hlink.Attributes != null)
					{
						XmlNode linkAttr = hlink.Attributes["Target"];
						if (linkAttr != null && linkAttr.Value != null)
						{
							// Each link becomes an empty a tag carrying the target as href, with
							// no anchor text.
							UserCallback.Tag("a");
							UserCallback.Attribute("href", linkAttr.Value);
							UserCallback.TagEnd();
							UserCallback.Tag("/a");
							UserCallback.TagEnd();
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
