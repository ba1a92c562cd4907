using System;

namespace com.belmerix.findex {
	/// <summary>
	/// Summary description for FindexEvent.
	/// </summary>
	public class FindexWordFoundEventArgs : System.EventArgs {
		/// <summary>
		/// Word as passed to WordFound, lower-cased by the extractor before the event is raised.
		/// </summary>
		public String word;

		public FindexWordFoundEventArgs(String word) {
			this.word = word;
		}
	}
}
