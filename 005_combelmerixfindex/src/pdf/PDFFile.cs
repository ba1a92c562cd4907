/*
 * Parses a PDF that is held in memory. ReadAndProcess finds the %PDF- header and the trailing
 * %%EOF, reads the first xref offset, then follows the chain of xref tables and trailers through
 * /Prev, sets up decryption when /Encrypt is present, emits the Info metadata and walks the page
 * tree from the catalog. xreftable gives each indirect object's position, and GetIndObject caches
 * parsed objects in objtable, saving and restoring the read position so lookups can happen in the
 * middle of another parse. Per-page state (pCurrentPage, pCurrentPageFonts, CurrentFont, the
 * FoundOnThisPage flags in Fonts) is reset by ReadPage. Errors are thrown and then reported
 * through UserCallback by ReadAndProcess.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace com.belmerix.findex.pdf
{
	
	/// <summary>
	/// Deal with the PDF file structure and extracting indirect objects etc.
	/// </summary>
	public class PDFFile : EncryptLevel
	{
		/// <summary>
		/// Receives the tags, attributes, text, progress calls and error reports produced while
		/// parsing; the constructor also copies it into the static PDFStreamObj.UserCallback.
		/// </summary>
		internal ParseHandler UserCallback;
		private System.IO.Stream inStream;
		/// <summary>
		/// Indexed by object number; each entry carries the values from one xref line, including
		/// its in-use flag, and ReadIndirectObject seeks to its offset.
		/// </summary>
		private CXrefTable xreftable;
		/// <summary>
		/// Cache of parsed indirect objects indexed by object number, resized to xreftable.Count so
		/// the same index is valid in both tables.
		/// </summary>
		private PDFObjectTable objtable;
		/// <summary>
		/// Reused for every trailer in the xref chain and cleared before each read.
		/// </summary>
		private PDFDictObj trailer;
		/// <summary>
		/// These three start as getDuff placeholders and are only assigned while still duff, so the
		/// first trailer in the chain that supplies a value wins.
		/// </summary>
		private PDFObjRefNos CatalogID;
		private PDFObjRefNos InfoID;
		private PDFObjRefNos EncryptID;
		/// <summary>
		/// Points at the page whose content is being processed and is set back to null when
		/// ReadPage finishes.
		/// </summary>
		internal PDFDictObj pCurrentPage;
		internal PDFDictObj pCurrentPageFonts;
		internal Hashtable Fonts;
		internal PDFFontOnPage CurrentFont;
		internal bool ReportCharacterDecodeProblems;
		public bool DontDecryptStrings;
		/// <summary>
		/// When true, ReadStream neither passes the decoded data to output nor frees the stream
		/// buffer, leaving pStream.buf for the caller.
		/// </summary>
		internal bool ProcessToUnicodeStream = false;
		internal bool isTaggedPDF;

		internal Output output = null;

		/// <summary>
		/// The passwords string is split on spaces and commas, so "abc, def" adds "abc" and "def"
		/// to Passwords; a null string adds none.
		/// </summary>
		public PDFFile(System.IO.Stream arg_inStream, ParseHandler callback, string PDF_Passwords, bool PDF_ReportCharacterDecodeProblems)
		{
			output = new Output(this);

			GlyphNameCodes.init();
			this.inStream = arg_inStream;
			this.UserCallback = callback;
			// The field is static, so every PDFStreamObj reports to the handler of the most
			// recently constructed PDFFile.
			PDFStreamObj.UserCallback = this.UserCallback;

			this.LineBuf = new StringBuilder(MAXLINELENGTH);
			xreftable = new CXrefTable();
			objtable = new PDFObjectTable();
			trailer = new PDFDictObj();
			CatalogID = PDFObjRefNos.getDuff();
			InfoID = PDFObjRefNos.getDuff();
			EncryptID = PDFObjRefNos.getDuff();
			pCurrentPage = new PDFDictObj();
			pCurrentPageFonts = null;

			output.ConcatenateStreams = false;
			output.ConcatenatedStreamBuffer = new byte[0];
			output.ConcatenatedStreamBufferSize = 0;
			Fonts = new Hashtable();
			CurrentFont = null;
			this.DontDecryptStrings = false;
			this.ProcessToUnicodeStream = false;

			this.ReportCharacterDecodeProblems = PDF_ReportCharacterDecodeProblems;
			if (PDF_Passwords != null)
			{
				SupportClass.Tokenizer t = new SupportClass.Tokenizer(PDF_Passwords, " ,");
				while (t.HasMoreTokens())
				{
					this.Passwords.Add(t.NextToken());
				}
			}
			CryptoOK = true;

		}

		/// <summary>
		/// Expects the reader at the "xref" keyword. Each subsection header "n count" is followed
		/// by count lines of two integers and an f/n flag, stored at indices n to n+count-1. Blank
		/// lines are skipped, and the loop ends only at the "trailer" line or on an exception.
		/// </summary>
		internal void ReadXrefTable()
		{
			int n;
			int nsubsecs = 0;
			int i;
			CXrefEntry pEnt = null;
			
			ReadLine();
			if (!LineBuf.ToString().StartsWith("xref"))
			{
				throw new System.Exception("ReadXrefTable:missing xref table header");
			}
			
			while (true)
			{
				ReadLine();
				if (LineBuf.Length != 0)
				{
					if (LineBuf.ToString().StartsWith("trailer"))
					{
						// Moves back over the line just read and then forward past the 7
						// characters of "trailer", leaving the reader where ReadTrailer's
						// ReadDictionary expects the dictionary.
						ReadBackLine();
						PDFSeek(7L, PDFObject.current);
						return ;
					}
					else
					{
						int objno;
						int num;
						char refchar;
						bool inuse;
						
						SupportClass.Tokenizer stk = new SupportClass.Tokenizer(LineBuf.ToString());
						if (stk.Count != 2)
						{
							throw new System.Exception("ReadXrefTable: Error reading xref table header");
						}
						n = System.Int32.Parse(stk.NextToken());
						nsubsecs = System.Int32.Parse(stk.NextToken());
						// Written as n > MainBufferSize - nsubsecs rather than n + nsubsecs >
						// MainBufferSize, so a header like "2147483000 1000" cannot overflow int.
						// It also keeps the table no larger than the file's byte count.
						if (n < 0 || nsubsecs < 0 || n > MainBufferSize - nsubsecs)
						{
							throw new System.Exception("ReadXrefTable: xref table section out of range");
						}

						// For example, header "10 3" needs indices 10 to 12, so the table is grown
						// to 13 slots.
						if (n + nsubsecs > xreftable.Count)
						{
							SupportClass.SetSize(xreftable, n + nsubsecs);
						}
						for (i = 0; i < nsubsecs; i++)
						{
							ReadLine();
							stk = new SupportClass.Tokenizer(LineBuf.ToString());
							if (stk.Count != 3)
							{
								throw new System.Exception("ReadXrefTable: Error reading xref table header");
							}
							objno = System.Int32.Parse(stk.NextToken());
							num = System.Int32.Parse(stk.NextToken());
							string usedString = stk.NextToken();
							if (usedString.Length != 1)
							{
								throw new System.Exception("ReadXrefTable: Error reading xref table header");
							}
							refchar = usedString[0];
							switch (refchar)
							{
								
								case 'f':  //// free
									inuse = false;
									break;
								
								case 'n': 
									//// inuse
									inuse = true;
									break;
								
								default: 
									throw new System.Exception("ReadXrefTable: Bad in use code in xref table");
								
							}
							// A filled slot is never overwritten. The table startxref points to is
							// read first, so its entries take precedence over older tables reached
							// through /Prev.
							pEnt = xreftable.GetAt(n + i);
							if (pEnt == null)
							{
								pEnt = new CXrefEntry(objno, num, inuse);
								xreftable.SetAt(n + i,pEnt);
							}
						}
					}
				}
			}
		}
		
		
		/// <summary>
		/// Reads the trailer dictionary that follows ReadXrefTable and returns its /Prev offset, or
		/// 0 when there is none. /Size is required: without it the method throws.
		/// </summary>
		internal long ReadTrailer()
		{
			cInt pint = new cInt();
			cInt pint2 = new cInt();
			PDFObjRefNos pref;
			pref = new PDFObjRefNos();
			
			trailer.Clear();
			ReadDictionary(trailer, new PDFObjRefNos());
			if (trailer.GetIntValue("/Size", pint, this))
			{
				// /Size is capped at the file's byte count, so /Size 1000000 in a 50000-byte file
				// gives 50000 slots.
				int tableSize = Math.Min(pint.value, MainBufferSize);
				if (tableSize > xreftable.Count)
				{
					SupportClass.SetSize(xreftable, tableSize);
				}
			}
			else
			{
				throw new System.Exception("ReadTrailer: xref table size not found in trailer");
			}
			
			if (!trailer.GetIntValue("/Prev", pint2, this))
			{
				pint2.value = 0;
			}
			
			PDFObjRefNos Info = new PDFObjRefNos();
			if (trailer.GetRefValue("/Info", Info))
				if (InfoID.isDuff())
					InfoID = Info;
			
			PDFObjRefNos Encrypt = new PDFObjRefNos();
			if (EncryptID.isDuff())
				if (trailer.GetRefValue("/Encrypt", Encrypt))
					EncryptID = Encrypt;
			// Keeps objtable the same length as xreftable so GetIndObject can index both with the
			// same object number.
			SupportClass.SetSize(objtable, xreftable.Count);
			
			GetFileId(trailer);
			
			
			if (trailer.GetRefValue("/Root", pref))
				if (CatalogID.isDuff())
					CatalogID = pref;
			
			return pint2.value;
		}
		
		/// <summary>
		/// /Contents may be one stream reference, an array, or a reference to an array. Each stream
		/// object is read again with reread=true, which makes it be parsed anew rather than taken
		/// from the cache. Annotations are then handled, and the per-page state is cleared.
		/// </summary>
		internal void  ReadPage(PDFDictObj pPage)
		{
			PDFObject pobj = null;
			PDFObjRefNos oref;
			PDFObject val;
			int type;
			int i;
			int count;
			pobj = pPage.GetValue("/Contents");
			if (pobj != null)
			{
				// Resets the per-page state before any content stream of this page is read.
				pCurrentPage = pPage;
				pCurrentPageFonts = null;
				CurrentFont = null;
				output.ConcatenateStreams = false;
				output.ConcatenatedStreamBuffer = null;
				output.ConcatenatedStreamBufferSize = 0;
				// A single stream reference is fully read by this GetIndObject call; if the result
				// is not an array, pobj stays a reference and nothing more is done with it below.
				if (pobj.GetType() == PDFObject.PDFOBJ_REFERENCE)
				{
					oref = ((PDFObjRef) pobj).GetObjRef();
					val = GetIndObject(oref, true);
					if (val.GetType() == PDFObject.PDFOBJ_ARRAY)
						pobj = val;
				}
				type = pobj.GetType();
				if (type != PDFObject.PDFOBJ_REFERENCE)
				{
					if (type != PDFObject.PDFOBJ_ARRAY)
					{
						throw new System.Exception("ReadPage: Bad object type found in contents");
					}
					else
					{
						output.ConcatenateStreams = true;
						count = ((PDFArrayObj) pobj).GetSize();
						for (i = 0; i < count; i++)
						{
							val = ((PDFArrayObj) pobj).GetAt(i);
							// Every array element must be a reference, otherwise the page is
							// rejected with an exception.
							if (val.GetType() == PDFObject.PDFOBJ_REFERENCE)
							{
								oref = ((PDFObjRef) val).GetObjRef();
								GetIndObject(oref, true);
							}
							else
							{
								throw new System.Exception("ReadPage: Bad object type found in contents");
							}
						}
						if (output.ConcatenatedStreamBuffer != null)
						{
							output.ConcatenateStreams = false;
							output.ProcessStream(output.ConcatenatedStreamBuffer, output.ConcatenatedStreamBufferSize);
							output.ConcatenatedStreamBuffer = null;
						}
					}
				}
			}

			// CurrentFont is replaced by a fresh font whose Encoding is PDFDocEncoding before the
			// annotation strings are output.
			PDFFontOnPage defaultFont = new PDFFontOnPage();
			defaultFont.Encoding = PDFObject.PDFDocEncoding;
			CurrentFont = defaultFont;
			PDFObject aannot = pPage.GetValue("/Annots");
			if (aannot != null)
			{
				// DerefTypedObj yields null on a type mismatch, so an /Annots value that is not an
				// array is ignored.
				PDFArrayObj annots = (PDFArrayObj) DerefTypedObj(aannot, PDFObject.PDFOBJ_ARRAY);
				if (annots != null)
				{
					int nannots = annots.GetSize();
					for (int iannot = 0; iannot < nannots; iannot++)
					{
						PDFDictObj annot = (PDFDictObj) DerefTypedObj(annots.GetAt(iannot), PDFObject.PDFOBJ_DICTIONARY);
						if (annot != null)
						{
							PDFNameObj Subtype = (PDFNameObj) annot.GetTypedValue("/Subtype", PDFObject.PDFOBJ_NAME, this);
							if (Subtype != null)
							{
								string SubtypeName = Subtype.GetName();
								// /Launch actions take the string from /F and /URI actions from
								// /URI; a missing string skips that annotation. Other action types
								// leave F null and emit nothing.
								if (SubtypeName.Equals("/Link"))
								{
									PDFDictObj A = (PDFDictObj) annot.GetTypedValue("/A", PDFObject.PDFOBJ_DICTIONARY, this);
									if (A != null)
									{
										PDFNameObj S = (PDFNameObj) A.GetTypedValue("/S", PDFObject.PDFOBJ_NAME, this);
										if (S != null)
										{
											PDFStringObj F = null;
											string SName = S.GetName();
											if (SName.Equals("/Launch"))
											{
												F = (PDFStringObj) A.GetTypedValue("/F", PDFObject.PDFOBJ_STRING, this);
												if (F == null)
													continue;
											}
											else if (SName.Equals("/URI"))
											{
												F = (PDFStringObj) A.GetTypedValue("/URI", PDFObject.PDFOBJ_STRING, this);
												if (F == null)
													continue;
											}
											if (F != null)
											{
												string href = F.GetString().ToString();
												int hreflen = F.GetStringLen();

												// undo escaping http:\//www.foobar -> http://www.foobar
												if (hreflen >= 1 && href != null)
												{
													if (href.IndexOf('\\') != - 1)
													{
														for (int i2 = 0; i2 < hreflen; i2++)
														{
															char ch = href[i2];
															if (ch == '\\' && i2 < hreflen - 1 && href[i2 + 1] == '/')
															{
																href = href.Substring(0, i2) + href.Substring(i2 + 1);
																hreflen--;
															}
														}
													}

													// Emits an empty link element pair carrying only the
													// href attribute.
													UserCallback.Tag("a");
													UserCallback.Attribute("href", href);
													UserCallback.TagEnd();
													UserCallback.Tag("/a");
													UserCallback.TagEnd();
												}
											}
										}
									}
								}
								else if (SubtypeName.Equals("/Text"))
								{
									// The text of a /Text annotation is output as page text,
									// followed by a space.
									PDFStringObj Contents = (PDFStringObj) annot.GetTypedValue("/Contents", PDFObject.PDFOBJ_STRING, this);
									if (Contents != null)
									{
										output.OutputText(Contents);
										output.OutputTextSpace();
									}
								}
								else if (SubtypeName.Equals("/Widget"))
								{
									PDFDictObj AP = (PDFDictObj) annot.GetTypedValue("/AP", PDFObject.PDFOBJ_DICTIONARY, this);
									if (AP != null)
									{
										PDFStreamObj stream = (PDFStreamObj) AP.GetTypedValue("/N", PDFObject.PDFOBJ_STREAM, this);
									}
								}
							}
						}
					}
				}
			}
			
			// Clears the per-page flag on every cached font once the page is done.
			foreach(PDFFontOnPage currpfop in Fonts.Values)
			{
				currpfop.FoundOnThisPage = false;
			}
			
			
			pCurrentPage = null;
			pCurrentPageFonts = null;
		}
		
		// the page tree nodes that ReadPagesTree has gone into
		private ArrayList PagesTreeNodesRead = new ArrayList();

		/// <summary>
		/// Recursively walks page tree nodes. Each kid must be an indirect reference to a
		/// dictionary whose /Type is /Pages (descended into) or /Page (passed to ReadPage);
		/// anything else throws. An abort returns from this level only, and enclosing levels check
		/// AbortNow again before their next kid.
		/// </summary>
		internal void  ReadPagesTree(PDFDictObj pPageTree)
		{
			PDFObjRef pref;
			PDFObjRefNos pno;
			PDFDictObj pObj;
			
			PDFArrayObj pKids = pPageTree.GetArrayValue("/Kids");
			if (pKids == null)
			{
				throw new System.Exception("ReadPagesTree: Unable to find Kids array");
			}
			for (int i = 0; i < pKids.GetSize(); i++)
			{
				UserCallback.ShowProgress();
				if (UserCallback.AbortNow())
					return;

				pref = (PDFObjRef) pKids.GetAt(i);
				if (pref.GetType() != PDFObject.PDFOBJ_REFERENCE)
				{
					throw new System.Exception("ReadPagesTree: Kids - indirect object expected");
				}
				pno = pref.GetObjRef();
				// Uses the cache (reread=false), unlike ReadPage's content reads.
				pObj = (PDFDictObj) GetIndObject(pno, false);
				if (pObj.GetType() != PDFObject.PDFOBJ_DICTIONARY)
				{
					throw new System.Exception("ReadPagesTree: Kids - expected dictionary object");
				}
				if (pObj.IsNameValue("/Type", "/Pages"))
				{
					// a node met before would make the walk endless
					if (PagesTreeNodesRead.Contains(pno.objno))
					{
						throw new System.Exception("ReadPagesTree: page tree node listed twice");
					}
					// Only /Pages nodes are recorded. ReadAndProcess adds the root first, so a kid
					// pointing back at the root is also caught.
					PagesTreeNodesRead.Add(pno.objno);
					// recursively call function to process page tree node
					ReadPagesTree(pObj);
				}
				else if (pObj.IsNameValue("/Type", "/Page"))
				{
					ReadPage(pObj);
				}
				else
				{
					throw new System.Exception("ReadPagesTree: Unknown page tree node type");
				}
			}
		}
		
		/// <summary>
		/// Returns null for an object number whose xref entry is missing or marked free. Otherwise
		/// it seeks to the entry's offset, skips forward to the first 'o', requires "bj" right
		/// after it and parses the object. A following token that is not "endobj" is stepped back
		/// over so the next read sees it.
		/// </summary>
		internal PDFObject ReadIndirectObject(PDFObjRefNos objref)
		{
			PDFObject pObj = null;
			CXrefEntry pEnt;
			int objno;
			
			objno = objref.objno;
			
			pEnt = xreftable.GetAt(objno);
			if (pEnt != null && pEnt.IsInUse())
			{
				long offset = pEnt.GetOffset();
				PDFSeek(offset);
				
				char c;
				// skip obj#= at cursor
				do
				{
					c = PDFGetByte();
				}
				while (c != 'o');
				
				char c2 = PDFGetByte();
				char c3 = PDFGetByte();
				if (c2 != 'b' || c3 != 'j')
				{
					throw new System.Exception("ReadIndirectObject obj not found");
				}
				pObj = ReadObject(objref);
				ReadToken();
				if (!(LineBuf.ToString().Equals("endobj")))
				{
					ReadBackLine();
				}
			}
			return pObj;
		}
		
		/// <summary>
		/// With reread=false a cached object is returned if present. Otherwise the object is read
		/// from the file, stored in objtable even on a reread, and the previous read position is
		/// restored so the caller's parse can continue. An unreadable object throws, so callers
		/// never get null.
		/// </summary>
		internal PDFObject GetIndObject(PDFObjRefNos objref, bool reread)
		{
			
			PDFObject retObj = null;
			long pos;
			
			int objno = objref.objno;
			if (!reread)
			{
				retObj = objtable.GetAt(objno);
			}
			if (reread || retObj == null)
			{
				pos = PDFGetPosition();
				retObj = ReadIndirectObject(objref);
				objtable.SetAt(objno, retObj);
				PDFSeek(pos);
			}
			
			if (retObj == null)
				throw new System.Exception("GetIndObject: Unable to resolve indirect object");
			return retObj;
		}
		
		/// <summary>
		/// All variables here are of type "PDFObject". The type field of objects of
		/// type PDFObject should be checked before casting the variable.<br/>
		/// This routine tries to dereference an object, and, if found, make sure
		/// it has the required type.
		/// </summary>
		/// <param name="pobj">  
		/// The object to dereference
		/// </param>
		/// <param name="ReqdType">
		/// The required type
		/// </param>
		/// <returns> 
		/// The pointer to the object or null for can't find and such errors
		/// </returns>
		public PDFObject DerefTypedObj(PDFObject pobj, int ReqdType)
		{
			int n;
			n = pobj.GetType();
			if (n == PDFObject.PDFOBJ_REFERENCE)
			{
				PDFObjRefNos objref = ((PDFObjRef) pobj).GetObjRef();
				pobj = GetIndObject(objref, false);
				n = pobj.GetType();
			}
			
			if (n != ReqdType)
			{
				pobj = null;
			}
			return pobj;
		}
		
		/// <returns> number of bytes read if no errors,
		///           0 if any errors
		/// </returns>
		public int ReadAndProcess()
		{
			try
			{
				int tgtxrefstart;
				
				long pos;
				long FilePos;
				PDFDictObj pCatalog;
				PDFDictObj pPageTree;
				PDFObjRefNos pageTreeRefNos = new PDFObjRefNos();
				pCatalog = null;
				bool GotText = false;
				
				isTaggedPDF = false;
				FileIdBuffer = null;
				FileIdBufferLen = - 1;
				
				StopUsingExtraBuffer();

				// Read whole PDF into memory (gzip'd in memory of course)
				ReadFileIntoMemory(inStream);
				
				// Check first 1K of file for the header %PDF-
				// Some PDF files seem to have some binary data or blank lines or something
				// prior to the header. Although this breaks the PDF normative spec, it doesn't
				// upset adobe so we will just search the first part of the file and start processing
				// at the %PDF-
				// If none found then just refuse to process as regular text/plain file
				bool fileHeaderRight = false;
				try
				{
					// Only the first 1024 bytes, or the whole file if shorter, are searched for
					// "%PDF-". A '%' is used as a cheap first filter before the full
					// five-character compare.
					byte[] tbuf = new byte[1024];
					int toread = 1024;
					if (MainBufferSize < toread)
						toread = MainBufferSize;
					PDFGetBytes(tbuf, toread);
					string txt1 = "%PDF-";
					int lentxt = txt1.Length;
					bool foundpdfheader = false;
					if (toread > lentxt)
					{
						for (int i = 0; i < toread - lentxt; i++)
						{
							if (tbuf[i] == '%')  // optimising
							{
								bool found1 = true;
								for (int j = 0; j < lentxt; j++)
								{
									if (txt1[j] != tbuf[i + j])
										found1 = false;
								}
								if (found1 == true)
								{
									// When the header is at offset i > 0, the buffer is replaced
									// by a copy without those bytes, so position 0 becomes the '%'
									// of the header. For example, a header at offset 3 in 5000
									// bytes leaves 4997.
									if (i != 0)
									{
										// chop the first i chars from the main buffer
										MainBufferSize -= i;
										byte[] tempBuf = new byte[MainBufferSize];
										Array.Copy(MainBuffer, i, tempBuf, 0, MainBufferSize);
										MainBuffer = tempBuf;
									}
									foundpdfheader = true;
									break;
								}
							}
						}
					}
					if (!foundpdfheader)
						throw new System.Exception("Not a PDF file - header not right");
					
					// Scans backward line by line from the end for a line starting with "%%EOF". A
					// true result from ReadBackLine counts as failure. The search gives up once
					// the current position is 1024 or more bytes before the end.
					pos = PDFSeek(0, PDFObject.end);
					while (true)
					{
						fileHeaderRight = ReadBackLine();
						if (fileHeaderRight)
							throw new System.Exception("Not a PDF file - %%EOF not found");
						if (LineBuf.ToString().StartsWith("%%EOF"))
						{
							break;
						}
						else
						{
							if (pos - (PDFGetPosition() + 1) >= 1024)
								throw new System.Exception("Not a PDF file - trailer not right");
						}
					}
					
					// The line just before %%EOF must hold the decimal offset of the first xref
					// table.
					ReadBackLine();
					try
					{
						tgtxrefstart = System.Int32.Parse(LineBuf.ToString());
					}
					catch (System.Exception e)
					{
						throw new System.Exception(e + "Can't find the initial xref table offset");
					}
					// The IDs are reset before the chain is read so that ReadTrailer's
					// only-if-duff assignments take values from the first trailer.
					CatalogID = PDFObjRefNos.getDuff();
					InfoID = PDFObjRefNos.getDuff();
					EncryptID = PDFObjRefNos.getDuff();
					this.DecryptNow = false;
					this.DontDecryptStrings = false;
					PDFSeek(tgtxrefstart);
					// the offsets of the xref tables read, so that a damaged chain can't loop
					ArrayList XrefTablesRead = new ArrayList();
					// The cast to long matters: ArrayList.Contains compares boxed values with
					// Equals, and a boxed int never equals the boxed long FilePos.
					XrefTablesRead.Add((long) tgtxrefstart);
					while (true)
					{
						// read xref table
						ReadXrefTable();
						
						// now process trailer
						FilePos = ReadTrailer();
						
						// Ends the chain when there is no /Prev (0) or when an offset repeats, so
						// a /Prev pointing back to an earlier table cannot loop.
						if (FilePos <= 0 || XrefTablesRead.Contains(FilePos)) break;
						XrefTablesRead.Add(FilePos);
						
						// another xref table to read - update
						PDFSeek(FilePos);
					}
					SupportClass.SetSize(objtable, xreftable.Count);
					
					// All three checks must pass, otherwise the file is rejected. DecryptNow is
					// turned on only afterward, so the Encrypt dictionary is read by
					// GetEncryptInfo while it is still off.
					if (!EncryptID.isDuff())
					{
						if (!CryptoOK)
							throw new System.Exception("Security/Password-protected files not supported");
						if (!GetEncryptInfo())
							throw new System.Exception("Invalid Security/Password-protected information");
						if (!DecryptPasswordOK())
							throw new System.Exception("No valid password for this file");
						
						this.DecryptNow = true;
					}
					
					// Runs before the page walk, so title and meta output comes before the page
					// text.
					ProcessInfo();
					
					if (CatalogID == null)
					{
						throw new System.Exception("Can't find the catalog object");
					}
					// Rejects a catalog number outside the xref table before it is used as an
					// index.
					if (CatalogID.objno < 0 || CatalogID.objno >= xreftable.Count)
					{
						throw new System.Exception("Invalid catalog object ID");
					}
					// A catalog that is not a dictionary fails this cast and ends up in the
					// general catch below.
					pCatalog = (PDFDictObj) GetIndObject(CatalogID, false);
					if (!pCatalog.IsNameValue("/Type", "/Catalog"))
					{
						throw new System.Exception("Wrong catalog object type");
					}
					
					// now see if Catalog /MarkInfo dictionary has /Marked true
					// signifying a tagged PDF document
					PDFDictObj MarkInfo = (PDFDictObj) pCatalog.GetTypedValue("/MarkInfo", PDFObject.PDFOBJ_DICTIONARY, this);
					if (MarkInfo != null)
					{
						PDFBoolObj Marked = (PDFBoolObj) MarkInfo.GetTypedValue("/Marked", PDFObject.PDFOBJ_BOOL, this);
						if (Marked != null)
							isTaggedPDF = Marked.GetValue();
					}
					
					
					if (!pCatalog.GetRefValue("/Pages", pageTreeRefNos))
					{
						throw new System.Exception("Page tree ID not found");
					}
					pPageTree = (PDFDictObj) GetIndObject(pageTreeRefNos, false);
					if (!pPageTree.IsNameValue("/Type", "/Pages"))
					{
						throw new System.Exception("Wrong pages object type");
					}
					// The root is recorded here so a descendant that lists the root as a kid is
					// rejected as a repeat.
					PagesTreeNodesRead.Add(pageTreeRefNos.objno);
					ReadPagesTree(pPageTree);
					
					GotText = true;
				}
				catch (System.IO.IOException e)
				{
					UserCallback.ReportError("ReadAndProcess:" + e);
				}
				catch (System.OutOfMemoryException)
				{
					UserCallback.ReportError("Out of memory");
				}
				catch (System.Exception rte)
				{
					string msg = rte.Message;
					string JavaBug = "java.lang.Exception: ";
					if (msg.StartsWith(JavaBug))
						msg = msg.Substring(JavaBug.Length);
					UserCallback.ReportError(msg);
				}
				
				// GotText is set only after the whole page walk, so any exception above leaves it
				// false. That adds this report and makes the method return 0.
				if (!GotText)
				{
					UserCallback.ReportError("Scan of this file not completed");
				}
				
				// Reduce memory requirements
				MainBuffer = null;
				FileIdBuffer = null;
				
				Fonts.Clear();

				xreftable.Clear();
				objtable.Clear();
			
				// a scan that was not completed counts as no bytes read
				return GotText ? this.MainBufferSize : 0;
			}
			catch(Exception e)
			{
				UserCallback.ReportError("ReadAndProcess " + e);
				return 0;
			}
		}

		/// <summary>
		/// Skips an Info ID with object number 0 or -1. The title is emitted as an empty title tag
		/// pair followed by TaggedText. Subject, keywords and author become meta tags and need more
		/// than one character, while the title needs only one.
		/// </summary>
		internal void  ProcessInfo()
		{
			if (InfoID.objno == 0 || InfoID.objno == - 1)
				return ;
			PDFObject infoObj = GetIndObject(InfoID, false);
			if (infoObj.GetType() != PDFObject.PDFOBJ_DICTIONARY)
				return ;
			PDFDictObj Info = (PDFDictObj) infoObj;
			PDFStringObj Title = (PDFStringObj) Info.GetTypedValue("/Title", PDFObject.PDFOBJ_STRING, this);
			if (Title != null)
			{
				StringBuilder Title_sb = Title.GetString();
				int titlelen = Title.GetStringLen();
				if (titlelen > 0 && Title_sb != null)
				{
					UserCallback.Tag("title");
					UserCallback.TagEnd();
					UserCallback.Tag("/title");
					UserCallback.TagEnd();
					UserCallback.TaggedText(Title_sb.ToString());
					output.OutputTextSpace();
				}
			}
			
			PDFStringObj pStrSubject = (PDFStringObj) Info.GetTypedValue("/Subject", PDFObject.PDFOBJ_STRING, this);
			if (pStrSubject != null)
			{
				StringBuilder Subject = pStrSubject.GetString();
				int subjen = pStrSubject.GetStringLen();
				if (subjen > 1 && Subject != null)
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "description");
					UserCallback.Attribute("content",Subject.ToString());
					UserCallback.TagEnd();
					output.OutputTextSpace();
				}
			}
			
			PDFStringObj pStrKeywords = (PDFStringObj) Info.GetTypedValue("/Keywords", PDFObject.PDFOBJ_STRING, this);
			if (pStrKeywords != null)
			{
				StringBuilder Keywords = pStrKeywords.GetString();
				int keywordslen = pStrKeywords.GetStringLen();
				if (keywordslen > 1 && Keywords != null)
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "keywords");
					UserCallback.Attribute("content",Keywords.ToString());
					UserCallback.TagEnd();
					output.OutputTextSpace();
				}
			}

			PDFStringObj pStrAuthor = (PDFStringObj) Info.GetTypedValue("/Author", PDFObject.PDFOBJ_STRING, this);
			if (pStrAuthor != null)
			{
				StringBuilder Author = pStrAuthor.GetString();
				int authorlen = pStrAuthor.GetStringLen();
				if (authorlen > 1 && Author != null)
				{
					UserCallback.Tag("meta");
					UserCallback.Attribute("name", "Author");
					UserCallback.Attribute("content",Author.ToString());
					UserCallback.TagEnd();
					output.OutputTextSpace();
				}
			}
			
		}

		/// <summary>
		/// Accepts only the /Standard filter with /V 1 or 2 and /R 2 or 3, and requires /P. /Length
		/// defaults to 40 bits and must be a multiple of 8 of at most 128: 128 gives 16 key bytes,
		/// 40 gives 5. /O must be 32 characters and /U 32 or 16, each fitting in one byte. Only an
		/// unsupported filter is reported here; other failures just return false and the caller
		/// throws.
		/// </summary>
		internal bool GetEncryptInfo()
		{

			PDFDictObj pDict;
			
			pDict = (PDFDictObj) GetIndObject(EncryptID, false);
			PDFNameObj pFilter = (PDFNameObj) pDict.GetTypedValue("/Filter", PDFObject.PDFOBJ_NAME, this);
			if (pFilter == null)
				return false;
			string filter = pFilter.GetName();
			if (!filter.Equals("/Standard"))
			{
				string errorMessage = "Encryption filter " + filter + " not supported";
				UserCallback.ReportError(errorMessage);
				return false;
			}
			if (!pDict.GetIntValue("/V", EncryptVvalue, this))
			{
				return false;
			}
			if (this.EncryptVvalue.value < 1 || this.EncryptVvalue.value > 2)
				return false;
			if (!pDict.GetIntValue("/Length", EncryptKeyLength, this))
				EncryptKeyLength.value = 40;
			if (EncryptKeyLength.value % 8 != 0)
				return false;
			EncryptKeyBytes = EncryptKeyLength.value / 8;
			if (EncryptKeyBytes > 16)
				return false;
			if (!pDict.GetIntValue("/R", EncryptRvalue, this))
				return false;
			if (EncryptRvalue.value < 2 || EncryptRvalue.value > 3)
				return false;
			if (!pDict.GetIntValue("/P", EncryptPvalue, this))
				return false;
			
			
			PDFStringObj pOwner = (PDFStringObj) pDict.GetTypedValue("/O", PDFObject.PDFOBJ_STRING, this);
			PDFStringObj pUser = (PDFStringObj) pDict.GetTypedValue("/U", PDFObject.PDFOBJ_STRING, this);
			if (pOwner == null)
				return false;
			if (pUser == null)
				return false;
			
			StringBuilder OwnerBuffer = pOwner.GetString();
			int ownerbuflen = pOwner.GetStringLen();
			StringBuilder UserBuffer = pUser.GetString();
			int userbuflen = pUser.GetStringLen();
			
			int n = 0;
			int m = 0;
			
			if (ownerbuflen != 32 || (userbuflen != 32 && userbuflen != 16))
				return false;
			for (int i = 0; i < 32; i++)
			{
				char c;
				c = OwnerBuffer[n++];
				if ((c & 0xff00) != 0)
					return false;
				OwnerPassword[i] = (byte) (c & 0xff);
				// A 16-byte /U is padded with zero bytes to fill the 32-byte UserPassword.
				if (userbuflen == 16 && i >= 16) // grr adobe
					c = '\0';
				else
				{
					c = UserBuffer[m++];
					if ((c & 0xff00) != 0)
						return false;
				}
				UserPassword[i] = (byte) (c & 0xff);
			}
			
			return true;
		}
		
		/// <summary>
		/// Reads the "stream" keyword line (ended by LF, CR or CRLF, under 8 characters), then
		/// exactly /Length bytes, checked to be between 0 and the file size. It then expects
		/// "endstream" and, if the stream is non-empty, decrypts and decodes it and passes it to
		/// output.
		/// </summary>
		internal void ReadStream(PDFStreamObj pStream)
		{
			int c;
			char c2;
			byte[] streambuf;
			int i;
			StringBuilder lb;
			
			lb = new StringBuilder(8);
			
			i = 0;
			do
			{
				c2 = PDFGetByte();
				if (c2 == '\n')
				{
					break;
				}
				else if (c2 == '\r')
				{
					// A lone CR is the end of line; the byte read after it is stepped back over so
					// it is not lost.
					c2 = PDFGetByte();
					if (c2 != '\n')
						PDFSeek(- 1, PDFObject.current);
					break;
				}
				else
				{
					lb.Append(c2);
					i++;
				}
			}
			while (i < 8);
			if (i >= 8)
			{
				throw new System.Exception("ReadStream: keyword too long");
			}
			
			if (!lb.ToString().StartsWith("stream"))
			{
				throw new System.Exception("ReadStream: stream keyword not found");
			}
			
			cInt streamLength = new cInt();
			// GetDictIntValue is given this file so that a /Length held in an indirect object can
			// be resolved.
			if (!pStream.GetDictIntValue("/Length", streamLength, this))
			{
				throw new System.Exception("ReadStream: Stream length not found");
			}
			c = streamLength.value;
			if (c < 0 || c > MainBufferSize)
			{
				throw new System.Exception("ReadStream: Stream length out of range");
			}
			streambuf = pStream.AllocBuf(c);
			if (streambuf == null)
			{
				throw new System.Exception("ReadStream: unable to allocate stream buffer");
			}
			PDFGetBytes(streambuf, c);
			
			ReadLine();
			
			bool normalEols = true;
			// Accepts "endstream" at the start of the rest of the line after the data, or as the
			// whole of the following line. Otherwise the bytes are scanned one at a time until the
			// nine letters of "endstream" appear in a row.
			if (!(LineBuf.ToString().StartsWith("endstream")))
			{
				ReadLine();
				if (!(LineBuf.ToString().Equals("endstream")))
				{
					i = 0;
					try
					{
						while (true)
						{
							c2 = PDFGetByte();
							if (i == 0 && c2 == 'e')
								i = 1;
							else if (i == 1 && c2 == 'n')
								i = 2;
							else if (i == 2 && c2 == 'd')
								i = 3;
							else if (i == 3 && c2 == 's')
								i = 4;
							else if (i == 4 && c2 == 't')
								i = 5;
							else if (i == 5 && c2 == 'r')
								i = 6;
							else if (i == 6 && c2 == 'e')
								i = 7;
							else if (i == 7 && c2 == 'a')
								i = 8;
							else if (i == 8 && c2 == 'm')
							{
								i = 9;
								ReadLine();
								break;
							}
							else 
								i = 0;
						}
					}
					catch (System.Exception e)
					{
						throw new System.Exception(e + "ReadStream: endstream not found");
					}
					if (i != 9)
					{
						UserCallback.ReportError("ReadStream: endstream not found");
						normalEols = false;
						pStream.SetType(PDFObject.PDFOBJ_NULL);
					}
				}
			}
			
			// Streams of length 0 are never decoded. If DecryptAndDecode fails, nothing reaches
			// output.
			if (c != 0)
			{
				// decrypt stream
				if (normalEols)
				{
					if (pStream.DecryptAndDecode(this))
					{
						if (!ProcessToUnicodeStream)
							output.ProcessStream(pStream.buf, pStream.length);
					}
				}
			}
			
			// The buffer is kept while ProcessToUnicodeStream is set so the caller can read the
			// decoded data.
			if (!ProcessToUnicodeStream)
				pStream.DeleteBuf();
		}
	}
}
