using System;
using System.Web;
using System.IO;
using System.Collections;
using System.Text;
using com.belmerix.find;

namespace com.belmerix.SeeSearchWords {
	// Support the SearchResults to return highlight results.
	// Throw away original and output own result.
	// Extend the basic MemoryStream in order to access the number of bytes.
	public class HighlightStream : MemoryStream {
		HttpRequest  req = null;
		HttpResponse res = null;
		public string SearchEngine = null;
		public string SearchString = null;
		private bool URLincludesSearch = false;
		Stream pipeline = null;

		// Constructor.
		public HighlightStream(HttpRequest _req, HttpResponse _res,
					string _SearchEngine,
					string _SearchString, bool _URLincludesSearch) {
			req  = _req;
			res  = _res;
			pipeline = res.Filter;
			SearchEngine = _SearchEngine;
			SearchString = _SearchString;
			URLincludesSearch = _URLincludesSearch;
		}

		// Interface.
		//     Buffers all the downstream data until Close is called
		public override void Flush() {
			base.Flush();
		}

		// Close.
		//     Called when the data download is complete so it can be sent back upstream
		public override void Close() {
			// The comparison is exact, so any other content type is passed through unchanged.
			if (res.ContentType == "text/html") {
				DoHighlight();
			}
			else {
				CopyDownstream();
			}
			// Flush the captured stream, then put it back as the response filter before closing.
			// The earlier chain must still receive and close the output after this stream is gone.
			pipeline.Flush();
			res.Filter = pipeline;
			base.Close();
			pipeline.Close();
			// Drop the references so the closed filter no longer holds the request, the response
			// or the stream.
			req  = null;
			res  = null;
			pipeline = null;
		}

		// Do highlighting.
		private void DoHighlight() {
			// An empty body writes nothing, not even the debug message.
			if (Length == 0) {
				return;
			}
			int     n      =  (int)Length;
			// GetBuffer returns the whole internal array, which can be longer than the data. Only
			// the first n bytes are used.
			byte[]  Buffer =  base.GetBuffer();
			// The bytes are decoded and re-encoded with the response encoding, so the output keeps
			// the page's charset.
			char[]  buffer =  res.ContentEncoding.GetChars(Buffer,0,n);
			string  inp    =  new string(buffer);

			// Construct the URL that provides the non highlighted version of the page.
			string ReferrerURL = req.Url.ToString();

			// Add "&_nossw=true" so that the page is shown without highlighting.
			if (URLincludesSearch)
				ReferrerURL += "&_nossw=true";
			string ArrowURL = null;

			string Preamble = "<div style='background-color:yellow; font-size:x-small;'>"
				+ "<a href='http://www.seesearchwords.example/seesearchwords/' target='_blank' "
				+ "title='SeeSearchWords " + SeeSearchWordsModule.Version + "'>"
				+ "SeeSearchWords</a>"
				+ " has highlighted your " + SearchEngine + " search: <b>"
				+ HttpUtility.HtmlEncode(SearchString) + "</b>&nbsp;&nbsp;&nbsp;&nbsp; <a href='"
				+ HttpUtility.HtmlAttributeEncode(ReferrerURL) + "'>Show page without highlighting</a></div>";

			// A null Epilog and a null ArrowURL are passed as they are to Highlight.DoHighlight.
			string Epilog = null;
			string InfoMsg = "<p>SeeSearchWords: DoHighlight ssw null";

			// Find words to highlight.
			ArrayList words = sswDb.BuildSearchWords(SearchString);
			if (words != null) {
				Highlight h = new Highlight(null,null,null,null,null);
				string outp = h.DoHighlight(inp,words, ArrowURL, Preamble, Epilog,
				                            true,true);
				InfoMsg = "<p>SeeSearchWords: DoHighlight: no words found";
				// An empty result leaves Buffer and n holding the original page, so it is sent
				// unchanged.
				if (outp.Length != 0) {
					Buffer = res.ContentEncoding.GetBytes(outp);
					n      = Buffer.Length;
					// Prevent caching of search results that include
					// highlight output.  This is due to each search result
					// including the current search on the preamble.
					res.Cache.SetCacheability(HttpCacheability.NoCache);
					InfoMsg = "<p>SeeSearchWords: DoHighlight: words found";
				}
			}
			// This single write sends either the highlighted text or the original bytes.
			pipeline.Write(Buffer,0,n);
			// The debug message is added after the closing HTML of the page.
			if (SeeSearchWordsModule.OutputDebugInfoOnEndRequest) {
				Buffer = res.ContentEncoding.GetBytes(InfoMsg);
				n      = Buffer.Length;
				pipeline.Write(Buffer,0,n);
			}
		}

		// CopyDownstream. - Buffer data from the stream to send it later.
		private void CopyDownstream() {
			if (Length == 0) {
				return;
			}
			pipeline.Write(base.GetBuffer(), 0, (int) Length);
		}
	}
}
