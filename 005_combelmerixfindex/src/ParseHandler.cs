using System;

namespace com.belmerix.findex {
	/// <summary>
	/// The callback every parser drives as it reads a document: the indexer (FullTextScanner) and
	/// the text extractor (TextExtractor) implement it.
	/// </summary>
	public interface ParseHandler {
		void SetPage(string URL, string target);

		void ShowProgress();

		bool AbortNow();

		void ReportError(string Msg);

		/// <summary>
		/// A tag name ("title", "/title", "meta", ...). 1 asks the parser to hand the text that
		/// follows to TaggedText while Tag keeps returning 1; 2 until the next tag.
		/// </summary>
		int Tag(string tag);

		void TagEnd();

		int Attribute(string name, string text);

		int TaggedText(string text);

		int PlainText(string text);

		void Comment(string text);
	}
}
