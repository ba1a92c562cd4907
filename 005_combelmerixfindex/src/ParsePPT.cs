using System;
using System.IO;
using Icss = ICSharpCode.SharpZipLib;
using com.belmerix.findex.office;
using w = System.Threading.Timeout;

namespace com.belmerix.findex
{					
	/// <summary> Does simple parsing of Microsoft Powerpoint file format
	/// </summary>

	public sealed class ParsePPT : fisParser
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
			
			// create fake title since we don't extract the actual powerpoint titles
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();

			int Size = 0;

			try
			{
				// The parser may throw partway through the file. The error is then reported and 0
				// is returned, even if some text was already sent.
				PowerPointParser pp = new PowerPointParser(stream, UserCallback, info.GetParam("Filename"));
				Size = pp.Parse();
			}
			catch(Exception e)
			{
				UserCallback.ReportError("ParsePPT.parse Exception " + e);
			}
			stream = null;
			UserCallback = null;
			return Size;
		}
	}
}
