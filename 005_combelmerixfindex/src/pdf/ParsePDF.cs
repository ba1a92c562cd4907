/*
 * Adapts the PDF reader to fisParser. parse accepts only FullTextScanner or TextExtractor handlers
 * and returns -1 for others. It reads the password and decode-report parameters when info is
 * given, emits an empty title pair, and has a new PDFFile read the stream.
 */
using System;
using System.IO;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Summary description for ParsePDF.
	/// </summary>
	public sealed class ParsePDF : fisParser
	{
		public string GetPosition()
		{
			return null;
		}

		public void SetCharset(int charset)
		{
		}

		public int parse(System.IO.Stream stream, ParseHandler UserCallback, fisParserInformation info)
		{
			if (!(UserCallback is FullTextScanner) && !(UserCallback is TextExtractor))
			{
				return - 1;
			}
			string PDF_Passwords = "";
			bool PDF_ReportCharacterDecodeProblems = false;
			if (info != null)
			{
				PDF_Passwords = info.GetParam("PDF_Passwords");
				PDF_ReportCharacterDecodeProblems = info.GetBooleanParam("PDF_ReportCharacterDecodeProblems");
			}
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();
			int GotSize = 0;
			try
			{
				PDFFile f = new PDFFile(stream, UserCallback, PDF_Passwords, PDF_ReportCharacterDecodeProblems);
				GotSize = f.ReadAndProcess();
			}
			catch (Exception x)
			{
				UserCallback.ReportError("ParsePDF.parse Exception " + x);
			}
			// Returns the byte count from ReadAndProcess, or 0 when construction or reading
			// throws.
			return GotSize;
		}
	}
}
