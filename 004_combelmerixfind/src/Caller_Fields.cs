/*
 * Holds the fixed out-of-memory message that the search-word builder reports through ReportError.
 */
using System;

namespace com.belmerix.find {
	public struct Caller_Fields {
		public static readonly String NO_MEMORY = "Sorry, not enough memory";
	}
}
