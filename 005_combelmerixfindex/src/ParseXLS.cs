using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using com.belmerix.findex.office;
using w = System.Threading.Timeout;

namespace com.belmerix.findex
{
	/// <summary> Does simple parsing of Microsoft Excel file format
	/// </summary> 

	public sealed class ParseXLS : fisParser
	{
		public string GetPosition()
		{
			return null;
		}

		public void  SetCharset(int charset)
		{
		}

		public int parse(System.IO.Stream stream, ParseHandler UserCallback, fisParserInformation info)
		{
			// Only full-text scanners and text extractors are served; any other handler gets -1.
			if (!(UserCallback is FullTextScanner) && !(UserCallback is TextExtractor))
				return - 1;

			// create fake title since we don't extract the actual xls titles, the titlemaster exists in the compound file along with other sheets
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();

			int Size = 0;

			try
			{
				ExcelDocParser ep = new ExcelDocParser(stream, UserCallback, info.GetParam("Filename"));
				Size = ep.Parse();
			}
			catch(Exception e)
			{
				// Besides being reported to the handler, the stack trace also goes to standard
				// error; Size stays 0.
				UserCallback.ReportError("ParseXLS.parse Exception " + e);
				SupportClass.WriteStackTrace(e, Console.Error);
			}
			stream = null;
			UserCallback = null;
			return Size;
		}
	}
}
