/*
 * Pulls text, cell values and title and keyword metadata out of Excel workbooks and reports them
 * through the ParseHandler callback. Parse buffers the whole input and sniffs its first two bytes.
 * ZIP packages go to ParseExcel2007, which walks the content types, workbook relationships, shared
 * strings, styles, each sheet not marked hidden, and the comments. Other input is opened as a
 * compound file through POI, or else as a bare BIFF stream, and its records are read while BOF/EOF
 * nesting is counted. The BIFF value helpers and the 2007+ cell loop both end in FormattedOutput2,
 * whose text reaches the callback through outputBuf and FlushOutput only while SheetVisible is
 * true; Formats, XFs, Rows, Columns, HiddenSheets and AllHiddenCols are read or added to here but
 * never created, so they must exist before parsing begins.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using org.apache.poi.hpsf;
using org.apache.poi.hpsf.littleendian;
using org.apache.poi.poifs.filesystem;
using org.apache.poi.util;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace com.belmerix.findex.office {
	public partial class ExcelDocParser {

		/// <summary>
		/// The caller's stream; Parse copies it into memory and then drops the reference, so it is
		/// read only once.
		/// </summary>
		private Stream inputstream;
		/// <summary>
		/// Receives all output: plain text, title and meta tags, and error messages.
		/// </summary>
		private ParseHandler UserCallback;
		private string Filename;

		/// <summary>
		/// Holds one rendered string plus a separating space until FlushOutput hands it on and
		/// empties it.
		/// </summary>
		private StringBuilder outputBuf;

		/// <summary>
		/// GetBIFF8UnicodeString compares this with 8 to size the per-run data of a rich string, 4
		/// bytes per run at 8 and 2 otherwise.
		/// </summary>
		private int Version;
		private int codepage;
		/// <summary>
		/// Values compared with recpos at every BOF record in Parse; a match turns SheetVisible off
		/// for that sheet.
		/// </summary>
		private ArrayList HiddenSheets;
		/// <summary>
		/// Maps a number-format index to its format string; FormattedOutput reads it and LoadStyles
		/// adds the custom formats of a 2007+ book.
		/// </summary>
		private Hashtable Formats;
		/// <summary>
		/// Maps an XF index to a number-format index for FormattedOutput; an XF with no entry means
		/// format 0.
		/// </summary>
		private Hashtable XFs;
		private string[] SST;
		/// <summary>
		/// Per-column XF index, indexed by column number; FormattedOutput treats -1 as unset (XF
		/// 15) and -2 as a column whose cells are dropped.
		/// </summary>
		private int[] Columns;
		/// <summary>
		/// Per-row XF index keyed by row; a missing row counts as XF 15 and -2 drops the row's
		/// cells.
		/// </summary>
		private Hashtable Rows;

		/// <summary>
		/// The date that serial day number 0 maps to in FormattedOutput2.
		/// </summary>
		private DateTime BaseDate;
		private int RegionalSetting;
		/// <summary>
		/// Culture whose short date and time patterns render formats 14 and 22 and the date parts
		/// of custom formats; ParseExcel2007 sets it to the current culture.
		/// </summary>
		private DateTimeFormatInfo DateTimeFormat;

		int NextXFIndex;
		private int NextFormatIndex4Biff2;

		private int LastFormulaRow;
		private int LastFormulaCol;
		private int LastFormulaIxfe;
		private int LastIxfe;

		private  byte[] numrec = new Byte[28];
		/// <summary>
		/// Compared with HiddenSheets at each BOF record to decide whether that sheet's text is
		/// emitted.
		/// </summary>
		int recpos;

		/// <summary>
		/// Set by GetBIFF8UnicodeString when it has already read the id of a record that is not
		/// CONTINUE, so that id is kept in NextRecNum instead of being lost from the stream.
		/// </summary>
		bool GotNextRec;
		short NextRecNum;
		/// <summary>
		/// Inclusive 1-based column ranges marked hidden in the 2007+ sheet being read;
		/// FindSheetWords clears it per sheet.
		/// </summary>
		ArrayList AllHiddenCols;

		/// <summary>
		/// Each non-null string is flushed at once, so the callback sees one PlainText call per
		/// string, ending in a space.
		/// </summary>
		void OutputString(string str) {
			if (str != null) {
				outputBuf.Append(str);
				outputBuf.Append(' ');
				FlushOutput();
			}
		}

		/// <summary>
		/// Gate for FlushOutput; the BIFF loop in Parse recomputes it at each BOF record.
		/// </summary>
		bool SheetVisible;

		/// <summary>
		/// The buffer is emptied even when nothing is sent, so text of a hidden sheet is discarded
		/// rather than carried into the next visible one.
		/// </summary>
		void FlushOutput() {
			if (SheetVisible && outputBuf.Length > 0) {
				UserCallback.PlainText(outputBuf.ToString());
			}
			outputBuf.Length = 0;
		}

		// #############################################################################
		public int Parse() {
			// Returns the number of bytes copied from the input on every path, including failures,
			// which go to ReportError instead of the caller; it stays 0 if the copy itself fails.
			int FileLen = 0;
			// Excel textbox details are nowhere to be found using POI

			try {
				// The whole input is held in memory so it can be sniffed and rewound for whichever
				// reader follows.
				MemoryInputStream mis = new MemoryInputStream();
				FileLen = mis.ReadStreamIntoMemory(inputstream);
				inputstream = null;
				
				
				// The first two bytes pick the format; seeking back to 0 afterwards lets the
				// chosen reader start at the beginning.
				mis.Seek(0, SeekOrigin.Begin);
				int b0 = mis.ReadByte();
				int b1 = mis.ReadByte();
				mis.Seek(0, SeekOrigin.Begin);
				// P and K begin a ZIP archive, the container of 2007+ workbooks.
				if (b0 == 0x50 && b1 ==0x4B) {
					ParseExcel2007(mis);
					return FileLen;
				}
				// D0 CF begins an OLE compound file; with an .xlsx or .xlsm name that means a
				// 2007+ package wrapped in a compound file, which is reported and not read.
				if (b0 == 0xD0 && b1 == 0xCF && Filename != null ) {
					if (Filename.EndsWith(".xlsx") || Filename.EndsWith(".xlsm") ) {
						UserCallback.ReportError("Encrypted and Restricted permission Excel 2007 files are not supported");
						return FileLen;
					}
				}
				
				Stream stream = null;
				try {
					// Opened as a compound file; once POI holds it, the memory stream is closed.
					POIFSFileSystem fs = new POIFSFileSystem(mis);
					mis.Close();
					mis = null;
					// Summary metadata is optional: any failure reading it is ignored so cell text
					// is still extracted.
					try {
						DocumentInputStream summary =
							fs.createDocumentInputStream("\u0005SummaryInformation");
						ReadSummary(summary);
					} catch (Exception e) {
					}

					
					// The workbook stream is looked up under the name Workbook first and Book
					// second.
					try {
						stream = fs.createDocumentInputStream("Workbook");
					} catch (IOException f) {
						stream = fs.createDocumentInputStream("Book");
					}
				} catch (IOException e) {
					// Not a compound file: the bytes are tried as a bare BIFF stream, accepted
					// only if the first byte is 9 and the second 0, 2, 4 or 8; otherwise the
					// original IOException is rethrown for the outer handler to report.
					stream = mis;
					mis = null;
					// try BIFF 2/3/4/5/7
					stream.Seek(0, SeekOrigin.Begin);
					if (stream.ReadByte() != 9) throw e;
					switch(stream.ReadByte()) {
						case 0x00:
						case 0x02:
						case 0x04:
						case 0x08:
							break;
						default:
							throw e;
					}
					stream.Seek(0, SeekOrigin.Begin);
				}

				// s is the record id returned by ReadBIFFRecord.
				short s;
				short sid;
				// SheetLevel counts BOF records not yet closed by EOF; two BOF/EOF blocks in a row
				// take it through 1, 0, 1, 0.
				int SheetLevel = 0;
				do {
					s = ReadBIFFRecord(stream);
					
					// At each BOF the sheet is visible unless recpos matches an entry of
					// HiddenSheets.
					if (s == 9) { // BOF
						SheetVisible = true;
						foreach (int h in HiddenSheets) {
							if (recpos == h) {
								SheetVisible = false;
								break;
							}
						}
						SheetLevel++;
					}
					
					if (s == 10) { // EOF
						SheetLevel--;
						// An EOF with no open BOF aborts the parse with an error report.
						if (SheetLevel < 0) {
							throw new WDPException("Unexpected EOF record");
						}
					}
				}
				while (s != 47 && (s != 0 || SheetLevel != 0));
				// Sends any text still buffered after the last record.
				FlushOutput();
			} catch (IOException e) {
				// POI's messages for a bad or short header are replaced by a plain Not an Excel
				// file message.
				string mess = e.Message;
				if (mess.IndexOf("Invalid header signature") != -1 ||
					mess.IndexOf("Unable to read entire") != -1) {
					mess = "Not an Excel file";
				}
				UserCallback.ReportError(mess);
			} catch (Exception e) {
				UserCallback.ReportError( e.Message );
			}
			
			return FileLen;
		}
		
		// #############################################################################
		void ReadSummary(DocumentInputStream stream) {

			// Reads the summary property set and emits a title tag, a keywords meta tag and a
			// description meta tag from it; the strings are decoded with a code page taken from
			// the first property, 1252 by default.
			Property[] properties = null;
			try {
				PropertySet ps = PropertySetFactory.create(stream);
				if (ps == null) {
					return;
				}
				properties = ps.getProperties();
				// For any other kind of property set only the title is looked for, taken from the
				// second property when more than two exist.
				if (!(ps is SummaryInformation)) {
					if (properties.Length > 2) {
						string title = properties[1].getValue() as string;
						if (title != null && title.Length > 0) {
							// The open and close title tags are sent first and the title text
							// follows through TaggedText.
							UserCallback.Tag("title");
							UserCallback.TagEnd();
							UserCallback.Tag("/title");
							UserCallback.TagEnd();
							UserCallback.TaggedText(title);
						}
					}
					return;
				}
			} catch (Exception e) {
				UserCallback.ReportError(e.ToString());
				return;
			}

			if (properties == null || properties.Length == 0) {
				return;
			}

			// 1=CodePageTag // 2=Title // 3=Subject // 5=Keywords
			int cp = 1252;
			object obj = properties[0].getValue();
			byte[] ab = (byte[])obj;
			// The code page is the 32-bit value at byte 4 of the first property; two specific
			// values are rejected and replaced by 1252. A failed cast here leaves the method and
			// is swallowed by the try around its call in Parse.
			if (ab.Length > 4) {
				cp = new DWord(ab, 4).intValue();
				if (cp == 0x46464F53 || cp == 0x4F574E49) {
					cp = 1252;
				}
			}


			// getProperty indexes by id minus 1, so the properties must lie in id order from 1:
			// title id 2 is element 1.
			string s = getProperty(properties, 2  /* PID_TITLE */, cp);
			if (s != null && s.Length > 0) {
				UserCallback.Tag("title");
				UserCallback.TagEnd();
				UserCallback.Tag("/title");
				UserCallback.TagEnd();
				UserCallback.TaggedText(s);
			}

			// Keywords and subject become meta tags, each followed by a space of plain text.
			s = getProperty(properties, 5 /* PID_KEYWORDS */, cp);
			if (s != null && s.Length  > 0) {
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "keywords");
				UserCallback.Attribute("content", s);
				UserCallback.TagEnd();
				UserCallback.PlainText(" ");
			}

			s = getProperty(properties, 3 /* PID_SUBJECT */, cp);
			if (s != null && s.Length  > 0) {
				UserCallback.Tag("meta");
				UserCallback.Attribute("name", "description");
				UserCallback.Attribute("content", s);
				UserCallback.TagEnd();
				UserCallback.PlainText(" ");
			}
		}

		// #############################################################################
		string getProperty(Property[] props, int pid, int cp) {
			// Decodes the raw bytes of property pid with code page cp and drops trailing NUL
			// characters, so Budget followed by two NULs gives Budget. Any exception, such as an
			// index past the array, a value that is not a byte array or an unknown code page,
			// yields null, which callers treat as an absent property.
			try {
				byte[] buf = (byte[])props[pid - 1].getValue();
				Encoding enc = Encoding.GetEncoding(cp);
				char[] achars = enc.GetChars(buf);
				string result = new string(achars);
				int xpos = result.Length;
				while (xpos > 0) {
					if (result[xpos - 1] != 0) {
						break;
					}

					result = result.Substring(0, xpos - 1);
					xpos--;
				}

				return result;

			} catch (Exception e) {
				return null;
			}
		}
		
		// #############################################################################
		string GetRLString(byte[] rec, int offset) {
			// Reads a string with a one-byte length prefix at offset; each following byte becomes
			// one char by value, so a length byte of 3 takes the bytes at offset+1 to offset+3.
			// Lengths run 0 to 255.
			short clench = rec[offset];
			StringBuilder s = new StringBuilder(clench);
			for (short i = 0; i < clench; i++) {
				char c = (char)rec[offset + i + 1];
				s.Append(c);
			}
			return s.ToString();
		}
		
		// #############################################################################
		string GetRL2String(byte[] rec, int offset) {
			// 2-byte length
			ShortField sf = new ShortField(offset, rec);
			// Same as GetRLString but with a two-byte length read by ShortField, so the characters
			// start at offset+2.
			short clench = sf.Value;
			StringBuilder s = new StringBuilder(clench);
			for (short i = 0; i < clench; i++) {
				char c = (char)rec[offset + i + 2];
				s.Append(c);
			}
			return s.ToString();
		}
		
		// #############################################################################
		string GetByteString(ref int offset, byte[] rec, int optmax) {
			// null-terminated
			StringBuilder s = new StringBuilder();
			// Reads one-byte chars from offset until a zero byte, which is consumed but not
			// returned, or until optmax chars when optmax is positive. offset ends just past the
			// last byte read: with optmax 3 over ABCD it returns ABC and advances by 3 without
			// reaching a terminator.
			int count = 1;
			while(true) {
				char c = (char)rec[offset];
				offset++;
				if (c == 0) break;
				s.Append(c);
				if (optmax > 0 && count == optmax) break;
				count++;
			}
			return s.ToString();
		}
		
		// #############################################################################
		string GetUnicodeString(ref int offset, byte[] rec, int optmax) {
			// null-terminated Unicode string
			StringBuilder s = new StringBuilder();
			// Two-byte form of GetByteString: each unit is read by ShortField, offset advances by
			// 2 per unit, and a zero unit ends the string.
			int count = 1;
			while (true) {
				ShortField sf = new ShortField(offset, rec);
				char c = (char)sf.Value;
				offset += 2;
				if (c == 0) break;
				s.Append(c);
				if (optmax > 0 && count == optmax) break;
				count++;
			}
			return s.ToString();
		}

		// #############################################################################
		string GetBIFF8UnicodeString(ref byte[] rec, ref short reclen, int offset, Stream stream, ref int nextoffset) {
			// Reads a BIFF8 string whose header sits at offset in rec: a two-byte char count, a
			// flag byte and optional size fields. It returns the text and sets nextoffset to the
			// byte after the whole string, following CONTINUE records when the string spills over;
			// rec and reclen are replaced by the continuation so the caller keeps reading from the
			// new buffer. A record that is not CONTINUE where one is needed throws.
			if (offset > reclen) {
				// need to get next record
				ShortField sf = new ShortField(0);
				sf.readFromStream(stream);
				short record = sf.Value;
				if (record != 0x3C) { // CONTINUE
					throw new Exception("GetBIFF8UnicodeString: not CONTINUE");
				}
				sf.readFromStream(stream);
				short nextreclen = sf.Value;
				// The buffer grows when the continuation body does not fit; the body is read into
				// rec from index 4.
				if (nextreclen + 4 > rec.Length) {
					rec = new byte[nextreclen + 4];
				}
				stream.Read(rec, 4, nextreclen);
				// Both offsets are rebased by the old record length so they point into the
				// continuation.
				offset -= reclen;
				nextoffset -= reclen;
				reclen = nextreclen;
			}

			// uni string
			ShortField unilenflag = new ShortField(offset, rec);
			short len = unilenflag.Value;
			// Flag value 0x1 selects two-byte chars; 0x4 and 0x8 add size fields after the flag
			// and data after the text, which shift where the text starts (tcp) and where the
			// string ends (nextoffset).
			byte flag = rec[offset + 2];
			int tcp = offset + 3;
			nextoffset = offset + 3;
			// Example: offset 10, 5 chars, flag 0 gives text at 13 to 17 and nextoffset 18; with
			// flag 0x1 the text takes 10 bytes and nextoffset is 23.
			if ((flag & 0x1) == 0x1) nextoffset += len * 2;
			else nextoffset += len;
			if (len < 0) throw new Exception("GetBIFF8UnicodeString: len less than zero");
			if ((flag & 0x4) == 0x4) {
				// With both 0x4 and 0x8, a two-byte count at offset+3, scaled by 4 for Version 8
				// and by 2 otherwise, and a four-byte size at offset+5 follow, so the text starts
				// at offset+9.
				if ((flag & 0x8) == 0x8) {
					unilenflag = new ShortField(offset + 3, rec);
					int extb = unilenflag.Value;
					if (Version == 8) extb *= 4; else extb *= 2;
					IntegerField intf = new IntegerField(offset + 5, rec);
					nextoffset += (6 + intf.get() + extb);
					tcp += 6;
				} else {
					// 0x4 alone: the four-byte size at offset+3 is skipped after the text, which
					// starts at offset+7.
					IntegerField intf = new IntegerField(offset + 3, rec);
					nextoffset += (4 + intf.get());
					tcp += 4;
				}
			} else if ((flag & 0x8) == 0x8) {
				// 0x8 alone: the two-byte count at offset+3 adds 4 bytes per count after the text,
				// which starts at offset+5.
				unilenflag = new ShortField(offset + 3, rec);
				nextoffset += 2 + 4 * unilenflag.Value;
				tcp += 2;
			}

			StringBuilder utext = new StringBuilder(len);
			for (short j = 0; j < len; j++) {
				char c;
				bool changerec = false;
				if ((flag & 0x1) == 0x1) {
					ShortField sf = new ShortField(tcp + j * 2, rec);
					c = (char)sf.Value;
					// The record boundary is detected on the char just read; that char is still
					// appended below after the next record is loaded.
					changerec = (tcp + j * 2 - 2) == reclen;
				} else {
					c = (char)rec[tcp + j];
					changerec = (tcp  + j - 3) == reclen;
				}
				if (changerec) {
					// need to get next record
					ShortField sf = new ShortField(0);
					sf.readFromStream(stream);
					short record = sf.Value;
					if (record != 0x3C) { // CONTINUE
						// The id of a following non-CONTINUE record is kept for the caller; this
						// is only accepted when the boundary falls on the last char.
						GotNextRec = true;
						NextRecNum = record;
						if (j != len - 1) {
							throw new Exception("Unexpectedly not CONTINUE");
						}
					} else {
						sf.readFromStream(stream);
						short nextreclen = sf.Value;
						if (nextreclen + 4 > rec.Length) {
							rec = new byte[nextreclen + 4];
						}
						stream.Read(rec, 4, nextreclen);
						// A continuation starts with its own flag byte, so the rest of the string
						// may switch between one- and two-byte chars; only the 0x1 bit is updated.
						int newflag = rec[4];
						if (newflag == 0) {
							flag &= 0xFE; 
						} else {
							flag |= (byte)0x01;
						}
						// The remaining chars are read from index 5 of the new body; len shrinks
						// by the chars already taken and j restarts at 0 after the loop increment.
						tcp = 5 ;
						len -= (short)(j + 1);
						j = -1;
						// nextoffset is rebased by the old length less the new flag byte, and one
						// more byte comes off when no chars remain.
						nextoffset -= (reclen - 1);
						reclen = nextreclen;
						if (j == len - 1) nextoffset--;
					}
				}
				utext.Append(c);
			}
			return utext.ToString();
		}


		// #############################################################################
		string GetShortUnicodeString(byte[] rec, int offset) {
			// Reads a string with a one-byte char count and a flag byte; a flag of exactly 1 means
			// two-byte chars, anything else one-byte chars. It never crosses into a CONTINUE
			// record.
			char c;
			short len = rec[offset];
			byte flag = rec[offset + 1];
			int utf = offset + 2;
			StringBuilder utext = new StringBuilder(len);
			for (short j = 0; j < len; j++) {
				if (flag == (byte)0x01) {
					ShortField sf = new ShortField(utf + j * 2, rec);
					c = (char)sf.Value;
				} else {
					c = (char)rec[utf + j];
				}

				utext.Append(c);
			}
			return utext.ToString();
		}

		// #############################################################################
		void OutputRKRec(int row, int col, int ixfe, byte[] rkrec) {

			// a RK number is encoded into four bytes
			// fundamentally, we have two types of number: integers and double
			// the double gets the easy treatment
			// but integers only have 30 bits to define the number and need
			// two flags to indicate if the number is multiplied by 100
			// and if it is actually a float
			int RKType = rkrec[0] & 0x03;
			// Of the two low bits, the one worth 2 marks a 30-bit integer and the one worth 1 a
			// value to divide by 100. They are cleared in place, in the caller's array, before
			// decoding.
			rkrec[0] &= 0xFC;
			double num;
			byte[] tbuf;
			// Float form: the four bytes become the high half of a double whose low half is zero,
			// so bytes 00 00 F0 3F give 1.0.
			if ((RKType & 0x2) == 0) {
				// not an integer
				tbuf = new byte[8];
				Array.Copy(rkrec, 0, tbuf, 4, 4);
				num = LittleEndian.getDouble(tbuf);
			} else {
				// Integer form: the arithmetic shift keeps the sign; 0x193 clears to 0x190, shifts
				// to 100 and, with the 1 bit set, divides to 1.0.
				num = LittleEndian.getInt(rkrec, 0) >> 2 ;
			}
			if ((RKType & 1) == 1) {
				num /= 100.0;
			}

			OutputNumber(row, col, ixfe, num);
		}
		
		// #############################################################################
		void OutputNUMBERRec(int row, int col, int ixfe, byte[] numrec) {
			// Bytes 6 and 7 both 0xFF mark an 8-byte value that is not a double; only when byte 0
			// is 1 is anything output, a boolean that is true when byte 2 is 1. Every other such
			// value produces no text.
			if ((numrec[6] == 0xFF && numrec[7] == 0xFF)) {
				if (numrec[0] == 1) {
					bool BoolValue = (numrec[2] == 1);
					OutputBool(row, col, ixfe, BoolValue);
				}
				return;
			}
			
			// this record may not be a number after all, it may just
			// be the cached value of a formula
			
			double num = LittleEndian.getDouble(numrec, 0) ;

			OutputNumber(row, col, ixfe, num);
		}
		
		// #############################################################################
		void OutputNumber(int row, int col, int ixfe, double num) {
			// A number goes through the format path with no text, so the format alone decides its
			// rendering.
			FormattedOutput(row, col, ixfe, num, null);
		}
		
		// #############################################################################
		void OutputBool(int row, int col, int ixfe, bool BoolValue) {
			// A boolean is passed as the text True or False with 0.0 as its number; a General or
			// empty format prints that text as it is.
			FormattedOutput(row, col, ixfe, 0.0, BoolValue.ToString());
		}
		
		// #############################################################################
		void FormattedOutput(int row, int col, int ixfe, double num, string str) {

			// Resolves the effective XF for a cell, then its format string, and hands both to
			// FormattedOutput2. A missing row or column default counts as XF 15, and row or column
			// -1 skips that lookup.
			int rowixfe = -1;
			if (row != -1) {
				object xob = Rows[row];
				if (xob != null)  {
					rowixfe = (int)xob; 
				}
			}

			if (rowixfe == -1) {
				rowixfe = 15;
			}
			
			// Columns is an int array, so xob is never null here; it is the stored -1 that maps to
			// XF 15.
			int colixfe = -1;
			if (col != -1) {
				object xob = Columns[col];
				if (xob != null)  {
					colixfe = (int)xob; 
				}
			}
			if (colixfe == -1) {
				colixfe = 15;
			}

			// -2 on either the row or the column suppresses the cell entirely.
			if (rowixfe == -2 || colixfe == -2) {
				return ;
			}

			// A cell with XF 15 or none inherits the row's XF if that is not 15, else the
			// column's: with row XF 20 and column XF 21 the cell uses 20.
			if (ixfe == 15 || ixfe == -1) {
				if (rowixfe != 15) {
					ixfe = rowixfe ;
				} else if (colixfe != 15) {
					ixfe = colixfe; 
				}
			}


			int FormatIndex = 0;
			object o = XFs[ixfe];
			if (o != null) {
				FormatIndex = (int)o ;
			}
			
			// Formats 14 and 22 are built in, so when no string is stored for them they get
			// markers that FormattedOutput2 maps to culture date patterns.
			string Format = Formats[FormatIndex] as string;
			
			if (Format == null) {
				if (FormatIndex == 14) {
					Format = "***14";
				} else if (FormatIndex == 22) {
					Format = "***22";
				}
			}
			
			FormattedOutput2(str, Format, num);
		}


		/// <summary>
		/// Renders one value with a resolved format string and sends it to OutputString. str is the
		/// cell's text, or null for a number, and num is also read as a serial day count for date
		/// parts.
		/// </summary>
		void FormattedOutput2(string str, string Format, double num) {

			string v = null;
			DateTime dt = DateTime.MinValue;
				
			try {
				// num is days from BaseDate, times ticks per day (10 million per second times
				// 86400): 1.5 gives BaseDate plus one day and twelve hours. A value outside the
				// DateTime range leaves dt at MinValue.
				dt = new DateTime(BaseDate.Ticks + (long)(num * 10.0 * 1000.0 * 1000.0 * 60.0 * 60.0 * 24.0));
			} catch (Exception e) {
				// ignore invalid dates
			}

			// General or no format prints text as it is and numbers through AsGeneral.
			if (Format == null || Format.Length == 0 || Format == "General") {
				if (str != null) {
					v = str;
				} else {
					v = AsGeneral(num);
				}
			} else if (Format == "***14") {
				v = dt.ToString(DateTimeFormat.ShortDatePattern);
			} else if (Format == "***22") {
				v = dt.ToString(DateTimeFormat.ShortDatePattern + " " + DateTimeFormat.ShortTimePattern);
			} else {
				// A custom format is split into sections; text uses section 3, which may be null
				// and then falls back to the plain text below.
				string[] sections = GetSections(Format);

				Format = sections[3];						
				if (str == null) {
					// Numbers pick section 0, 1 or 2 by sign: format 0.00;(0.00) with -2.5 uses
					// section 1 and gives (2.50).
					if (num > 0) {
						Format = sections[0];
					} else if (num < 0) {
						Format = sections[1];
					} else {
						Format = sections[2];
					}

					// A missing section falls back to section 0, with a minus sign prefixed for
					// negatives because FormatCell drops the sign: format 0.00 with -2.5 gives
					// -2.50.
					if (Format == null) {
						Format = sections[0];
						if (num < 0) {
							Format = "-" + Format;
						}
					}
				}
				v = FormatCell(Format, str, num, dt);
			}


			// A null from FormatCell falls back to the raw text, then to the General rendering.
			if (v != null) {
				OutputString(v);
			} else if (str != null) {
				OutputString(str);
			} else {
				OutputString(AsGeneral(num));
			}
		}
		
		// #############################################################################
		string[] GetSections(string Format) {
			// Splits a format at semicolons that are neither quoted nor escaped into up to four
			// sections; anything after a fourth semicolon is dropped.
			string[] S = new string[4];

			// support up to four sections
			int sectionno = 0;

			StringBuilder buf = new StringBuilder();
			bool InQuote = false;
			bool doEscape = false;
			foreach (char ch in Format) {
				if (!InQuote && !doEscape ) {
					if ( ch == ';') {
						S[sectionno] = buf.ToString();
						buf.Length = 0;
						if ( ++sectionno == 4) return S;
						continue;
					}
					
					// An @ moves the current section to slot 3, so the text format is always found
					// there: 0;@ gives S[0] = 0 and S[3] = @, with slots 1 and 2 null.
					if ( ch == '@') {
						// the section with a @ sign is the text section
						sectionno = 3;
					}
				}
				
				// Quotes and backslashes stay in the section text for FormatCell to interpret.
				if (ch == '"') InQuote = !InQuote;
				buf.Append(ch);

				// A backslash protects only the character right after it.
				doEscape = (ch == '\\');
			}
			// The last section has no closing semicolon and is stored here; a format with no
			// semicolon fills only S[0], or S[3] if it contains @.
			S[sectionno] = buf.ToString();
			return S;

		}

		// #############################################################################
		string FormatCell(string Format, string str, double num, DateTime dt) {
			// Interprets one format section for a number, a text value (@) and a date (dt). It
			// runs the format twice: the first pass counts digit placeholders, decimals, fraction
			// and exponent parts, scaling commas and percent, and its output is thrown away; the
			// second renders with those counts. Any exception, such as an unsupported date
			// specifier or a bad locale id, ends the method with the text built so far.
			StringBuilder v = new StringBuilder();
			
			try {
				DateTimeFormatInfo DateTimeFormat = this.DateTimeFormat;
				
				if (Format == null) return null;
				
				
				// convert a negative number to a positive because the
				// format string gives us the proper sign and if we leave
				// it negative, .NET will try to output a sign itself
				// and that will mix things up
				if (num < 0) num = -num;
				
				// ScalingCount counts commas that divide by 1000; IsScientific and
				// ScientificExponentCount describe an E+ exponent.
				int ScalingCount = 0;
				bool IsPercent = false;
				bool IsScientific = false;
				int ScientificExponentCount = 0;

				// mark is the index, among the integer placeholders, of the first 0; the number is
				// padded with leading zeros to the placeholders from there on.
				int mark = -1;

				// PlaceChars and DecimalPlaces count integer and decimal placeholders found in the
				// first pass.
				int PlaceChars = 0;
				int DecimalPlaces = 0;
				bool UseThousandsComma = false;

				// A fraction's denominator is either fixed by digits after the slash or chosen by
				// BestFraction up to 10 to the power InFractionDenomPos, minus 1.
				bool UseFraction = false;
				string FractionOut = "";
				int InFractionDenomPos = 0;
			
				int FractionDenominator = 0;
				int FractionDenominatorMax = 0;

				string RawNumber;
				// gotAMPM lives outside the pass loop, so an AM/PM found after the hours in the
				// first pass still makes the second pass print 12-hour hours.
				bool gotAMPM = false;

				// might have to process number twice in case of fractions
				// and/or fractions and numbers together
				for (int iter = 0; iter < 2; iter++) {
					// RawNumber is the number rounded to the counted decimals and UsedDigitsPre
					// its integer digit count. Format 000 with 7: pass one finds three
					// placeholders with mark 0, so RawNumber becomes 007 and UsedDigitsPre 3.
					RawNumber = num.ToString("f" + DecimalPlaces);
					int UsedDigitsPre = RawNumber.Length;
					if (DecimalPlaces > 0) {
						UsedDigitsPre -= (DecimalPlaces + 1);
					}
					if (mark != -1 && UsedDigitsPre < (PlaceChars - mark)) {
						int i = PlaceChars - mark - UsedDigitsPre ;
						for (int k = 0; k < i; k++) {
							RawNumber = "0" + RawNumber ;
						}
						UsedDigitsPre += i;
					}


					// With a fraction, RawNumber keeps only the integer part and the rest becomes
					// FractionOut; with no integer placeholders the whole number is the fraction,
					// so ?/8 with 1.375 gives 11/8.
					if (UseFraction) {
						int Numerator = 0;
						RawNumber = Math.Floor(num).ToString("f" + DecimalPlaces);
						double dfraction = num - Math.Floor(num);
						if (PlaceChars == 0) {
							dfraction = num;
							UsedDigitsPre = 0;
						}
						if (FractionDenominator > 0) {
							dfraction *= FractionDenominator;
							Numerator = (int)Math.Round(dfraction);
						} else {
							FractionDenominatorMax = ((int)Math.Pow(10, InFractionDenomPos )) - 1;
							Numerator = BestFraction(dfraction, FractionDenominatorMax, ref FractionDenominator);
						}
						FractionOut = Numerator.ToString() + '/' + FractionDenominator.ToString();
					}

					bool InFractionDenominator = false;
					bool gotPeriod = false;
					bool IsBackSlash = false;
					int PlacesConsumed = 0;
					int DigitsOutput = 0;
					
					int DigitPos = 0;
					bool InScientificExponent = false;
					v.Length = 0;
					bool InQuote = false;
					bool GotUnderscore = false;
					bool GotAsterisk = false;
					bool InBrackets = false;
					StringBuilder BracketKeyword = new StringBuilder();


					// A run of one date/time letter is collected here and converted by
					// OutputSpecifier when a different character or the end arrives, so yyyy-mm is
					// two runs.
					char lcSpecifierChar = '\x0000';
					int lcSpecifierCount = 0;

					for (int fc = 0; fc < Format.Length; fc++) {
						char ch = Format[fc];
						// Digits right after a fraction slash build a fixed denominator; any other
						// character ends it and is then handled normally.
						if (InFractionDenominator) {
							if (ch >= '0' && ch <= '9') {
								FractionDenominator = (10 * FractionDenominator) + (ch - '0');
								continue;
							} else {
								InFractionDenominator = false;
							}
							
						}
						// 0s right after E+ count exponent digits.
						if (InScientificExponent) {
							if (ch == '0') {
								ScientificExponentCount++;
								continue;
							} else {
								InScientificExponent = false;
							}
						}


						// A pending run is converted before the current character is handled, and
						// that character may start the next run.
						if (lcSpecifierCount > 0) {
							if (ch == lcSpecifierChar) {
								lcSpecifierCount++;
								continue;
							} else {
								v.Append(OutputSpecifier(lcSpecifierChar, lcSpecifierCount, gotAMPM, dt, DateTimeFormat, Format, fc));
								lcSpecifierCount = 0;
							}
						}

						// An underscore turns the following character into one space; an asterisk
						// prints the following character twice.
						if (GotUnderscore) {
							v.Append(" ");
							GotUnderscore = false;
							continue;
						} else if (GotAsterisk) {
							v.Append(ch);
							v.Append(ch);
							GotAsterisk = false;
							continue;
						}

						// Bracket contents are collected up to ]: [h], [mm] and [ss] print elapsed
						// whole hours, minutes or seconds, [$...] sets a currency symbol and
						// locale, and anything else prints nothing.
						if (InBrackets) {
							if (ch == ']') {
								InBrackets = false;
								string k = BracketKeyword.ToString();
								if (k == "h") {
									// Elapsed time uses num, not dt: 1.5 days under [h] prints 36.
									double hrs = num * 24.0;
									int ihrs = (int)Math.Floor(hrs);
									v.Append(ihrs);
								} else if (k == "mm") {
									double mins = num * 24.0 * 60.0;
									int imins = (int)Math.Floor(mins);
									v.Append(imins);
								} else if (k == "ss") {
									double secs = num * 24.0 * 60.0 * 60.0;
									int isecs = (int)Math.Floor(secs);
									v.Append(isecs);
								} else if (BracketKeyword.Length > 2 && BracketKeyword[0] == '$') {
									// following specifies a currency
									// optional actual symbol, then - then culture
									int k2 = 1;
									// A character before the hyphen is printed as the currency
									// symbol; after the hyphen comes a hex locale id.
									char acursy = BracketKeyword[1];
									if (acursy != '-') {
										v.Append(acursy);
										k2 = 2;
									}
									if (BracketKeyword[k2] == '-') {
										k2++;
										string hexstr = BracketKeyword.ToString(k2, BracketKeyword.Length - k2);
										int len = hexstr.Length;
										// Only the last four hex digits are kept, and 407 parses
										// to 1031; the culture found replaces DateTimeFormat for
										// the rest of this call only, and an unknown id keeps the
										// old one.
										if (len > 4) {
											hexstr = hexstr.Substring(len - 4, 4);
										}
										int cidOverride = Int32.Parse(hexstr, System.Globalization.NumberStyles.AllowHexSpecifier);
										try {
											System.Globalization.CultureInfo localeInfo = new System.Globalization.CultureInfo(cidOverride);
											DateTimeFormat = localeInfo.DateTimeFormat;
										} catch (Exception e) {
											// bad locale
										}
									}
								}
							} else {
								BracketKeyword.Append(ch);
							}
							continue;
						}

						// A backslash prints the next character as it is; quoted text is printed
						// without its quotes.
						if (IsBackSlash) {
							v.Append(ch);
							IsBackSlash = false;
							continue;
						}

						if (ch == '"') {
							InQuote = !InQuote;
							continue;
						}
						if (InQuote) {
							v.Append(ch);
							continue;
						}

						if (ch == '\\') {
							IsBackSlash = true;
							continue;
						}

						if (ch == '[') {
							InBrackets = true;
							BracketKeyword.Length = 0;
							continue;
						}

						// @ inserts the cell's text.
						if (ch == '@') {
							v.Append(str);
							continue;
						}

						if (ch == '_') {
							GotUnderscore = true;
							continue;
						}
						if (ch == '*') {
							GotAsterisk = true;
							continue;
						}

						// Placeholders #, 0 and ? are counted in the first pass and rendered in
						// the second. Once the integer digits are used up, a fraction prints
						// FractionOut and stops, and scientific notation prints the whole number
						// at the first placeholder and stops.
						if (ch == '#') {
							if (iter == 0) {
								if (gotPeriod) {
									DecimalPlaces ++;
								} else {
									PlaceChars ++;
								}
							} else {
								// The break skips everything after the fraction, including the
								// denominator placeholders.
								if (UseFraction &&  ( DigitPos >= UsedDigitsPre)) {
									v.Append(FractionOut);
									break;  // digits past decimal will be all zeroes
								}
								if (IsScientific) {
									v.Append(AsScientific(num, PlaceChars, DecimalPlaces, ScientificExponentCount));
									break;
								}
								// OutputDigit receives the actual integer digit count and then the
								// placeholder count, in that order.
								v.Append(OutputDigit(ch, RawNumber, UseThousandsComma, gotPeriod, ref PlacesConsumed, ref DigitsOutput, ref DigitPos, UsedDigitsPre, PlaceChars, DecimalPlaces));
							}
							continue;
						}

						if (ch == '0') {
							if (iter == 0) {
								if (gotPeriod) {
									DecimalPlaces ++;
								} else {
									// Records the position of the first 0 among integer
									// placeholders for zero padding.
									if (mark == -1) mark = PlaceChars;
									PlaceChars++;
								}
					
							} else {
								if (UseFraction &&  (DigitPos >= UsedDigitsPre)) {
									v.Append(FractionOut);
									break;  // digits past decimal will be all zeroes
								}
								if (IsScientific) {
									v.Append(AsScientific(num, PlaceChars, DecimalPlaces, ScientificExponentCount));
									break;
								}
								v.Append(OutputDigit(ch, RawNumber, UseThousandsComma, gotPeriod, ref PlacesConsumed, ref DigitsOutput, ref DigitPos, UsedDigitsPre, PlaceChars, DecimalPlaces));
							}
							continue;
						}

						if (ch == '?') {
							if (iter == 0) {
								// A ? after the fraction slash counts denominator digits; ??/??
								// allows denominators up to 99.
								if (UseFraction) {
									InFractionDenomPos++;
								} else if (gotPeriod) {
									DecimalPlaces ++;
								} else {
									PlaceChars++;
								}
					
							} else {
								if (UseFraction &&  ( DigitPos >= UsedDigitsPre)) {
									v.Append(FractionOut);
									break;  // digits past decimal will be all zeroes
								}
								if (IsScientific) {
									v.Append(AsScientific(num, PlaceChars, DecimalPlaces, ScientificExponentCount));
									break;
								}
								v.Append(OutputDigit(ch, RawNumber, UseThousandsComma, gotPeriod, ref PlacesConsumed, ref DigitsOutput, ref DigitPos, UsedDigitsPre, PlaceChars, DecimalPlaces));
							}
							continue;
						}

						// The decimal point is printed from the format, not taken from RawNumber,
						// and switches counting to decimal places.
						if (ch == '.') {
							gotPeriod = true;
							v.Append('.');
							continue;
						}

						// A comma at the end of the format or before another comma scales by 1000,
						// so 0,, with 5000000 prints 5; the first other comma turns on grouping,
						// and in the second pass commas print only once a digit has been output.
						if (ch == ',') {
							if (!UseThousandsComma) {
								if (((fc + 1) == Format.Length) || (Format[fc + 1] == ',')) {
									ScalingCount ++;
								} else {
									UseThousandsComma = true;
								}
							} else if (DigitsOutput > 0) {
								v.Append(',');
							}
							continue;
						}

						// The percent sign multiplies by 100 after the first pass: 0% with 0.25
						// prints 25%.
						if (ch == '%') {
							IsPercent = true;
							v.Append('%');
							continue;
						}

						// A slash between a ? and a ? or digit starts a fraction; the placeholders
						// just before it are numerator positions and are taken back out of
						// PlaceChars.
						if (ch == '/') {
							if (iter == 0) {
								// I'm not starting with '/'
								// and I'm not ending with it
								if (fc > 0 && fc < (Format.Length - 1)) {
									// prev is question mark and next is question mark or digit
									char nextchar = Format[fc+1];
									if (Format[fc-1] == '?') {
										if (nextchar == '?' || (nextchar >= '0' && nextchar <= '9')) {
											if (nextchar != '?') {
												InFractionDenominator = true;
											}
											// look backwards for place characters and remove them
											for (int k = fc - 1; k >= 0; k--) {
												char z = Format[k];
												if (z != '?' && z != '#' && z != '0') break;
												PlaceChars--;
											}
											// With # ?/? and 1.25, PlaceChars drops to 1, the
											// denominator limit becomes 9, BestFraction picks 1/4
											// and the output is 1 1/4.
											UseFraction = true;
											InFractionDenomPos = 0;
										}
									}
								}
							}
							v.Append('/');
							

							continue;
						}

						// E or e counts only when followed by +; the + is consumed, and an E
						// without it prints nothing.
						if (ch == 'e' || ch == 'E') {
							// scientifec format requires + following
							if (fc < (Format.Length - 1) && Format[fc + 1] == '+') {
								fc++;
								IsScientific = true;
								InScientificExponent = true;
							}
							continue;
						}

						// m, d, y, H, h and s each start or extend a date/time run.
						if (ch == 'm' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						if (ch == 'd' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						if (ch == 'y' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						if (ch == 'H' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						if (ch == 'h' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						if (ch == 's' ) {
							lcSpecifierChar = ch;
							lcSpecifierCount++;
							continue;
						}
						// AM/PM and A/P are printed at once from dt and set gotAMPM; fc skips the
						// rest of the marker.
						if (ch == 'A' && (Format.Substring(fc).StartsWith("AM/PM"))) { 
							gotAMPM = true;
							v.Append(OutputSpecifier('A', 0, gotAMPM, dt, DateTimeFormat, Format, fc));
							fc += 4;
							continue;
						}
						if (ch == 'A' && (Format.Substring(fc).StartsWith("A/P"))) { 
							gotAMPM = true;
							v.Append(OutputSpecifier('P', 0, gotAMPM, dt, DateTimeFormat, Format, fc));
							fc += 2;
							continue;
						}
						

						// Any other character is printed literally.
						v.Append(ch);
					}
					// Scaling and percent change num after each pass, so the second pass renders
					// the scaled value: 0.0, with 12345 prints 12.3. A date/time run still open at
					// the end is flushed only when neither applies.
					if (ScalingCount > 0 || IsPercent) {
						for (int i = 0; i < ScalingCount; i++) {
							num /= 1000;
						}
						if (IsPercent) {
							num *= 100.0;
						}
					} else {
						// output a date/time specifier still pending at the end of the format
						if (lcSpecifierCount > 0) {
							v.Append(OutputSpecifier(lcSpecifierChar, lcSpecifierCount, gotAMPM, dt,    
							                         DateTimeFormat, Format, Format.Length));
						}
					}
				}
			} catch (Exception) {
			}
			return v.ToString();
		}

		// #############################################################################
		string OutputSpecifier(char SpecifierChar, int SpecifierCount, 
		                       bool gotAMPM, DateTime dt, DateTimeFormatInfo dtfi, 
		                       string Format, int chi) {

			// Converts a run of one date/time letter with .NET custom format strings; a single
			// letter takes the % prefix because .NET reads a lone letter as a standard format. An
			// m run of one or two is minutes when the nearest letter before it outside quotes is h
			// or H, or the next letter after it is s: h:mm gives minutes, mm/dd a month.
			if (SpecifierChar == 'm' && SpecifierCount <= 2) {
				bool isMinutes = false;
				bool InQuote = false;
				// chi is the index just after the run, so the backward scan starts before the
				// run's first character.
				for (int xchk = chi - SpecifierCount - 1; xchk >= 0; xchk--) {
					char k = Format[xchk];
					if (k == '"') {
						InQuote = !InQuote;
					}
					if (InQuote || !Char.IsLetter(k)) continue;
					
					if (k != 'h' && k != 'H') break;
					isMinutes = true;
					break;
				}
				for (int xchk = chi; xchk < Format.Length; xchk++) {
					char k = Format[xchk];
					if (!Char.IsLetter(k)) continue;
					
					if (k != 's') break;
					isMinutes = true;
					break;
				}
				
				if (isMinutes) SpecifierChar = 'M';
			}

			switch (SpecifierChar) {
				case 'm':
					// Five m's give the first letter of the abbreviated month name.
					if (SpecifierCount == 1) {
						return dt.ToString("%M", dtfi);
					} else if (SpecifierCount == 2) {
						return dt.ToString("MM", dtfi);
					} else if (SpecifierCount == 3) {
						return dt.ToString("MMM", dtfi);
					} else if (SpecifierCount == 4) {
						return dt.ToString("MMMM", dtfi);
					} else if (SpecifierCount == 5) {
						return dt.ToString("MMM", dtfi).Substring(0, 1);
					} 
					break;
				case 'd':
					if (SpecifierCount == 1) {
						return dt.ToString("%d", dtfi);
					} else if (SpecifierCount == 2) {
						return dt.ToString("dd", dtfi);
					} else if (SpecifierCount == 3) {
						return dt.ToString("ddd", dtfi);
					} else if (SpecifierCount == 4) {
						return dt.ToString("dddd", dtfi);
					}
					break;
				// Only two- or four-letter years are supported; this and every other unsupported
				// count falls to the exception at the end.
				case 'y':
					if (SpecifierCount == 2) {
						return dt.ToString("yy", dtfi);
					} else if (SpecifierCount == 4) {
						return dt.ToString("yyyy", dtfi);
					}
					break;
				case 'H':
					if (SpecifierCount == 1) {
						return dt.ToString("%H", dtfi);
					} 
					break;
				case 'h':
					if (SpecifierCount == 1) {
						// h uses the 12-hour clock only once an AM/PM marker has been seen,
						// otherwise the 24-hour clock.
						if (gotAMPM) {
							return dt.ToString("%h", dtfi);
						}

						// HH is 0-23 and hh is 1-12
						return dt.ToString("%H", dtfi);
					} else if (SpecifierCount == 2) {
						if (gotAMPM) {
							return dt.ToString("hh", dtfi);
						}
						return dt.ToString("HH", dtfi);
					}
					break;
				case 'M':
					if (SpecifierCount == 1) {
						return dt.ToString("%m", dtfi);
					} else if (SpecifierCount == 2) {
						return dt.ToString("mm", dtfi);
					}
					break;
				case 's':
					if (SpecifierCount == 1) {
						return dt.ToString("%s", dtfi);
					} else if (SpecifierCount == 2) {
						return dt.ToString("ss", dtfi);
					}
					break;
				// A gives the full AM/PM designator and P its first character.
				case 'A':
					return dt.ToString("tt", dtfi);
				case 'P':
					return dt.ToString("%t", dtfi);
			}
			// Throwing here ends FormatCell, which returns what it had built so far.
			throw new Exception("OutputSpecifier: " + SpecifierChar + " " + SpecifierCount);
		}

		// #############################################################################
		string OutputDigit(char ch, string RawNumber, bool UseThousandsComma, 
		                   bool GotPeriod, ref int PlacesConsumed, 
		                   ref int DigitsOutput, ref int DigitPos, int SignificantDigits, 
		                   int UsedDigitsPre, int UsedDigitsPost) {
			
			// since we use the designator's rather than the actual positions
			// things are a little more complicated
			if (PlacesConsumed == 0) {
				
				// Renders one placeholder. Here SignificantDigits is the count of integer digits
				// in RawNumber and UsedDigitsPre the count of integer placeholders;
				// PlacesConsumed, DigitPos and DigitsOutput carry state between calls within one
				// rendering. With more digits than placeholders the first placeholder prints the
				// extra digits plus one: 12345 under #,##0 prints 12 here, the format's comma
				// follows, and the other placeholders print 345.
				if (SignificantDigits > UsedDigitsPre) {
					PlacesConsumed = SignificantDigits - UsedDigitsPre + 1;
					DigitPos = PlacesConsumed;
					string rightmost = RawNumber.Substring(0, PlacesConsumed);
					if (UseThousandsComma) {
						
						// Grouping inside that first chunk: 1234567 with four placeholders gives
						// the chunk 1234, ngroups 2 and mod 1, so 1,234, and the format's own
						// comma adds the next one.
						int ngroups = (SignificantDigits - 1) / 3;
						int mod = SignificantDigits - (ngroups * 3);
						for (int k = 0; k < ngroups; k++) {
							if (mod >= rightmost.Length) break;
							rightmost = rightmost.Substring(0, mod) + ',' + rightmost.Substring(mod);
							mod+=4;
						}
						
					}
					
					DigitsOutput = rightmost.Length;
					return rightmost;
				} 
				
				// With as many digits as placeholders the first digit prints, except that a lone 0
				// under # prints nothing, so 0 under # is empty.
				PlacesConsumed = 1;
				if (SignificantDigits == UsedDigitsPre) {
					DigitPos = 1;
					if (SignificantDigits == 1 && RawNumber[0] == '0') {
						if (ch == '#') {
							return null;
						}
					}
					DigitsOutput = 1;
					return RawNumber.Substring(0, PlacesConsumed);
				} else {
					// With fewer digits than placeholders the first placeholder has no digit: 0
					// prints 0, ? a space and # nothing, and DigitPos stays 0.
					if (ch == '0') {
						DigitsOutput = 1;
						return "0";
					} else if (ch == '?') {
						DigitsOutput = 1;
						return " ";
					}
					return null;
				}	
			}
			
			PlacesConsumed++;
			// Leading placeholders without a digit keep padding the same way until as many remain
			// as there are digits.
			if (DigitPos == 0 && PlacesConsumed <= (UsedDigitsPre - SignificantDigits)) {
				if (ch == '0') {
					DigitsOutput ++;
					return "0";
				} else if (ch == '?') {
					DigitsOutput ++;
					return " ";
				}
				return null;
			}
			
			
			// Reaching the integer digit count means RawNumber's decimal separator is next, so it
			// is skipped.
			if (DigitPos == SignificantDigits) {
				DigitPos++;  // get past decimal position
			}
			
			// Past the separator, when the remaining digits are all 0 a # prints nothing and a ? a
			// space: 5.5 under #.## prints 5.5, not 5.50.
			if (DigitPos > SignificantDigits) {
				// past the last significant digit
				bool AllZero = true;
				for (int g = DigitPos; g < RawNumber.Length; g++) {
					if (RawNumber[g] != '0') {
						AllZero = false;
						break;
					}
				}
				if (AllZero) {
					if (ch == '#') {
						return null;
					} else if (ch == '?') {
						DigitsOutput ++;
						return " ";
					}
				}	
			}
			
			// Otherwise the next character of RawNumber is printed.
			DigitsOutput ++;
			string rets = RawNumber.Substring(DigitPos++, 1);
			return rets;
		}

		// #############################################################################
		int BestFraction(double dfraction, int FractionDenominatorMax, ref int FractionDenominator) {

			// we use this algorithm to determining fractions in format
			// strings only
			int BestNumerator = 0;
			// Tries denominators 2 to FractionDenominatorMax, keeping the first one with a
			// strictly smaller error; returns the numerator and sets FractionDenominator. For 0.25
			// with limit 9, 1/4 is exact and the later tie 2/8 does not replace it. With a limit
			// below 2 nothing is tried, the numerator is 0 and the denominator is left as it was.
			double BestFraction = 1.0;
			for (int i = 2; i <= FractionDenominatorMax; i++) {
				double trial = dfraction * i;
				double trialr = Math.Round(trial);
				double v = trialr / i;
				double diff = Math.Abs(dfraction - v);
				if (diff < BestFraction) {
					BestFraction = diff;
					BestNumerator = (int)trialr;
					FractionDenominator = i;
				}
			}
			return BestNumerator;
		}

		// #############################################################################
		string AsScientific(double num, int UsedDigitsPre, int UsedDigitsPost, int ScientificExponentCount) {
			
			// Returns null when the format gave no exponent digits, which appends nothing.
			if (ScientificExponentCount <= 0) return null;

			// The mantissa gets as many decimals as the format has decimal placeholders; .NET
			// writes at least three exponent digits.
			string v = num.ToString("E" + UsedDigitsPost);

			
			int el = v.IndexOf("E");
			int ELTP = v.Length - el - 2;
			// The exponent is padded with zeros or stripped of leading zeros to the format's digit
			// count: 12345 under 0.00E+00 goes from 1.23E+004 to 1.23E+04.
			if (ELTP < ScientificExponentCount) {
				string Z = String.Empty.PadLeft(ScientificExponentCount - ELTP, '0');
				v = v.Substring(0, el + 2) + Z + v.Substring(el + 2);
			} else {
				// k stays 0 while ELTP falls by one per removed zero, so each step looks at the
				// new first exponent digit.
				for (int k = 0; k < ELTP - ScientificExponentCount; k--, ELTP--, k++) {
					char ch = v[el + 2 + k];
					if (ch != '0') break;
					v = v.Substring(0, el + 2) + v.Substring(el + 3);
				}
			}
			return v;
		}
		
		// #############################################################################
		string AsGeneral(double num) {
			// emulate MSExcel behaviour
			// wince resulting number of characters <= 11
			string v = "";
			// Mimics General: the value without its sign must fit in 11 characters, trying the
			// most precise form first; the sign is prefixed separately.
			if (num < 0) {
				num = Math.Abs(num);
				v = "-";
			}
			
			// More than 11 integer digits switch to scientific with 6 down to 0 mantissa decimals:
			// 123456789012345 gives 1.234568E+14, 12 characters, so the next try 1.23457E+14 is
			// kept. If none fits, the 0-decimal form is used.
			string cs = num.ToString("f0");
			if (cs.Length > 11) {
				// go from scientific with less precision to scientific with more
				// to number with less digits, find MAX where #num chars <= 11
				string result = null;
				for (int i = 6; i >= 0; i--) {
					result = num.ToString("E" + i);
					// The first loop drops leading zeros of the exponent; the second drops
					// trailing zeros of the mantissa.
					int el = result.IndexOf("E");
					// trim zeroes
					for (int k = el + 2; k < result.Length; result = result.Substring(0, k) + result.Substring(k + 1), k--, k++) {
						char ch = result[k];
						if (ch != '0') break;
					}
					for (el--; el >= 0; el--) { // trim trailing zeroes of the mantissa
						char ch = result[el];
						if (ch != '0') break;
						result = result.Substring(0, el) + result.Substring(el + 1);
					}
					if (result.Length <= 11) break;
				}
				
				v += result;
				return v;
			}
			
			// Tiny positive values also go scientific, but the exponent keeps two digits:
			// 0.0000123 gives 1.23E-05.
			if (num > 0 && num < 0.0001) {
				string result = null;
				for (int i = 6; i >= 0; i--) {
					result = num.ToString("E" + i);
					int el = result.IndexOf("E");
					// trim zeroes
					for (int k = el + 2; k < result.Length - 2; result = result.Substring(0, k) + result.Substring(k + 1), k--, k++) {
						char ch = result[k];
						if (ch != '0') break;
					}
					for (el--; el >= 0; el--) { // trim trailing zeroes of the mantissa
						char ch = result[el];
						if (ch != '0') break;
						result = result.Substring(0, el) + result.Substring(el + 1);
					}
					if (result.Length <= 11) break;
				}
				
				v += result;
				return v;
			}
			
			// linear
			string r = null;
			// Otherwise fixed point from 9 decimals down, trimming trailing zeros and a final
			// decimal separator, until 11 characters fit: 1.5 gives 1.5, 100 gives 100 and
			// 3.14159265358979 gives 3.141592654.
			for (int i = 9; i >= 0; i--) {
				r = num.ToString("f" + i);
				// trim zeroes
				for (int k = r.Length - 1; k >= 0; k--) {
					if (r[k] != '0') break;
					r = r.Substring(0, k) ;
				}
				if (r.EndsWith(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) r = r.Substring(0, r.Length - 1);

				if (r.Length <= 11) break;
			}
			
			v += r ;
			return v;
		}

		// ###########################################################################
		private void ParseExcel2007(MemoryInputStream mis) {
			// Reads a 2007+ package: content types, then the sheets and their cells, then every
			// comments part, then the core properties. Any exception ends the read with one error
			// report, so a failure in one sheet also skips the comments and properties.
			try {
				DateTimeFormat = DateTimeFormatInfo.CurrentInfo;

				using (ZipFile zFile = new ZipFile(mis)) {
					ZipEntry zEnt = zFile.GetEntry("[Content_Types].xml");
					XmlDocument docContent = new XmlDocument();
					// A null resolver keeps the XML loader from fetching external DTDs or
					// entities; every loader below does the same.
					docContent.XmlResolver = null;
					docContent.Load(zFile.GetInputStream(zEnt));
					XmlNamespaceManager nsmgr = OpenXMLCommon.CreateNsMgr(docContent, "ct");

					XmlNodeList nodesContent = docContent.SelectNodes("/ct:Types/ct:Override", nsmgr);
					// A count of 0 is reported, but comments and properties are still read.
					int ishts = LoadSheets(zFile, nodesContent);
					if (ishts == 0) {
						UserCallback.ReportError("Error reading Excel 2007+ spreadsheet: no sheets found");
					}

					ReadComments(zFile, docContent, nsmgr);

					OpenXMLCommon.GetCoreProperties(UserCallback, zFile, nodesContent);
				}
			} catch (Exception e) {
				UserCallback.ReportError("Error reading Excel 2007+ spreadsheet: " + e.Message);
			}
		}

		// ###########################################################################
		int LoadSheets(ZipFile zFile, XmlNodeList nodesContent) {
			// Finds the main workbook part, standard or macro-enabled, reads its relationships,
			// shared strings and styles, and emits the name and cells of each sheet not marked
			// hidden, in workbook order. Returns the number of sheet entries, hidden ones
			// included, or 0 when no workbook part is found or its name has no slash.
			string XLBook = null;
			XmlDocument docContent = OpenXMLCommon.FindContent(zFile, nodesContent, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml", ref XLBook);
			if (docContent == null) {
				docContent = OpenXMLCommon.FindContent(zFile, nodesContent, "application/vnd.ms-excel.sheet.macroEnabled.main+xml", ref XLBook);
				if (docContent == null)
				    return 0;
			}
			XmlNamespaceManager nsMgr = OpenXMLCommon.CreateNsMgr(docContent, "def");


			// Relationship targets are relative to the workbook's folder: for xl/workbook.xml,
			// XLPath is xl/ and the relationships part is xl/_rels/workbook.xml.rels.
			string XLPath = XLBook;
			int PathEnd = XLPath.LastIndexOf('/');
			if (PathEnd == -1) {
				return 0;
			}

			string BookName = XLPath.Substring(PathEnd + 1);
			XLPath = XLPath.Substring(0, PathEnd + 1);
			
			string RelsName =  XLPath + "_rels/" + BookName + ".rels";
			ZipEntry zEntRels = zFile.GetEntry(RelsName);
			XmlDocument docRels = new XmlDocument();
			docRels.XmlResolver = null;
			docRels.Load(zFile.GetInputStream(zEntRels));
			XmlNamespaceManager nsmgrRels = OpenXMLCommon.CreateNsMgr(docRels, "def");

			// Both tables are loaded once per workbook and shared by every sheet.
			ArrayList SharedStrings = LoadSharedStrings(zFile, docRels, nsmgrRels, XLPath);
			ArrayList Styles = LoadStyles(zFile, docRels, nsmgrRels, XLPath);

			// iterate over visible sheets
			XmlNodeList nodesSheets = docContent.SelectNodes("descendant::def:sheet", nsMgr);
			foreach (XmlNode nodeSheet in nodesSheets) {
				if (nodeSheet.Attributes != null) {
					XmlNode nodeState = nodeSheet.Attributes["state"];
					// Only a state of exactly hidden is skipped.
					if (nodeState != null && nodeState.Value != null && nodeState.Value == "hidden") continue;

					XmlNode nodeName = nodeSheet.Attributes["name"];
					if (nodeName != null) {
						OutputString(nodeName.Value);
					}
					
					// The relationship id is found by its qualified attribute name, and only a
					// worksheet relationship with that id is followed.
					XmlNode nodeRelId = nodeSheet.Attributes["r:id"];
					if (nodeRelId != null && nodeRelId.Value != null) {
						string xpath = "descendant::def:Relationship[@Id='" + nodeRelId.Value + "'][@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet']";
						XmlNode nodeRel = docRels.SelectSingleNode(xpath, nsmgrRels);
						if (nodeRel != null && nodeRel.Attributes!=null) {
							XmlNode nodeTarget = nodeRel.Attributes["Target"];
							if (nodeTarget != null && nodeTarget.Value != null) {
								FindSheetWords(zFile, XLPath + nodeTarget.Value, SharedStrings, Styles);
							}
						}
					}
				}
			}

			return nodesSheets.Count;
		}

		// ###########################################################################
		void ReadComments(ZipFile zFile, XmlDocument docContent, XmlNamespaceManager nsmgr) {
			// Emits the text of every t element in every comments part listed in the content
			// types, after all sheet text; the leading slash of a part name is removed to form the
			// ZIP entry name.
			string xpath = "descendant::ct:Override[@ContentType='application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml']";
			XmlNodeList comments = docContent.SelectNodes(xpath, nsmgr);
			foreach (XmlNode comment in comments) {
				if (comment.Attributes == null) continue;
				XmlNode nodeTarget = comment.Attributes["PartName"];
				if (nodeTarget == null ) continue;
				string fname = nodeTarget.Value;
				if (fname == null) continue;
				if (fname.StartsWith("/")) fname = fname.Substring(1);
				ZipEntry zEntTarget = zFile.GetEntry(fname);
				XmlDocument docComments = new XmlDocument();
				docComments.XmlResolver = null;
				docComments.Load(zFile.GetInputStream(zEntTarget));
				XmlNamespaceManager nsmgrTarget = OpenXMLCommon.CreateNsMgr(docComments, "def");
				XmlNodeList tnodes = docComments.SelectNodes("descendant::def:t", nsmgrTarget);
				foreach (XmlNode tnode in tnodes) {
					OutputString(tnode.InnerText);
				}
			}
		} // ###########################################################################
		
		/// <summary>
		/// Builds the shared string table in order, so a cell value of n selects element n; all t
		/// descendants of one si, such as rich text runs, join into one string. Returns null when
		/// the workbook has no shared strings relationship, and a string cell then makes
		/// FindSheetWords throw.
		/// </summary>
		ArrayList LoadSharedStrings(ZipFile zFile, XmlDocument docRels, XmlNamespaceManager nsmgrRels, string XLPath) {
			ArrayList SharedStrings = new ArrayList();
			
			string xpath2 = "descendant::def:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings']";
			XmlNode nodeTarget = docRels.SelectSingleNode(xpath2, nsmgrRels);
			if (nodeTarget == null || nodeTarget.Attributes == null) return null;
			XmlNode nodeTargetValue = nodeTarget.Attributes["Target"];
			if (nodeTargetValue == null || nodeTargetValue.Value == null) return null;
			
			string SharedStringsName = XLPath + nodeTargetValue.Value;


			ZipEntry zEntSharedStrings = zFile.GetEntry(SharedStringsName);
			XmlDocument docSharedStrings = new XmlDocument();
			docSharedStrings.XmlResolver = null;
			docSharedStrings.Load(zFile.GetInputStream(zEntSharedStrings));
			XmlNamespaceManager nsmgrSharedStrings = OpenXMLCommon.CreateNsMgr(docSharedStrings, "def");
			
			XmlNodeList snodes = docSharedStrings.SelectNodes("descendant::def:si", nsmgrSharedStrings);
			
			foreach(XmlNode n in snodes) {
				string ss = "";
				XmlNodeList tnodes = n.SelectNodes("descendant::def:t", nsmgrSharedStrings);
				foreach (XmlNode t in tnodes) {
					ss += t.InnerText;
				}
				SharedStrings.Add(ss);
			}
			return SharedStrings;
		} // ###########################################################################

		/// <summary>
		/// Adds the book's custom number formats to Formats, then lists the format string of each
		/// cellXfs xf in document order, so a cell's s attribute indexes this list.
		/// </summary>
		ArrayList LoadStyles(ZipFile zFile, XmlDocument docRels, XmlNamespaceManager nsmgrRels, string XLPath) {
			ArrayList Styles = new ArrayList();
			
			string xpath2 = "descendant::def:Relationship[@Type='http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles']";
			XmlNode nodeTarget = docRels.SelectSingleNode(xpath2, nsmgrRels);
			if (nodeTarget == null || nodeTarget.Attributes == null) return null;
			XmlNode nodeTargetValue = nodeTarget.Attributes["Target"];
			if (nodeTargetValue == null || nodeTargetValue.Value == null) return null;
			
			string StylesName = XLPath + nodeTargetValue.Value;


			ZipEntry zEntStyles = zFile.GetEntry(StylesName);
			XmlDocument docStyles = new XmlDocument();
			docStyles.XmlResolver = null;
			docStyles.Load(zFile.GetInputStream(zEntStyles));
			XmlNamespaceManager nsmgrStyles = OpenXMLCommon.CreateNsMgr(docStyles, "def");

			XmlNodeList nodesNumFmt = docStyles.SelectNodes("descendant::def:numFmt", nsmgrStyles);
			foreach (XmlNode nodeNumFmt in nodesNumFmt) {
				if (nodeNumFmt.Attributes == null) continue;
				XmlNode numFmtIdNode = nodeNumFmt.Attributes["numFmtId"];
				if (numFmtIdNode == null || numFmtIdNode.Value == null) continue;
				XmlNode formatCodeNode = nodeNumFmt.Attributes["formatCode"];
				if (formatCodeNode == null || formatCodeNode.Value == null) continue;
				try {
					int num = Int32.Parse(numFmtIdNode.Value);
					// Hashtable.Add throws on a repeated id and the exception is swallowed, so the
					// first format stored for an id wins.
					Formats.Add(num , formatCodeNode.Value);
				} catch (Exception e) {
						
				}
			}


			XmlNodeList nodesCellXfs = docStyles.SelectNodes("descendant::def:cellXfs/def:xf", nsmgrStyles);
			foreach (XmlNode nodeCellXfs in nodesCellXfs) {
				if (nodeCellXfs.Attributes == null) continue;
				XmlNode numFmtIdNode = nodeCellXfs.Attributes["numFmtId"];
				if (numFmtIdNode == null || numFmtIdNode.Value == null) continue;
				try {
					int num = Int32.Parse(numFmtIdNode.Value);
					// An id with no entry in Formats gives null, which renders as General; 14 and
					// 22 always get the date markers FormattedOutput2 recognises.
					object o = Formats[num];
					if (num == 14) {
						o = "***14";
					} else if (num == 22) {
						o = "***22";
					}
					Styles.Add(o);
				} catch (Exception e) {
						
				}
			}
			// <xf numFmtId="14" fontId="0" fillId="0" borderId="0" applyNumberFormat="1" pivotButton="0" quotePrefix="0" xfId="0"/>
	
			return Styles;
		} // ###########################################################################
		
		/// <summary>
		/// Hands the sheet path to OpenXMLCommon.LoadFileHyperlinks, then emits every cell outside
		/// hidden rows and hidden columns. Cell type t decides the path: s is a shared string
		/// index, b a boolean printed TRUE or FALSE, str, e, d and inlineStr are text as stored, n
		/// or no type is a number, and any other type throws, ending the whole workbook read.
		/// </summary>
		void FindSheetWords(ZipFile zFile, string SheetPath, ArrayList SharedStrings, ArrayList Styles) {
			ZipEntry zEntSheet = zFile.GetEntry(SheetPath);
			XmlDocument docSheet = new XmlDocument();
			docSheet.XmlResolver = null;
			docSheet.Load(zFile.GetInputStream(zEntSheet));
			XmlNamespaceManager nsmgrSheet = OpenXMLCommon.CreateNsMgr(docSheet, "def"); 

			OpenXMLCommon.LoadFileHyperlinks(UserCallback, zFile, SheetPath);

			// Hidden columns belong to one sheet.
			AllHiddenCols.Clear();
			// Hidden ranges use the 1-based inclusive min and max of each col; a range with max
			// below min or bounds that do not parse is ignored.
			XmlNodeList nodesCols = docSheet.SelectNodes("descendant::def:cols/def:col", nsmgrSheet);
			foreach (XmlNode nodeCol in nodesCols) {
				if (nodeCol.Attributes == null) continue;
				XmlNode columnHidden = nodeCol.Attributes["hidden"];
				if (columnHidden == null || columnHidden.Value == null || columnHidden.Value != "1") continue;
				
				XmlNode columnMin = nodeCol.Attributes["min"];
				if (columnMin == null || columnMin.Value == null ) continue;
				XmlNode columnMax = nodeCol.Attributes["max"];
				if (columnMax == null || columnMax.Value == null ) continue;
				try {
					int min = Int32.Parse(columnMin.Value);
					int max = Int32.Parse(columnMax.Value);
					if (max < min) continue;
					HiddenCols HC = new HiddenCols();
					HC.min = min;
					HC.max = max;
					AllHiddenCols.Add(HC);
				} catch (Exception e) {
				}
			}
			
			XmlNodeList nodesRows = docSheet.SelectNodes("descendant::def:row", nsmgrSheet);
			foreach (XmlNode row in nodesRows) {
				if (row.Attributes==null) continue;
				XmlNode rowHidden = row.Attributes["hidden"];
				// A row whose hidden attribute is 1 is skipped with all its cells.
				if (rowHidden != null && rowHidden.Value != null && rowHidden.Value == "1") continue;
				
				XmlNodeList nodesCells = row.SelectNodes("descendant::def:c", nsmgrSheet);
				foreach (XmlNode nodeCell in nodesCells) {
					if (nodeCell.Attributes == null) continue;
					if (CellIsInHiddenColumn(nodeCell)) continue;
					bool isString = false;
					bool isError = false;
					bool isBool = false;
					XmlNode nodeType = nodeCell.Attributes["t"];
					if (nodeType != null && nodeType.Value != null) {
						// if there are differences between 2003 String/Shared_String we dont
						// see them with nodeType.Value=="s"
						if (nodeType.Value == "s") {
							isString = true;
						} else if (nodeType.Value == "b") {
							isBool = true;
						} else if (nodeType.Value == "str" || nodeType.Value == "e" || nodeType.Value == "d" || nodeType.Value == "inlineStr") {
							// formula text, an error, a date (ISO text) or an inline string: its
							// text as it is
							isError = true;
						} else if (nodeType.Value != "n") {	// "n", a number, is also the default
							throw new Exception("FindSheetWords: Bad c:t=" + nodeType.Value);
						}
					}
					// an inline string holds its text in <is>
					XmlNode nodeValue = nodeCell.SelectSingleNode("def:v", nsmgrSheet) ?? nodeCell.SelectSingleNode("def:is", nsmgrSheet);
					// A cell with neither v nor is produces nothing.
					if (nodeValue != null) {
						string cellValueInFile = nodeValue.InnerText;
						string sval = null;
						double dval = 0.0;
						if (isError) {
							sval = cellValueInFile;
						} else {
							// Values are parsed with the invariant culture, as stored in the file;
							// a value that does not parse skips the cell.
							try { 
								dval = Double.Parse(cellValueInFile, CultureInfo.InvariantCulture);
							} catch (Exception e) {
								continue;
							}
						}
						if (isString) {
							if (SharedStrings == null) {
								throw new Exception("No SharedStrings provided");
							}
							// The number is the shared string index: v of 3 selects
							// SharedStrings[3].
							sval = (string)SharedStrings[(int)dval];
						}
						
						if (isBool) {
							OutputString(dval == 1.0 ? "TRUE" : "FALSE");
						} else {
							int styleIndex = -1;
							XmlNode nodeStyle = nodeCell.Attributes["s"];
							if (nodeStyle != null && nodeStyle.Value != null) {
								try {
									styleIndex = Int32.Parse(nodeStyle.Value);
								} catch (Exception e) {
									
								}
							}
							string styleFormat = null;
							// A style index outside the list, or no s attribute, leaves the format
							// null so the value renders as General; text passes 0.0 as its number.
							if (styleIndex >= 0 && styleIndex < Styles.Count)  {
								styleFormat = Styles[styleIndex] as string;
							}
							
							FormattedOutput2(sval, styleFormat, dval);
						} 
					} // <v>1.5027815045797186E+17</v>
				} // <c r="A15" s="37">
			}
			
		}

		/// <summary>
		/// Turns the leading capital letters of the cell reference into a 1-based column, A = 1, Z
		/// = 26, AA = 27, so AB12 gives 28, and checks it against each hidden range. Parsing stops
		/// at the first character that is not a capital letter; a cell with no r attribute counts
		/// as visible.
		/// </summary>
		bool CellIsInHiddenColumn(XmlNode nodeCell ) {
			if (AllHiddenCols.Count == 0) return false;
			XmlNode cellr = nodeCell.Attributes["r"];
			if (cellr != null && cellr.Value != null) {
				int col = 0;
				foreach (char ch in cellr.Value) {
					if (!Char.IsUpper(ch)) break;
					int x = (ch - 'A') + 1;
					if (x < 1 || x > 26) break;
					col = (col * 26) + x;
				}
				foreach (object o in AllHiddenCols) {
					HiddenCols hc = (HiddenCols)o;
					if (col >= hc.min && col <= hc.max) {
						return true;
					}
				}
			}
			return false;
		}

		private static int[] CountryCultures = {1, 1033, 2, 1033, 7, 1049, 20, 3073, 27, 7177, 30, 1032, 31, 1043, 32, 2060, 33, 1036, 34, 3082, 36, 1038, 39, 1040, 40, 1048, 41, 2055, 43, 3079, 44, 2057, 45, 1030, 46, 1053, 47, 20, 48, 1045, 49, 1031, 51, 10250, 52, 2058, 53, 10, 54, 11274, 55, 1046, 56, 13322, 57, 9226, 58, 8202, 60, 1086, 61, 3081, 62, 1057, 63, 13321, 64, 5129, 65, 4100, 66, 1054, 81, 1041, 82, 1042, 84, 1066, 86, 2052, 90, 1055, 91, 1081, 92, 1056, 93, 41, 94, 73, 212, 6145, 213, 5121, 216, 7169, 218, 4097, 220, 9, 221, 12, 222, 1, 223, 12, 224, 12, 225, 12, 226, 12, 227, 12, 228, 12, 229, 12, 230, 12, 231, 9, 232, 9, 233, 9, 234, 9, 235, 12, 236, 12, 237, 12, 238, 22, 239, 22, 240, 10, 241, 12, 242, 12, 243, 12, 244, 22, 245, 22, 246, 9, 247, 9, 248, 9, 249, 1, 250, 12, 253, 1, 254, 1089, 256, 9, 257, 12, 258, 22, 260, 9, 261, 12, 262, 12, 263, 9, 264, 9, 265, 9, 266, 9, 267, 9, 268, 9, 269, 12, 290, 9, 291, 1, 297, 19, 298, 19, 350, 9, 351, 2070, 352, 5132, 353, 6153, 354, 1039, 355, 1052, 356, 9, 357, 8, 358, 2077, 359, 1026, 370, 1063, 371, 1062, 372, 1061, 373, 24, 375, 1059, 376, 3, 377, 12, 378, 16, 380, 1058, 381, 3098, 385, 1050, 386, 1060, 387, 26, 389, 47, 420, 1029, 421, 1051, 423, 5127, 500, 2057, 501, 10249, 502, 4106, 503, 17418, 504, 18442, 505, 19466, 506, 5130, 507, 6154, 509, 12, 590, 12, 591, 16394, 592, 9, 593, 12298, 594, 12, 595, 15370, 596, 12, 597, 19, 598, 14346, 599, 19, 670, 22, 673, 2110, 675, 9, 676, 9, 677, 9, 678, 9, 679, 9, 680, 9, 681, 12, 682, 9, 683, 9, 684, 9, 685, 9, 686, 9, 687, 12, 688, 9, 689, 12, 690, 9, 691, 9, 692, 9, 850, 18, 852, 3076, 853, 5124, 855, 12, 886, 1028, 960, 1125, 961, 12289, 962, 11265, 963, 10241, 964, 2049, 965, 13313, 966, 1025, 967, 9217, 968, 8193, 970, 1, 971, 14337, 972, 1037, 973, 15361, 974, 16385, 975, 9, 976, 1104, 981, 1065, 994, 2092, 995, 1079, 996, 25, 998, 2115}; 
		/// <summary>
		/// One hidden column range, 1-based and inclusive; FindSheetWords only adds ranges whose
		/// min is not above max.
		/// </summary>
		struct HiddenCols{
			internal int min, max;
		}
	}
}
