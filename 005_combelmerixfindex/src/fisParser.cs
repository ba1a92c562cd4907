using System;
using System.IO;

namespace com.belmerix.findex {
	/// <summary>
	/// A parser of one kind of document. parse returns the number of bytes scanned, or -1 for a
	/// handler it does not serve.
	/// </summary>
	public interface fisParser {
		string GetPosition();

		void SetCharset(int charset);

		int parse(Stream stream, ParseHandler callback, fisParserInformation info);
	}

	/// <summary>
	/// The named settings a parser is handed ("Filename", "HTTP_HTMLCharSet", "PDF_Passwords", ...).
	/// </summary>
	public interface fisParserInformation {
		string GetParam(string name);

		bool GetBooleanParam(string name);
	}
}
