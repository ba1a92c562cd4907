/*
 * Extracts plain text, hyperlinks and document properties from Word files and reports them through
 * a ParseHandler callback. Parse buffers the whole input in memory and checks the first two bytes.
 * A zip signature sends the data to the Word 2007 path; anything else is opened as an OLE compound
 * file through POIFS. In the binary path, the file information block locates the table stream, the
 * piece table and the character bin table. Each piece's characters then pass through
 * OutputCharacter, which strips field codes, turns HYPERLINK fields into anchor tags and batches
 * ordinary text into PlainText calls. In the Word 2007 path, [Content_Types].xml selects the main,
 * header, footer and footnote parts, and their w:t text is sent out.
 */
using System;
using org.apache.poi.poifs.filesystem;
using org.apache.poi.hpsf;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using java.io;
using System.Xml;


namespace com.belmerix.findex.office
{
    public class WordDocParser
    {
        private ParseHandler UserCallback;
        /// <summary>
        /// The "WordDocument" stream of the compound file; the FIB is read from it and every
        /// piece's characters are read from it.
        /// </summary>
        internal DocumentInputStream mainstream;
        /// <summary>
        /// Table stream whose name is the table stream number from the FIB followed by "Table", for
        /// example "1Table"; CLX and CBT are read from it.
        /// </summary>
        internal DocumentInputStream tablestream;
        internal ComplexPart CLX;
        internal ChpBinTable CBT;
        internal FileInformationBlock FIB;
        private System.IO.Stream inputstream = null;
        private string Filename = null;




        public WordDocParser(System.IO.Stream _inputstream, ParseHandler callback, string _Filename)
        {
            inputstream = _inputstream;
            UserCallback = callback;
            Filename = _Filename;
        }

        /// <summary>
        /// Returns the number of bytes buffered from the input, even when parsing fails; failures
        /// go to ReportError instead of being thrown, and the result stays 0 if buffering itself
        /// throws.
        /// </summary>
        public virtual int Parse()
        {
            int realsize = 0;

            try
            {
                CLX = new ComplexPart();
                CBT = new ChpBinTable();
                FIB = new FileInformationBlock();

                // read the stream into memory
                MemoryInputStream memisc = new MemoryInputStream();
                // The caller's stream is closed and released here, so only the in-memory copy is
                // used afterwards.
                realsize = memisc.ReadStreamIntoMemory(inputstream);
                inputstream.Close();
                inputstream = null;

                // Check for Word 2007
                int ch1 = memisc.ReadByte();
                int ch2 = memisc.ReadByte();
                // Rewinds after sniffing so that both the zip reader and POIFS start at byte 0.
                memisc.Seek(0, System.IO.SeekOrigin.Begin);

                // 0x50 0x4b is the "PK" zip signature used by Word 2007 and later packages.
                if (ch1 == 0x50 && ch2 == 0x4b)
                {
                    ParseWord2007(memisc);
                    return realsize;
                }   

                // A compound-file signature (0xD0 0xCF) on a file named .docx or .docm means a
                // Word 2007 package wrapped in a compound container; it is rejected. The extension
                // test is case-sensitive, so ".DOCX" falls through to binary parsing.
                if (ch1 == 0xd0 && ch2 == 0xcf && Filename != null)
                {
                    if (Filename.EndsWith(".docx") || Filename.EndsWith(".docm"))
                    {
                        UserCallback.ReportError("Encrypted and Restricted permission Word 2007 files are not supported");
                        return realsize;
                    }
                }   


                // POIFS parses the whole buffered stream, so the memory stream can be closed right
                // after.
                POIFSFileSystem ps = new POIFSFileSystem(memisc);
                memisc.Close();
                memisc = null;

                mainstream = ps.createDocumentInputStream("WordDocument");
                FIB.read(mainstream);

                // get the summary info, if present and use it if so
                try
                {
                    // The stream name begins with control character 5; a missing stream raises
                    // IOException, which is ignored so documents without properties still parse.
                    DocumentInputStream sumstream = ps.createDocumentInputStream("\u0005SummaryInformation");
                    ReadSummary(sumstream);
                }
                catch (IOException)
                {
                    // no properties
                }

                String tablestreamname = FIB.GetTableStreamNum() + "Table";
                tablestream = ps.createDocumentInputStream(tablestreamname);

                // Entry 33 of the FIB's offset/length table locates the complex part, and entry 12
                // locates the bin table read next; both must be read before the piece loop.
                fclcb f = FIB.GetFCLCBAt(33);
                CLX.Read(tablestream, f);

                f = FIB.GetFCLCBAt(12);
                CBT.Read(tablestream, mainstream, f);

                // get the first special char
                int pnextspec = CBT.GetNextSpecCharFC();

                // Pieces are walked in CLX order; each one seeks mainstream to its own start,
                // because pieces need not be contiguous in the stream.
                for (int i = 0; i < CLX.GetPieceCount(); i++)
                {
                    PieceDescriptor pd = CLX.GetPCD(i);
                    pd.SeekToFC(mainstream);

                    for (int j = 0; j < pd.GetLength(); j++)
                    {
                        char c = pd.GetNextChar(mainstream);

                        // The piece offset plus the character index is compared with the next
                        // special-character position; on a match, only pnextspec advances, and the
                        // character is output the same way in both branches.
                        if ((j + pd.GetFC()) == pnextspec)
                        {
                            OutputCharacter(c, false);
                            pnextspec = CBT.GetNextSpecCharFC();
                        }
                        else
                        {
                            OutputCharacter(c, false);
                        }
                    }
                }

                // Sends whatever is left in outputBuf, which holds at most 19 characters here.
                FlushOutput();
            }

            catch (System.IO.IOException ioex)
            {
                string msg = ioex.Message;

                // POIFS reports non-compound input through these messages, and they are replaced
                // with a clearer one before reporting.
                if (msg.IndexOf("Invalid header signature") != -1 ||
                    msg.IndexOf("Unable to read entire") != -1)
                {
                    msg = "Not a Word 97 or later file";
                }

                UserCallback.ReportError(msg);
            }
            catch (Exception e)
            {
                UserCallback.ReportError(e.Message);
            }

            return realsize;
        }

