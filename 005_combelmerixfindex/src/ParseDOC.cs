using System;
using System.IO;
using com.belmerix.findex.office;
namespace com.belmerix.findex
{
	/// <summary>
	/// Word document parser. Position and charset calls do nothing.
	/// </summary>
	public sealed class ParseDOC : fisParser
	{
		public System.String GetPosition()
		{
			return null;
		}
		
		public void  SetCharset(int charset)
		{
			return ;
		}
		
		/// <summary>
		/// Returns -1 for any callback other than FullTextScanner or TextExtractor. The empty title
		/// is emitted before parsing. An exception is reported through the callback and the method
		/// returns 0.
		/// </summary>
		public int parse(System.IO.Stream stream, ParseHandler UserCallback, fisParserInformation info)
		{
			if (!(UserCallback is FullTextScanner) && !(UserCallback is TextExtractor))
			{
				return - 1;
			}
			
			// Insert a title in case we're created from a URL or stream - so the parent URL gets stuck as the title when downloaded
			UserCallback.Tag("title");
			UserCallback.TagEnd();
			UserCallback.Tag("/title");
			UserCallback.TagEnd();
			int error = 0;
			try
			{
				WordDocParser wdp = new WordDocParser(stream, UserCallback, info.GetParam("Filename"));
				error = wdp.Parse();
			}
			catch (System.Exception e)
			{
				UserCallback.ReportError("ParseDOC.parse Exception " + e);
			}
			stream = null;
			UserCallback = null;
			return error;
		}
	}
}
