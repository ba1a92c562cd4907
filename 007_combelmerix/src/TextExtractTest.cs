/*
 * Runs a TextExtractor over one file named on the command line and prints what comes back, as a
 * console check of the extractor. It prints the assembly version, opens the file read-only and
 * picks a document type from the lowercased name's ending. It wires word and error handlers, then
 * passes the stream and four empty collections to Parse. After Parse returns it prints the
 * collections and then Parse's return value. Any exception is printed with its stack trace instead
 * of ending the program.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using com.belmerix.findex;

namespace com.belmerix
{
	class TextExtractTest
	{
		[STAThreadAttribute]
		static void Main(string[] args)
		{
            Assembly me = Assembly.GetExecutingAssembly();
            String ver = me.GetName().Version.ToString() ;
			Console.WriteLine ( "TextExtractTest " + ver );
            // Without a path there is nothing to open, so it returns right after the version line.
            if (args.Length == 0) {
                System.Console.WriteLine("no file specified");
                return;
            }
			try	{
				TextExtractor te = new TextExtractor();
				// Handlers are attached before Parse so any word or error events raised while
				// parsing print as they occur, ahead of the collection dumps.
				te.WordFound += new FindexWordFoundEventHandler(WordFound);
				te.Error += new FindexErrorEventHandler(ErrorFound);
				// A missing or unreadable file throws here and is reported by the catch below.
				Stream inStream = new FileStream(args[0], FileMode.Open, FileAccess.Read);
				// Lowercasing makes the ending checks case-insensitive, so "REPORT.PDF" maps to
				// PDF.
				string t = args[0].ToLower();
				URLtoParse.Type inType = URLtoParse.Type.BAD;
				// Matches on the name's ending, not a dotted extension, so "xhtml" also maps to
				// HTML; an unmatched name stays BAD.
				if (t.EndsWith("htm"))
					inType = URLtoParse.Type.HTML;
				else if (t.EndsWith("html"))
					inType = URLtoParse.Type.HTML;
				else if (t.EndsWith("pdf"))
					inType = URLtoParse.Type.PDF;
				else if (t.EndsWith("txt"))
					inType = URLtoParse.Type.TXT;
				else if (t.EndsWith("doc") || t.EndsWith("docx"))
					inType = URLtoParse.Type.DOC;
				else if (t.EndsWith("xls") || t.EndsWith("xlsx"))
					inType = URLtoParse.Type.XLS;
				else if (t.EndsWith("ppt") || t.EndsWith("pptx"))
					inType = URLtoParse.Type.PPT;
				else if (t.EndsWith("jpg"))
					inType = URLtoParse.Type.Image;
				else if (t.EndsWith("jpeg"))
					inType = URLtoParse.Type.Image;
				else if (t.EndsWith("tif"))
					inType = URLtoParse.Type.Image;
				else if (t.EndsWith("tiff"))
					inType = URLtoParse.Type.Image;
				else if (t.EndsWith("pub"))
					inType = URLtoParse.Type.PUB;
				// No output writer: the text is printed from the collections below.
				TextWriter outStream = null;
                StringBuilder sbAllText    = new StringBuilder();
                ArrayList     alAllWords   = new ArrayList();
                StringBuilder sbAllWords   = new StringBuilder();
                Hashtable     htAllFields  = new Hashtable();
				int r = te.Parse(inType, inStream, outStream, sbAllText, alAllWords, sbAllWords, htAllFields);
                System.Console.WriteLine();
                System.Console.WriteLine("AllText: " + sbAllText.ToString());
                System.Console.WriteLine();
                foreach (string w in alAllWords) {
                    System.Console.WriteLine("word: " + w);
                }
                System.Console.WriteLine("sbIndividualWords: " + sbAllWords.ToString());
                foreach (DictionaryEntry de in htAllFields) {
                    string key = de.Key as string;
                    StringCollection values = de.Value as StringCollection;
                    // Entries whose key is not a string or whose value is not a StringCollection
                    // are skipped without output; each string in a collection prints on its own
                    // line.
                    if (key != null && values != null) {
                        foreach (string s in values)
						    System.Console.WriteLine("field: " + key + ": " + s);
                    }
                }
				Console.WriteLine("Parse() returned " + r); 
			}
			catch (Exception e)	{
				System.Console.WriteLine("Exception " + e);
                System.Console.WriteLine(e.StackTrace);
			}
		}
		/// <summary>
		/// Prints the word carried by each word event.
		/// </summary>
		private static void WordFound (Object sender, FindexWordFoundEventArgs fwfe)	{
			System.Console.WriteLine("Word found: " + fwfe.word);
		}
		
		/// <summary>
		/// Prints the message carried by each error event.
		/// </summary>
		private static void ErrorFound (Object sender, FindexErrorEventArgs fee)	{
			System.Console.WriteLine("Error: " + fee.msg);
		}
	}
}
