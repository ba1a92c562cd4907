using System;
using System.Collections;

namespace com.belmerix.findex {
	/// <summary>
	/// What is known of the parser for one document: its file type, how its pages are added, and
	/// a bag of named settings. Boolean settings are kept in the same store as the others.
	/// </summary>
	public class fisParserInfo : fisParserInformation {
		public URLtoParse.Type FileType;
		public bool addpage;
		public bool TranslateEscapeSequences;

		// A parser registered in the index instructions, with the files it takes.
		public bool enabled;
		public string name;
		public string filespec;
		public ArrayList ExtensionsArray;
		public ArrayList WildItems;
		public fisParser handler;

		private Hashtable parameters = new Hashtable();

		public void SetParam(string name, string value) {
			parameters[name] = value;
		}

		public void SetBoolParam(string name, bool value) {
			SetParam(name, value ? "true" : "false");
		}

		public string GetParam(string name) {
			return (string)parameters[name];
		}

		public bool GetBooleanParam(string name) {
			return "true".Equals(GetParam(name));
		}
	}
}
