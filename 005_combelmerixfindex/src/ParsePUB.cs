using System;
using System.IO;
using Icss = ICSharpCode.SharpZipLib;
using com.belmerix.findex.office;
using w = System.Threading.Timeout;

namespace com.belmerix.findex
{
	/// <summary> Does simple parsing of Microsoft Publisher 2000,2002,2003 file format
	/// </summary> 
	public sealed class ParsePUB : fisParser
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
			
			// create fake title since we don't extract the actual publish titles, 
			// though we could access the titlemaster docProp
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();

			int Size = 0;

			try
			{
				// A failure inside the publisher parser is reported to the handler, and Size stays
				// 0.
				PublisherParser pp = new PublisherParser(stream, UserCallback);
				Size = pp.Parse();
			}
			catch(Exception e)
			{
				UserCallback.ReportError("ParsePUB.parse Exception " + e);
			}
			stream = null;
			UserCallback = null;
			return Size;
		}
	}
}
