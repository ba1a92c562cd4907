using System;
using com.belmerix.findex.pdf;

namespace com.belmerix.findex {
	/// <summary>
	/// 
	/// </summary>
	public class URLtoParse {
		public enum Type { BAD, HTML, TXT, PDF, DOC, XLS, PPT, Image, PUB, Free };

		// Temporaries
		public string URL;		// The URL (with any fragment or query strings removed)
		public string Source;	// A source that may be specified: Platform file name
		public string ParentURL;
		public string Target;	// A target that may be specified in the URL
								// javascript: #
								// Used only for debugging: so far

		public Type FileType;
		public string Title;

		public fisParser parser = null;
		public fisParserInfo parserinfo = null;

		// constructors
		internal URLtoParse() {
			// BAD marks an entry with no URL or type set yet.
			FileType = Type.BAD;
		}
		internal URLtoParse(string _URL, string _ParentURL, string _Target, Type _FileType, string _Title) {
			URL = _URL;
			ParentURL = _ParentURL;
			Target = _Target;
			// Source starts equal to the URL; callers may replace it with a platform file name.
			Source = URL;
			FileType = _FileType;
			Title = _Title;
		}
		
	}
}
