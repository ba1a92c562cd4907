using System;

namespace com.belmerix.findex {
	/// <summary>
	/// Summary description for FindexErrorEventArgs.
	/// </summary>
	public class FindexErrorEventArgs : System.EventArgs {
		public string msg;

		/// <summary>
		/// Message text handed to the Error event; the extractor counts each one as a failed parse.
		/// </summary>
		public FindexErrorEventArgs(string msg) {
			this.msg = msg;
		}
	}
}