        /// <summary>
        /// PlainText receives text in 20-character chunks: the 20th append makes the length 20,
        /// which exceeds 19 and triggers a flush.
        /// </summary>
        public virtual void OutputChar(char ch)
        {
            outputBuf.Append(ch);

            if (outputBuf.Length > 19)
                FlushOutput();
        }

        /// <summary>
        /// Called even when the buffer is empty, in which case PlainText receives an empty string.
        /// </summary>
        public virtual void FlushOutput()
        {
            UserCallback.PlainText(outputBuf.ToString());
            outputBuf.Length = 0;
        }


        internal StringBuilder outputBuf = new StringBuilder(20);
        /// <summary>
        /// isfield is true from a field start (19) until a separator (20), while fieldstr collects
        /// the field code. A field that ends with 21 and has no separator leaves isfield set, so
        /// later text keeps collecting into fieldstr until the next 20.
        /// </summary>
        internal bool isfield = false;
        internal bool outputfield = false;
        internal String fieldstr = "";

        /// <summary>
        /// pid is 1-based, so pid 2 reads props[1]. The bytes are decoded with code page cp and
        /// trailing NUL characters are removed, so "Report\0\0" becomes "Report". Any failure
        /// returns null, such as a bad index, a non-byte value or an unknown code page.
        /// </summary>
        internal virtual string getProperty(Property[] props, int pid, int cp)
        {
            try
            {
                byte[] val = (byte[])props[pid - 1].getValue();
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding(cp);
                char[] charBuf = enc.GetChars(val);
                String res = new String(charBuf);
                int i = res.Length;

                while (i > 0)
                {
                    if (res[i - 1] != 0)
                        break;
                    // i is decremented and used as the new length in one step, so each pass drops
                    // exactly one trailing NUL.
                    res = res.Substring(0, i = i - 1);
                }

                return res;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Emits title, keywords and description from the summary stream; exceptions from reading
        /// the property set are reported and end the method.
        /// </summary>
        private void ReadSummary(DocumentInputStream stream)
        {
            Property[] props = null;

            try
            {
                PropertySet ps = PropertySetFactory.create(stream);

                if (ps != null)
                {
                    props = ps.getProperties();

                    // For any other property set, only a string second property is used, and only
                    // as a title when there are more than two properties.
                    if (!(ps is SummaryInformation))
                    {
                        if (props.Length > 2)
                        {
                            String title = props[1].getValue() as String;

                            if (title != null && title.Length > 0)
                            {
                                // The title is sent as an opening and a closing title tag,
                                // followed by the text through TaggedText.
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
            }
            catch (System.Exception exception)
            {
                UserCallback.ReportError(exception.ToString());
                return;
            }

            if (props == null)
                return;

            if (props != null)
            {
                object o = props[0].getValue();

                byte[] val = (byte[])o;

                // The code page is the little-endian DWord at byte offset 4 of the first
                // property's value; the two listed values are replaced with 1252 before decoding.
                int code = new org.apache.poi.hpsf.littleendian.DWord(val, 4).intValue();

                if (code == 1179012947 || code == 1331121737)
                    code = 1252;

                // Properties 2, 5 and 3 (props[1], props[4], props[2]) become the title, keywords
                // meta tag and description meta tag; empty or unreadable values are skipped.
                String title2 = getProperty(props, 2, code);

                if (title2 != null && title2.Length > 0)
                {
                    UserCallback.Tag("title");
                    UserCallback.TagEnd();
                    UserCallback.Tag("/title");
                    UserCallback.TagEnd();

                    UserCallback.TaggedText(title2);
                }

                String keywords2 = getProperty(props, 5, code);

                if (keywords2 != null && keywords2.Length > 0)
                {
                    UserCallback.Tag("meta");
                    UserCallback.Attribute("name", "keywords");
                    UserCallback.Attribute("content", keywords2);
                    UserCallback.TagEnd();
                    UserCallback.PlainText(" ");
                }

                String desc = getProperty(props, 3, code);

                if (desc != null && desc.Length > 0)
                {
                    UserCallback.Tag("meta");
                    UserCallback.Attribute("name", "description");
                    UserCallback.Attribute("content", desc);
                    UserCallback.TagEnd();
                    UserCallback.PlainText(" ");
                }
            }
        }

        /// <summary>
        /// Feeds each character through OutputChar and then flushes, so the string ends with its
        /// own PlainText call; null input does nothing.
        /// </summary>
        internal virtual void OutputString(String str)
        {
            if (str != null)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    OutputChar(str[i]);
                }

                FlushOutput();
            }
        }

        /// <summary>
        /// Word marks fields as 19 code 20 result 21. The code is collected and handed to
        /// OutputField at the separator; the result text after 20 is output as normal text, and the
        /// 21 marker is dropped.
        /// </summary>
        internal virtual void OutputCharacter(char ch, bool special)
        {
            char a = ch;
            switch (a)
            {
                case (char)(19): // field start
                    {
                        isfield = true;
                        outputfield = true;
                        fieldstr = "";
                        break;
                    }
                case (char)(20): // field separator
                    {
                        OutputField(fieldstr);
                        outputfield = false;
                        isfield = false;
                        break;
                    }
                case (char)(21): // field end
                    {
                        break;
                    }
                default:
                    {
                        if (isfield)
                        {
                            if (outputfield)
                            {
                                fieldstr = fieldstr + ch;
                            }
                        }
                        else
                        {
                            if (!special)
                            {
                                OutputChar(ch);
                            }
                        }
                        break;
                    }
            }
        }

        internal virtual void OutputField(string str)
        {
            try
            {
                System.IO.TextReader strRdr = new System.IO.StringReader(str);
                java.io.StreamTokenizer st = new java.io.StreamTokenizer(strRdr);

                // everything counts, ignore nothing, and quotes are quotes.
                st.resetSyntax();
                // The space is the only whitespace and '"' delimits quoted tokens, so a quoted URL
                // containing spaces remains a single token. Every other character up to 0xff is a
                // word character.
                st.whitespaceChars(' ', ' ');
                st.quoteChar('"');
                st.wordChars(0, 0x1f);
                st.wordChars('!', '!');
                st.wordChars('#', 0xff);

                int res;

                if ((res = st.nextToken()) != StreamTokenizer.TT_EOF)
                {
                    if (st.sval.Equals("HYPERLINK"))
                    {
                        if ((res = st.nextToken()) != StreamTokenizer.TT_EOF)
                        {
                            if (!st.sval.Equals("\\l") && st.sval.Length > 0)
                            {
                                UserCallback.Tag("a");
                                UserCallback.Attribute("href", st.sval);

                                if ((res = st.nextToken()) != StreamTokenizer.TT_EOF)
                                {
                                    if (st.sval.Equals("\\n"))
                                    {
                                        UserCallback.Attribute("target", "_blank");
                                    }

                                    if (st.sval.Equals("\\t"))
                                    {
                                        if ((res = st.nextToken()) != StreamTokenizer.TT_EOF)
                                        {
                                            String target = st.sval;
                                            UserCallback.Attribute("target", target);
                                        }
                                    }
                                }

                                UserCallback.TagEnd();
                                UserCallback.Tag("/a");
                                UserCallback.TagEnd();
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        #region Word 2007

        /// <summary>
        /// The main document parts are read first, and failing that the macro-enabled main part;
        /// then headers, footers, footnotes and core properties. Any exception is reported with a
        /// prefix, and the zip file is disposed by the using block.
        /// </summary>
        private void ParseWord2007(MemoryInputStream mis)
        {
            try
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(mis))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry ze1 = zFile.GetEntry(@"[Content_Types].xml");

                    XmlDocument FileContentTypes = new XmlDocument();
                    FileContentTypes.Load(zFile.GetInputStream(ze1));

                    XmlNamespaceManager nsmgr = OpenXMLCommon.CreateNsMgr(FileContentTypes, "ct");
                    XmlNodeList nodesFileTypes = FileContentTypes.SelectNodes("/ct:Types/ct:Override", nsmgr);

                     // The count of matching parts decides whether to try the .docm content type
                     // and whether to report that no content was found.
                     int nWords = FindWords(zFile, nodesFileTypes, "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");

                     // for .docm
                     if (nWords == 0)
                         nWords = FindWords(zFile, nodesFileTypes, "application/vnd.ms-word.document.macroEnabled.main+xml");

                    if (nWords == 0)
                        UserCallback.ReportError("Error reading Word 2007+ document: no content found");

                    // The counts for headers, footers and footnotes are ignored, because documents
                    // may lack these parts.
                    FindWords(zFile, nodesFileTypes, "application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml");
                    FindWords(zFile, nodesFileTypes, "application/vnd.openxmlformats-officedocument.wordprocessingml.footer+xml");
                    FindWords(zFile, nodesFileTypes, "application/vnd.openxmlformats-officedocument.wordprocessingml.footnotes+xml");

                    OpenXMLCommon.GetCoreProperties(UserCallback, zFile, nodesFileTypes);
                }
            }
            catch (Exception ex)
            {
                UserCallback.ReportError("Error reading Word 2007+ document: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the number of Override entries with the given ContentType and a PartName. Each
        /// such part has its text extracted and its hyperlinks loaded, in document order.
        /// </summary>
        private int FindWords(ICSharpCode.SharpZipLib.Zip.ZipFile zFile, XmlNodeList nodesContent, string ContentType)
        {
            int i = 0;

            foreach (XmlNode node in nodesContent)
            {
                if (node.Attributes != null)
                {
                    XmlNode ct = node.Attributes["ContentType"];

                    if (ct != null)
                    {
                        if (ct.Value == ContentType)
                        {
                            XmlNode PartName = node.Attributes["PartName"];

                            if (PartName != null)
                            {
                                i++;

                                FindWordsInFile(zFile, PartName.Value);

                                OpenXMLCommon.LoadFileHyperlinks(UserCallback, zFile, PartName.Value);
                            }
                        }
                    }
                }
            }

            return i;
        }

        /// <summary>
        /// Returns the first part matching the content type as an XmlDocument, or null when none
        /// matches.
        /// </summary>
        private XmlDocument FindContent(ICSharpCode.SharpZipLib.Zip.ZipFile zFile, XmlNodeList nodesContent, string ContentType)
        {
            foreach (XmlNode node in nodesContent)
            {
                if (node.Attributes != null)
                {
                    XmlNode ct = node.Attributes["ContentType"];

                    if (ct != null)
                    {
                        if (ct.Value == ContentType)
                        {
                            XmlNode PartName = node.Attributes["PartName"];

                            if (PartName != null)
                            {
                                string sPath = PartName.Value;

                                if (sPath == null)
                                    return null;

                                // Part names in the content types list begin with "/", while zip
                                // entry names do not, so the slash is removed before lookup.
                                if (sPath.StartsWith("/"))
                                    sPath = sPath.Substring(1);

                                ZipEntry ze = zFile.GetEntry(sPath);

                                XmlDocument doc = new XmlDocument();
                                doc.Load(zFile.GetInputStream(ze));

                                return doc;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the words.
        /// </summary>
        /// <param name="zFile">The z file.</param>
        /// <param name="ZipFilePath">The zip file path.</param>
        private void FindWordsInFile(ICSharpCode.SharpZipLib.Zip.ZipFile zFile, string ZipFilePath)
        {
            if (ZipFilePath == null)
                return;

            // For example, "/word/document.xml" becomes "word/document.xml", the entry name used
            // by the zip.
            if (ZipFilePath.StartsWith("/"))
                ZipFilePath = ZipFilePath.Substring(1);

            ZipEntry ze = zFile.GetEntry(ZipFilePath);

            XmlDocument doc = new XmlDocument();
            doc.Load(zFile.GetInputStream(ze));

            XmlNamespaceManager nsmgr = OpenXMLCommon.CreateNsMgr(doc, "def");

            XmlNodeList nodesContent = doc.SelectNodes("descendant::w:t", nsmgr);

            // Each w:t text run is followed by a space, so a word split across runs, such as "Hel"
            // and "lo", comes out as "Hel lo ".
            foreach (XmlNode node in nodesContent)
            {
                UserCallback.PlainText(node.InnerText);
                UserCallback.PlainText(" ");
            }
        }
        #endregion
    }
}
