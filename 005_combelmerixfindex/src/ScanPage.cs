using System;
using System.Collections;
using com.belmerix.util;

namespace com.belmerix.findex {
	/// <summary>
	/// 
	/// </summary>
	public sealed class ScanPage {
		/// <summary>
		/// Page number of this record; nothing in this class sets or checks it.
		/// </summary>
		public int pageno;

		public string Pathname;
		public string Title;

		// Stored as is with Document_, null otherwise (null is to be favoured)
		public string Abstract;

		// A target that may be specified in the URL
		// javascript #
		// Used only for debugging: so far
		public string Target;

		/// <summary>
		/// Index into the table of base URLs this page was found under.
		/// </summary>
		public short BaseURLno;
		public short RevisionNo;

		// May be a time changed for revisited pages
		public System.DateTime LastModifiedTime;

		// Time this data was generated. Needed for incremental scanning
		public System.DateTime IndexTime;

		// contains pointers to all anchor text of links pointing to this page
		public ArrayList AnchorPtrs = new ArrayList(10);

		// Offset in TEXTmodeFile where full text parse for this page begins.
		// Or an offset in the HTML archive file
		public long PageTextOffset = 0L;

		// Size of the file, if known this may be... 
		//  0 file not scanned, just the presence of the file was recorded
		// -1 unknown
		//  n file of size n
		public int FileSize = 0;

		/// <summary>
		/// Count of words found in the page; starts at zero until a scan fills it in.
		/// </summary>
		public int WordCount = 0;
	}
}
