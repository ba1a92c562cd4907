using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using org.apache.poi.util;

namespace com.belmerix.findex.office
{
	/// <summary>
	/// The binary workbook (BIFF2 to BIFF8) half of the Excel parser: it reads one record at a
	/// time and hands cells, strings and formats to the output helpers.
	/// </summary>
	public partial class ExcelDocParser
	{
		public ExcelDocParser(Stream _inputstream, ParseHandler callback, string _Filename) {
			inputstream = _inputstream;
			UserCallback = callback;
			Filename = _Filename;
			outputBuf = new StringBuilder(256);
			HiddenSheets = new ArrayList();
			Formats = new Hashtable();
			XFs = new Hashtable();
			Rows = new Hashtable();
			// -1: no column style; -2: a hidden column.
			Columns = new int[256];
			for (int i = 0; i < Columns.Length; i++)
				Columns[i] = -1;
			AllHiddenCols = new ArrayList();
			SheetVisible = true;
			BaseDate = new DateTime(1899, 12, 30);
			DateTimeFormat = DateTimeFormatInfo.CurrentInfo;
			SST = new string[0];
		}

		/// <summary>
		/// Reads one record into rec (4 header bytes, then the data) and handles it. Returns the low
		/// byte of its id (9 BOF, 10 EOF, 47 FILEPASS), or 0 at the end of the stream.
		/// </summary>
		short ReadBIFFRecord(Stream stream) {
			ShortField sf = new ShortField(0);
			short id;
			if (GotNextRec) {
				// GetBIFF8UnicodeString has already read this record's id.
				GotNextRec = false;
				id = NextRecNum;
				recpos = (int)stream.Position - 2;
			} else {
				recpos = (int)stream.Position;
				if (stream.Position + 4 > stream.Length)
					return 0;
				sf.readFromStream(stream);
				id = sf.Value;
			}
			sf.readFromStream(stream);
			short reclen = sf.Value;
			byte[] rec = new byte[reclen + 4];
			if (stream.Read(rec, 4, reclen) != reclen)
				return 0;
			int row = ShortAt(rec, 4), col = ShortAt(rec, 6), ixfe = ShortAt(rec, 8);

			switch (id & 0xFFFF) {
				case 0x0009: case 0x0209: case 0x0409: case 0x0809:	// BOF
					if (id == 0x0809)
						Version = ShortAt(rec, 4) == 0x0600 ? 8 : 5;
					else
						Version = id == 0x0409 ? 4 : (id == 0x0209 ? 3 : 2);
					Rows.Clear();
					for (int i = 0; i < Columns.Length; i++)
						Columns[i] = -1;
					break;
				case 0x002F:	// FILEPASS
					UserCallback.ReportError("Excel file is password protected");
					break;
				case 0x0042:	// CODEPAGE
					codepage = ShortAt(rec, 4);
					break;
				case 0x0022:	// DATEMODE
					BaseDate = ShortAt(rec, 4) == 1 ? new DateTime(1904, 1, 1) : new DateTime(1899, 12, 30);
					break;
				case 0x0085: {	// BOUNDSHEET: hidden sheets are skipped, the names of the others shown
					int state = rec[8] & 3;
					if (state != 0)
						HiddenSheets.Add(IntAt(rec, 4));
					else
						OutputString(Version == 8 ? GetShortUnicodeString(rec, 10) : GetRLString(rec, 10));
					break;
				}
				case 0x00FC: {	// SST, the shared strings, continued in CONTINUE records
					int count = IntAt(rec, 8);
					SST = new string[count];
					int offset = 12;
					for (int i = 0; i < count; i++) {
						int next = 0;
						SST[i] = GetBIFF8UnicodeString(ref rec, ref reclen, offset, stream, ref next);
						offset = next;
					}
					break;
				}
				case 0x00FD: {	// LABELSST
					int isst = IntAt(rec, 10);
					if (isst >= 0 && isst < SST.Length)
						FormattedOutput(row, col, ixfe, 0.0, SST[isst]);
					break;
				}
				case 0x0204: case 0x00D6:	// LABEL, RSTRING
					FormattedOutput(row, col, ixfe, 0.0, GetLabelString(ref rec, ref reclen, 10, stream));
					break;
				case 0x0004:	// LABEL, BIFF2
					FormattedOutput(row, col, -1, 0.0, GetRLString(rec, 11));
					break;
				case 0x027E: {	// RK
					byte[] rk = new byte[4];
					Array.Copy(rec, 10, rk, 0, 4);
					OutputRKRec(row, col, ixfe, rk);
					break;
				}
				case 0x00BD: {	// MULRK: one row, a run of columns
					int lastcol = ShortAt(rec, 4 + reclen - 2);
					for (int c = col, p = 8; c <= lastcol; c++, p += 6) {
						byte[] rk = new byte[4];
						Array.Copy(rec, p + 2, rk, 0, 4);
						OutputRKRec(row, c, ShortAt(rec, p), rk);
					}
					break;
				}
				case 0x0203:	// NUMBER
					Array.Copy(rec, 10, numrec, 0, 8);
					OutputNUMBERRec(row, col, ixfe, numrec);
					break;
				case 0x0003:	// NUMBER, BIFF2
					Array.Copy(rec, 11, numrec, 0, 8);
					OutputNUMBERRec(row, col, -1, numrec);
					break;
				case 0x0002:	// INTEGER, BIFF2
					OutputNumber(row, col, -1, ShortAt(rec, 11));
					break;
				case 0x0006: case 0x0206: case 0x0406:	// FORMULA: its cached result
					Array.Copy(rec, 10, numrec, 0, 8);
					if (numrec[6] == 0xFF && numrec[7] == 0xFF && numrec[0] == 0) {
						// The text result follows in a STRING record.
						LastFormulaRow = row;
						LastFormulaCol = col;
						LastFormulaIxfe = ixfe;
					} else
						OutputNUMBERRec(row, col, ixfe, numrec);
					break;
				case 0x0207:	// STRING, the text result of the formula before
					FormattedOutput(LastFormulaRow, LastFormulaCol, LastFormulaIxfe, 0.0, GetLabelString(ref rec, ref reclen, 4, stream));
					break;
				case 0x0007:	// STRING, BIFF2
					FormattedOutput(LastFormulaRow, LastFormulaCol, LastFormulaIxfe, 0.0, GetRLString(rec, 4));
					break;
				case 0x0205:	// BOOLERR: an error value shows nothing
					if (rec[11] == 0)
						OutputBool(row, col, ixfe, rec[10] == 1);
					break;
				case 0x041E: {	// FORMAT
					int next = 0;
					Formats[(int)ShortAt(rec, 4)] = Version == 8
						? GetBIFF8UnicodeString(ref rec, ref reclen, 6, stream, ref next)
						: GetRLString(rec, 6);
					break;
				}
				case 0x001E:	// FORMAT, BIFF2 and BIFF3: numbered in order
					Formats[NextFormatIndex4Biff2++] = GetRLString(rec, 4);
					break;
				case 0x00E0:	// XF
					XFs[NextXFIndex++] = (int)ShortAt(rec, 6);
					break;
				case 0x0243: case 0x0443:	// XF, BIFF3 and BIFF4
					XFs[NextXFIndex++] = (int)rec[5];
					break;
				case 0x0043:	// XF, BIFF2
					XFs[NextXFIndex++] = rec[6] & 0x3F;
					break;
				case 0x0208: {	// ROW: hidden, or with a style of its own
					int flags = ShortAt(rec, 16);
					if ((flags & 0x20) != 0)
						Rows[row] = -2;
					else if ((flags & 0x80) != 0)
						Rows[row] = ShortAt(rec, 18) & 0xFFF;
					break;
				}
				case 0x007D: {	// COLINFO
					int last = Math.Min(ShortAt(rec, 6), Columns.Length - 1);
					bool hidden = (ShortAt(rec, 12) & 1) != 0;
					for (int c = ShortAt(rec, 4); c <= last; c++)
						Columns[c] = hidden ? -2 : ShortAt(rec, 10);
					break;
				}
			}
			return (short)(id & 0xFF);
		}

		/// <summary>A string with a two-byte length: Unicode in BIFF8, bytes before it.</summary>
		string GetLabelString(ref byte[] rec, ref short reclen, int offset, Stream stream) {
			int next = 0;
			return Version == 8 ? GetBIFF8UnicodeString(ref rec, ref reclen, offset, stream, ref next) : GetRL2String(rec, offset);
		}

		static int ShortAt(byte[] rec, int offset) {
			return offset + 2 <= rec.Length ? new ShortField(offset, rec).Value & 0xFFFF : 0;
		}

		static int IntAt(byte[] rec, int offset) {
			return offset + 4 <= rec.Length ? new IntegerField(offset, rec).get() : 0;
		}
	}
}
