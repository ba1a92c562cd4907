/*
 * Builds an on-disk full-text search index from a web site, a single file or a directory tree.
 * DoScanPages checks the IndexInstructions, opens the output files and calls DoScan. DoScan keeps
 * a queue of URLtoParse items and gives each page to a parser for its file type. The parser calls
 * back into Tag, Attribute, TaggedText, PlainText and Comment, and text then flows through
 * SplitIntoWords, PreProcessWord and StoreWord into the m_lcwords tables. At each page end,
 * page-list entries are chained in a temporary file and word positions go to the position files;
 * after the crawl, DoScan rewrites everything into the final tables and a system header.
 * DoScanPages always nulls the object's state at the end, so each instance serves one run.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Net;
using System.Text;
using System.Reflection;
using com.belmerix.util;

namespace com.belmerix.findex {
	
	/// <seealso cref="ParseHTML"></seealso>
	/// <seealso cref="ParseTXT"></seealso>
	/// <seealso cref="ParsePDF"></seealso>
	/// <seealso cref="ParseDOC"></seealso>
	/// <seealso cref="ParseXLS"></seealso>
	/// <seealso cref="ParsePPT"></seealso>
	/// <seealso cref="ParseImage"></seealso>
	/// <seealso cref="ParsePUB"></seealso>
	
	public sealed class FullTextScanner: ParseHandler {
		internal const string Space = " ";
		internal const string EmptyString = "";
		/// <summary>
		/// Starting capacity of the stop-word table only; the Hashtable grows past it as more stop
		/// words are read.
		/// </summary>
		private const int STOPWORDS_HASHTABLE_SIZE = 47;
		/// <summary>
		/// Values kept in m_TagState. TAG_TITLE is the only positive one, and Tag also returns it
		/// while inside a title. Tag resets every negative state to 0 when the next tag begins, so
		/// attribute state from one tag never leaks into the next.
		/// </summary>
		private const int TAG_TITLE = 1;
		private const int TAG_TITLE_ENDED = -1;
		private const int TAG_A = -2;
		private const int TAG_FRAME = -3;
		private const int TAG_META = -4;
		private const int TAG_ANOTHER = -5;
		private const int TAG_DIV = -6;
		private const int TAG_IMG = -7;
		private const int TAG_BODY = -8;
		private const int TAG_BASE = -9;

		/// <summary>
		/// Checked after each page in the DoScan loop; DoScanPages clears it before scanning and
		/// AbortNow reports it to parsers.
		/// </summary>
		public bool m_UserAbortNow;
		private string m_ErrorReport;
		public string m_Description;
		public string m_FileBaseURL;
		public string m_InitialSource;
		private URLtoParse m_ParseURL;
		private System.IO.Stream m_InputFile;
		/// <summary>
		/// Set once a title tag is seen. When ii.IgnorePage is on, SplitIntoWords drops text and
		/// ProcessHrefTagEnd drops links until this is true.
		/// </summary>
		private bool m_GotTitle;
		private int m_TagState;
		private bool m_InHeading;
		/// <summary>
		/// m_IgnoreText hides all text until a matching close tag, m_IgnoreTextOnly until "/div",
		/// and m_IgnoreTextInAbstract still indexes words but keeps them out of the abstract. The
		/// m_Last copy lags one word, to match the one-word delay in PreProcessWord.
		/// </summary>
		private bool m_IgnoreText;
		private bool m_IgnoreTextOnly;
		private bool m_IgnoreTextInAbstract;
		private bool m_LastIgnoreTextInAbstract;
		/// <summary>
		/// Set by a noframes tag. While set, words are not stored at all, and once the abstract is
		/// full PreProcessWord also turns on m_IgnoreText.
		/// </summary>
		private bool m_OnlyStoreAbstract;
		/// <summary>
		/// Set and cleared by on/off HTML comments (see Comment). The first hides text and the
		/// second stops links from being queued.
		/// </summary>
		private bool m_IgnoreTextComment;
		private bool m_NoFollowLinksComment;
		/// <summary>
		/// Attribute buffers filled by Attribute while a tag is open and read by TagEnd when the
		/// tag closes.
		/// </summary>
		private string m_AttREL;
		private string m_AttHREF;
		private string m_AttTarget;
		private string m_AttMetaContents;
		private string m_AttImgSrc;
		private string m_AttImgAlt;
		private string m_AttMetaHttpEquiv;
		private string m_AttMetaName;
		/// <summary>
		/// Count of named anchors seen so far on the current page. Each word records the value
		/// current when it was read, and entries store numbers above 31 as 0.
		/// </summary>
		private short m_CurrentAnchorNo;
		/// <summary>
		/// Abstract under construction, the priority of its last word and how many words it holds,
		/// against the limit ii.AbstractWords.
		/// </summary>
		private string m_CurrentAbstract;
		private sbyte m_CurrentAbstractPriority;
		private int m_CurrentAbstractWordCount;
		private bool m_GotAbstract;
		/// <summary>
		/// Set by block tags such as br or p. It is copied to the "last" flag along with the word,
		/// so a space goes into the abstract before that word's text.
		/// </summary>
		private bool m_ForceAbstractLinefeed;
		private bool m_LastForceAbstractLinefeed;
		/// <summary>
		/// Word position on the current page. FindOrCreatePage sets it to -1 and PreProcessWord
		/// raises it per word, so the first word gets position 0. EndPage also uses it to pick the
		/// width of the position table.
		/// </summary>
		internal int m_WordNo;
		private bool m_isFirstWord;
		/// <summary>
		/// m_RobotsNoIndex hides the page's words, fields and text. m_RobotsNoIndexOverride comes
		/// from include/exclude matching and keeps noindex on even if a robots meta tag says
		/// "index".
		/// </summary>
		private bool m_RobotsNoFollowLinks;
		private bool m_RobotsNoIndex;
		private bool m_RobotsNoIndexOverride;
		/// <summary>
		/// Seconds to sleep before fetching each page, taken from robots.txt and capped at 60.
		/// </summary>
		private int m_CrawlDelay;
		/// <summary>
		/// One cookie container shared by every request in the run, so cookies set by one page go
		/// out with later ones.
		/// </summary>
		private System.Net.CookieContainer m_cookies;
		internal System.Collections.Hashtable m_lcStopWords;
		/// <summary>
		/// Two-level word table. The key is the lowercase form, and each WordList maps exact
		/// spellings to a PriorityList, which holds one PageList per priority.
		/// </summary>
		public System.Collections.Hashtable m_lcwords;
		/// <summary>
		/// m_AllWordCount counts distinct exact spellings. m_WordListBaseLen sums their UTF-8
		/// lengths plus one byte each, and later sets the width of word-list pointers.
		/// </summary>
		private int m_AllWordCount;
		private int m_WordListBaseLen;
		private int m_PriorityCount;
		/// <summary>
		/// ScanPage records of indexed pages, written to the pages file in list order after the
		/// crawl.
		/// </summary>
		internal System.Collections.ArrayList pages;
		public int m_PageCount;
		/// <summary>
		/// Byte offset in the anchor-names file where the next anchor name will start.
		/// </summary>
		private int m_anchornameptr;
		/// <summary>
		/// PageLists touched on the current page; WritePLsForPage flushes each one's entry for this
		/// page.
		/// </summary>
		internal System.Collections.ArrayList m_lcPageListsOnPage;
		/// <summary>
		/// m_Fields holds MetaField objects sorted by lowercase name. m_PageFields holds this
		/// page's field values, which are split into words when the page ends.
		/// </summary>
		internal System.Collections.ArrayList m_Fields;
		internal System.Collections.ArrayList m_FieldsPageListEntries;
		internal System.Collections.ArrayList m_PageFields;
		/// <summary>
		/// While true, StoreWord adds one extra to m_WordNo after storing a position, which leaves
		/// a gap between field values.
		/// </summary>
		internal bool m_IncWordNoForFieldSeparator;
		private int m_TotalFileCount;
		/// <summary>
		/// Byte offset of the next entry in the final page-list file.
		/// </summary>
		private int m_pagelistptr;
		/// <summary>
		/// Byte widths for page numbers and for offsets into each position table, chosen from the
		/// final counts.
		/// </summary>
		private short m_PageNoBytes;
		private short m_posn1size;
		private short m_posn2size;
		private short m_posn4size;
		private int m_PriorityNo;
		private short m_plpsize;
		private short m_prionosize;
		/// <summary>
		/// FIFO queue of pages still to fetch, and the sources already handled (lowercased unless
		/// case is significant), which stops a page being parsed twice.
		/// </summary>
		internal System.Collections.ArrayList m_PagesToParse;
		internal System.Collections.ArrayList m_Parsed;
		/// <summary>
		/// Per-type extension lists and wildcard items built by WildFileSpec.AddDirExtensions.
		/// GetFileType and CheckFileType match names against them.
		/// </summary>
		internal System.Collections.ArrayList m_HTML_ExtensionsArray;
		internal System.Collections.ArrayList m_TXT_ExtensionsArray;
		internal System.Collections.ArrayList m_PDF_ExtensionsArray;
		internal System.Collections.ArrayList m_DOC_ExtensionsArray;
		internal System.Collections.ArrayList m_XLS_ExtensionsArray;
		internal System.Collections.ArrayList m_PPT_ExtensionsArray;
		internal System.Collections.ArrayList m_Image_ExtensionsArray;
		internal System.Collections.ArrayList m_PUB_ExtensionsArray;
		internal System.Collections.ArrayList m_HTML_WildItems;
		internal System.Collections.ArrayList m_TXT_WildItems;
		internal System.Collections.ArrayList m_PDF_WildItems;
		internal System.Collections.ArrayList m_DOC_WildItems;
		internal System.Collections.ArrayList m_XLS_WildItems;
		internal System.Collections.ArrayList m_PPT_WildItems;
		internal System.Collections.ArrayList m_Image_WildItems;
		internal System.Collections.ArrayList m_PUB_WildItems;
		/// <summary>
		/// Base URL prefix and its length, as split from the initial source; pages inside it are
		/// stored relative to it.
		/// </summary>
		private string m_BaseURL;
		private int m_BaseURLlen;
		/// <summary>
		/// Base URL numbers are 1-based and 0 means none. A phd-spy-rebase meta tag can add more,
		/// up to 254.
		/// </summary>
		private short m_BaseUrlNo;
		private short m_MaxBaseUrlNo;
		private System.Collections.ArrayList m_BaseUrls;
		private bool m_BaseURLhasSubDir;
		private string m_BaseURLhost;
		private string m_BaseURLsubdir;
		public bool m_DescriptionGotFromTitle;
		private int m_errors;
		/// <summary>
		/// Bytes returned by the parsers; turned into kilobytes at the end for the size report.
		/// </summary>
		private long m_TotalBytesScanned;
		public string m_ErrorList;
		/// <summary>
		/// Position tables whose entries are 1, 2 or 4 bytes wide. The offsets count entries, not
		/// bytes.
		/// </summary>
		private System.IO.Stream m_Posn1File;
		private System.IO.Stream m_Posn2File;
		private System.IO.Stream m_Posn4File;
		private int m_CurrentPosn1Offset;
		private int m_CurrentPosn2Offset;
		private int m_CurrentPosn4Offset;
		private System.IO.Stream m_PagesFile;
		private System.IO.Stream m_AnchorsFile;
		private System.IO.Stream m_PageNamesFile;
		private System.IO.Stream m_AnchorNamesFile;
		private System.IO.Stream m_BaseURLNamesFile;
		private System.IO.Stream m_AbstractsFile;
		private System.IO.Stream m_PageListFile;
		private System.IO.Stream m_PriorityListFile;
		private System.IO.Stream m_WordListFile;
		private System.IO.Stream m_WordHashFile;
		private System.IO.Stream m_SystemFile;
		/// <summary>
		/// m_bufEndWord carries a word cut off at the end of one SplitIntoWords call so the next
		/// call can finish it.
		/// </summary>
		private System.Text.StringBuilder m_bufSplitWord;
		private System.Text.StringBuilder m_bufSeparators;
		private bool m_EndWordNotComplete;
		private sbyte m_EndWordPriority;
		private System.Text.StringBuilder m_bufEndWord;
		private string m_PreprocessWordWithSeparators;
		private string m_PreprocessWordLC;
		/// <summary>
		/// State of the word read before the current one. PreProcessWord stores words one step
		/// late, so the next word can decide whether the previous word's position is kept.
		/// </summary>
		private bool m_LastWasStopWord;
		private bool m_LastWasEndOfSentence;
		private string m_LastWord;
		private string m_LastWordLC;
		private string m_LastWordWithSeparators;
		private sbyte m_LastWordPriority;
		private short m_LastAnchorNo;
		private int m_PageWordCount;
		private bool m_PrevWasStopWord;
		private bool m_PrevWasEndOfSentence;

		/// <summary> The wrapper object used to provide the error stream (in non quiet mode)
		/// </summary>
		public System.IO.TextWriter ErrorStream {
			// Returns null when QuietMode is 2 or more, so callers must check before writing.
			get {
				if (findex.QuietMode < 2) {
					return findex.ErrStream;
				}
				return null;
			}
		}
		
		/// <summary> If greater than zero, the time limit (in minutes) after which the scanning
		/// will stop and the index database will be written.  FullTextScanner asks
		/// to be notified of the expiry of this time limit.
		/// </summary>
		public int TimeLimit = 0;
		
		/// <summary> If greater than zero, the number of files scanned that will cause
		/// scanning to stop and the index database to be written.
		/// FullTextScanner asks to be notified when this number of files is reached.
		/// </summary>
		public int FileLimit = 0;		
		
		/// <summary>
		/// the belmerix.fis.Find object which invoked us
		/// </summary>
		private Findex findex = null;
		private System.String FindexVersion = null;
		
		/// <summary> The search page, undefined until we scan it!</summary>
		/// <seealso cref="belmerix.fis.Find"></seealso>
		public System.String m_SearchPage = "";

		/// <summary> The IndexInstructions object passed in from belmerix.fis.Find.</summary>
		/// <seealso cref="belmerix.fis.Find"></seealso>
		/// <seealso cref="belmerix.fis.IndexInstructions"></seealso>
		internal IndexInstructions ii = null;
		
		/// <summary>
		/// Parsed include, exclude and robots.txt disallow patterns. Each entry is an ArrayList of
		/// wildcard items, and the counts avoid matching against empty lists.
		/// </summary>
		internal System.Collections.ArrayList m_Include_WildItems = null;
		private int m_NumIncludes = 0;
		internal System.Collections.ArrayList m_Exclude_WildItems = null;
		private int m_NumExcludes = 0;
		internal System.Collections.ArrayList m_Robots_Disallow_WildItems = null;
		private int m_NumRobotsDisallows = 0;
		/// <summary>
		/// href of a base tag on the current page; ParseInto puts it in front of relative links.
		/// </summary>
		private System.String m_BaseTag = null;
		internal ScanPage m_CurrentPage = null;
		
		private System.Net.CredentialCache m_CredentialCache = null;

		/// <summary> Flag recording whether m_Description was actually set from an Index Instruction</summary>
		public System.Boolean m_DescriptionWasSet = false;
		
		private System.IO.Stream m_StopWordsFile = null;
		private System.IO.Stream m_FieldsFile = null;
		private System.IO.Stream m_FieldsWordListFile = null;
		private System.IO.Stream m_PageTextFile = null;
		/// <summary>
		/// Temporary chain file of page-list entries. It shares the .his name that the system
		/// header takes over at the end of DoScan.
		/// </summary>
		internal System.IO.Stream m_TempPageListFile = null;
		
		/// <summary>
		/// Plain text of the current page, written to the page-text file unless the page is
		/// noindex. The flag lets WritePageText collapse runs of spaces across calls.
		/// </summary>
		private System.Text.StringBuilder m_PlainText = null;
		private System.Boolean LastPageTextCharWasSpace = false;
		
		/// <summary>
		/// Sentinel word passed to PreProcessWord at page end. It pushes the last real word through
		/// the one-word delay, and it is never stored itself because Parse2 resets m_isFirstWord
		/// for the next page.
		/// </summary>
		private static readonly StringBuilder bufAnyEndWord = new StringBuilder(" xxyyz");
		/// <summary>
		/// The 1970 epoch in milliseconds (ticks / 10000), used to turn DateTime values into
		/// seconds since 1970.
		/// </summary>
		private static long JavaTimeStartMillis = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks / 10000;
		
		/// <summary>
		/// Sent in the User-Agent header and matched against User-Agent lines in robots.txt.
		/// </summary>
		private static readonly System.String BotName = "FindInSiteBot";
		private System.String UserAgent = null;

		/// <summary> Create a FullTextScanner object associated with a specific belmerix.fis.Find object.
		/// 
		/// </summary>
		/// <param name="_findex">   the belmerix.fis.Find object
		/// 
		/// </param>
		/// <param name="_ii">       the IndexInstructions for our next run
		/// 
		/// </param>
		/// <param name="CallerURL"> A URL given to us by the caller which identifies
		/// the caller.  This is provided because some robots may be
		/// checked to ensure that the caller has a directory page on
		/// the web that includes a link back to their robot's page.
		/// This method affects the User-Agent header which we send if
		/// scanning webpages.
		/// </param>
		public FullTextScanner(Findex _findex, IndexInstructions _ii, System.String CallerURL) {
			this.findex = _findex;
			ii = _ii;
			
			// The EUC and JIS character-set tables are set up here, before any parser can need
			// them.
			CharSetEUC.init();
			CharSetJIS.init();
			
			m_DescriptionGotFromTitle = false;
			// Fresh word and stop-word tables for this instance; DoScan fills them.
			m_lcwords = new System.Collections.Hashtable();
			m_lcStopWords = new System.Collections.Hashtable(STOPWORDS_HASHTABLE_SIZE);
			m_InputFile = null;
			
			System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			// The index build's version comes from the executing assembly and forms part of the
			// default User-Agent.
			FindexVersion = a.GetName().Version.ToString();
			if (ii.UserAgent != null) {
				UserAgent = ii.UserAgent;
			}
			else {
				// Default agent is the bot name, '/', then the assembly version. A parenthesised
				// part follows with a fixed info link and, if given, the caller's URL, closed at
				// the end.
				UserAgent = BotName + "/" + FindexVersion;
			}
			UserAgent = UserAgent + " (http://www.crawler-info.example/findinsite/bot.htm";
			if (CallerURL != null) {
				UserAgent = UserAgent + " " + CallerURL;
			}
			UserAgent = UserAgent + ")";
		}
		
		/// <summary> This is the place where the real action happens.  We have at this stage
		/// checked the parameters in the object, such as ScanURL, IncludeFiles, ExcludeFiles,
		/// and so on.  We then open all or some of the pages specified in ScanURL, and
		/// save wanted words and 'hyperlink' it to the pages.
		/// </summary>
		/// <returns> a suitable status code.
		/// </returns>
		public int DoScanPages() {
			int i;
			
			// Static back-reference used by WildFileSpec. A second scanner would replace it, so
			// only the latest instance is seen there.
			WildFileSpec.thisFullTextScanner = this;
			
			if (findex == null) {
				throw new System.Exception("FullTextScanner: null findex");
			}
			if (ii == null) {
				throw new System.Exception("FullTextScanner: null ii");
			}
			
			m_Description = ii.Description;
			// SaveAsFile stands in for SaveAsPath. When both are null, 12 is returned before any
			// file is opened.
			if (ii.SaveAsPath == null) {
				if (ii.SaveAsFile == null) {
					return 12;
				}
				ii.SaveAsPath = ii.SaveAsFile;
			}
			
			// Any nonzero result from the instruction check is passed straight back to the caller.
			i = ii.CheckIndexInstructions();
			if (i != 0)
				return i;
			
			// All paths use forward slashes from here on, so the later LastIndexOf('/') splits
			// also work on Windows paths.
			ii.SaveAsPath = ii.SaveAsPath.Replace('\\', '/');
			if (ii.ScanFilename != null) {
				ii.ScanFilename = ii.ScanFilename.Replace('\\', '/');
            }
            if (ii.ScanDirectory != null) {
				ii.ScanDirectory = ii.ScanDirectory.Replace('\\', '/');
            }
            if (ii.ScanURL != null) {
				ii.ScanURL = ii.ScanURL.Replace('\\', '/');
            }
			
			// A directory scan needs a trailing '/' and an existing directory; otherwise 11 is
			// returned.
			if (ii.ScanType == fisScanType.directory) {
				if (!(ii.ScanDirectory.EndsWith("/"))) {
					ii.ScanDirectory = ii.ScanDirectory + "/";
				}
				System.IO.FileInfo f2 = new System.IO.FileInfo(ii.ScanDirectory);
				if (f2 == null || !System.IO.Directory.Exists(f2.FullName)) {
					if (findex.QuietMode < 2) {
						findex.ErrStream.WriteLine("Scan directory invalid: " + ii.ScanDirectory);
					}
					return 11;
				}
				f2 = null;
			}
			
			System.String RelFilename, SaveAsPath;
			int LastSlashPosn;
			
			// For file and directory scans, works out the path from the save location to the
			// scanned source. Example: ScanDirectory "C:/site/docs/" with SaveAsPath
			// "C:/site/index.his" gives "docs/", which becomes m_FileBaseURL. MakeRelativePath
			// returns null on a different drive, and m_FileBaseURL then stays unset.
			if (ii.ScanType == fisScanType.file || ii.ScanType == fisScanType.directory) {
				RelFilename = ii.ScanType == fisScanType.file ? ii.ScanFilename : ii.ScanDirectory;
				SaveAsPath = ii.SaveAsPath;
				if (ii.SaveAsFileBase != null) {
					SaveAsPath = ii.SaveAsFileBase;
				}
				RelFilename = MakeRelativePath(RelFilename, SaveAsPath, ii.CaseSignificant);
				if (RelFilename != null) {
					LastSlashPosn = RelFilename.LastIndexOf('/');
					if (LastSlashPosn != -1) {
						RelFilename = RelFilename.Substring(0, LastSlashPosn + 1);
						m_FileBaseURL = RelFilename;
					}
				}
			}
			
			if (m_Description == null)
				m_Description = "";
			
			// True only when the instructions gave a description. TaggedText then won't replace it
			// with a page title.
			m_DescriptionWasSet = m_Description.Length != 0;
			
			// Null specs give null lists and a count of 0, so MatchIncludeExclude skips them.
			m_Include_WildItems = ParseIncludeExclude(ii.sInclude);
			m_NumIncludes = 0;
			if (m_Include_WildItems != null) {
				m_NumIncludes = m_Include_WildItems.Count;
			}
			m_Exclude_WildItems = ParseIncludeExclude(ii.sExclude);
			m_NumExcludes = 0;
			if (m_Exclude_WildItems != null) {
				m_NumExcludes = m_Exclude_WildItems.Count;
			}
			
			// A dot counts as an extension only after the last slash. "out/index.his" becomes
			// "out/index", "out.v2/index" is used as is, and any other extension gives 100.
			int lastslash = ii.SaveAsPath.LastIndexOf('/');
			int lastdot = ii.SaveAsPath.LastIndexOf('.');
			if (lastslash > lastdot)
				lastdot = -1;
			
			if (lastdot != -1) {
				System.String ext = ii.SaveAsPath.Substring(lastdot + 1).ToLower();
				if (!ext.Equals("his")) {
					ReportError("Scan save as filename (" + ii.SaveAsPath + ") must end with '.his'");
					return 100;
				}
				ii.SaveAsPath = ii.SaveAsPath.Substring(0, lastdot);
			}
			
			try {
                // FileMode.Create truncates any index left by an earlier run under the same base
                // name.
                m_Posn1File = new System.IO.FileStream(ii.SaveAsPath + ".hi1", System.IO.FileMode.Create);
                m_Posn2File = new System.IO.FileStream(ii.SaveAsPath + ".hi2", System.IO.FileMode.Create);
                m_Posn4File = new System.IO.FileStream(ii.SaveAsPath + ".hi4", System.IO.FileMode.Create);
                
				// data files - individual records big and small
                m_PageNamesFile = new System.IO.FileStream(ii.SaveAsPath + ".hin", System.IO.FileMode.Create);
                m_PagesFile = new System.IO.FileStream(ii.SaveAsPath + ".hip", System.IO.FileMode.Create);
                
                m_AnchorNamesFile = new System.IO.FileStream(ii.SaveAsPath + ".hiz", System.IO.FileMode.Create);
                m_AnchorsFile = new System.IO.FileStream(ii.SaveAsPath + ".hia", System.IO.FileMode.Create);
                
                m_BaseURLNamesFile = new System.IO.FileStream(ii.SaveAsPath + ".hib", System.IO.FileMode.Create);
                
                m_AbstractsFile = new System.IO.FileStream(ii.SaveAsPath + ".hic", System.IO.FileMode.Create);
                
                m_PageListFile = new System.IO.FileStream(ii.SaveAsPath + ".him", System.IO.FileMode.Create);
                
                m_PriorityListFile = new System.IO.FileStream(ii.SaveAsPath + ".hiq", System.IO.FileMode.Create);
                
                m_WordListFile = new System.IO.FileStream(ii.SaveAsPath + ".hiw", System.IO.FileMode.Create);
                
                m_WordHashFile = new System.IO.FileStream(ii.SaveAsPath + ".hih", System.IO.FileMode.Create);
                
                // The stop-word copy (.hio) is only written when stop words are kept out of the
                // index.
                if (!ii.StoreStopWords)
                    m_StopWordsFile = new System.IO.FileStream(ii.SaveAsPath + ".hio", System.IO.FileMode.Create);
                
                m_FieldsFile = new System.IO.FileStream(ii.SaveAsPath + ".hif", System.IO.FileMode.Create);
                m_FieldsWordListFile = new System.IO.FileStream(ii.SaveAsPath + ".hig", System.IO.FileMode.Create);
				
                m_PageTextFile = new System.IO.FileStream(ii.SaveAsPath + ".hix", System.IO.FileMode.Create);
				
                // Temporary page-list chains; DoScan closes this and reuses the name for the
                // system header.
                m_TempPageListFile = new System.IO.FileStream(ii.SaveAsPath + ".his", System.IO.FileMode.Create);
			}
			catch (System.Exception e) {
				ReportError("Unable to open one of the Search database output files: " + e);
				return 100;
			}
			
			int status;
			
			try {
				m_CurrentPosn1Offset = 0; m_CurrentPosn2Offset = 0; m_CurrentPosn4Offset = 0;
				// The lead zero byte puts the first record in each of these files at offset 1, so
				// page-text offsets taken from Position start at 1.
				m_BaseURLNamesFile.WriteByte(0);
				m_PageTextFile.WriteByte(0);
				
				m_HTML_ExtensionsArray = new System.Collections.ArrayList(4);
				m_TXT_ExtensionsArray = new System.Collections.ArrayList(4);
				m_PDF_ExtensionsArray = new System.Collections.ArrayList(4);
				m_DOC_ExtensionsArray = new System.Collections.ArrayList(4);
				m_XLS_ExtensionsArray = new System.Collections.ArrayList(4);
				m_PPT_ExtensionsArray = new System.Collections.ArrayList(4);
				m_Image_ExtensionsArray = new System.Collections.ArrayList(4);
				m_PUB_ExtensionsArray = new System.Collections.ArrayList(4);
				
				m_HTML_WildItems = new System.Collections.ArrayList(4);
				m_TXT_WildItems = new System.Collections.ArrayList(4);
				m_PDF_WildItems = new System.Collections.ArrayList(4);
				m_DOC_WildItems = new System.Collections.ArrayList(4);
				m_XLS_WildItems = new System.Collections.ArrayList(4);
				m_PPT_WildItems = new System.Collections.ArrayList(4);
				m_Image_WildItems = new System.Collections.ArrayList(4);
				m_PUB_WildItems = new System.Collections.ArrayList(4);
				
				// Each enabled type needs a non-empty file specification; a true result from
				// AddDirExtensions is treated as none found and aborts with 100.
				if (ii.ParseHTML && WildFileSpec.AddDirExtensions(m_HTML_ExtensionsArray, m_HTML_WildItems, ii.HTML_Files)) {
					ReportError("unexpectedly found no HTML files specified");
					return 100;
				}
				if (ii.ParseTXT && WildFileSpec.AddDirExtensions(m_TXT_ExtensionsArray, m_TXT_WildItems, ii.TXT_Files)) {
					ReportError("unexpectedly found no TXT files specified");
					return 100;
				}
				if (ii.ParsePDF && WildFileSpec.AddDirExtensions(m_PDF_ExtensionsArray, m_PDF_WildItems, ii.PDF_Files)) {
					ReportError("unexpectedly found no PDF files specified");
					return 100;
				}
				if (ii.ParseDOC && WildFileSpec.AddDirExtensions(m_DOC_ExtensionsArray, m_DOC_WildItems, ii.DOC_Files)) {
					ReportError("unexpectedly found no DOC files specified");
					return 100;
				}
				if (ii.ParseXLS && WildFileSpec.AddDirExtensions(m_XLS_ExtensionsArray, m_XLS_WildItems, ii.XLS_Files)) {
					ReportError("unexpectedly found no XLS files specified");
					return 100;
				}
				if (ii.ParsePPT && WildFileSpec.AddDirExtensions(m_PPT_ExtensionsArray, m_PPT_WildItems, ii.PPT_Files)) {
					ReportError("unexpectedly found no PPT files specified");
					return 100;
				}
				if (ii.ParseImage && WildFileSpec.AddDirExtensions(m_Image_ExtensionsArray, m_Image_WildItems, ii.Image_Files)) {
					ReportError("unexpectedly found no Image files specified");
					return 100;
				}
				if (ii.ParsePUB && WildFileSpec.AddDirExtensions(m_PUB_ExtensionsArray, m_PUB_WildItems, ii.PUB_Files)) {
					ReportError("unexpectedly found no PUB files specified");
					return 100;
				}
				// Extra registered parsers get their own extension and wildcard lists, built the
				// same way as the built-in ones.
				if (ii.parsers != null) {
					int n = ii.parsers.Count;
					for (int pno = 0; pno < n; pno++) {
						fisParserInfo pi = (fisParserInfo) ii.parsers[pno];
						if (pi.enabled) {
							pi.ExtensionsArray = new System.Collections.ArrayList(4);
							pi.WildItems = new System.Collections.ArrayList(4);
							if (WildFileSpec.AddDirExtensions(pi.ExtensionsArray, pi.WildItems, pi.filespec)) {
								ReportError("unexpectedly found no " + pi.name + " files specified");
								return 100;
							}
						}
					}
				}

				m_ErrorReport = "";
				
				switch (ii.ScanType) {
                    case fisScanType.file:
						m_InitialSource = ii.ScanFilename;
						m_InitialSource = m_InitialSource.Replace('\\', '/');
						break;
                    case fisScanType.url:
						m_InitialSource = ii.ScanURL;
						break;
                    case fisScanType.directory:
						// The value written at the end of DoScan joins the directory, levels and
						// HTML spec with ';', so a ';' inside the directory would be ambiguous.
						if (ii.ScanDirectory.IndexOf(';') != - 1) {
							ReportError("unexpectedly found semi-colon in ScanDirectory");
							return 100;
						}
						m_InitialSource = ii.ScanDirectory;
						m_InitialSource = m_InitialSource.Replace('\\', '/');
						// Only built-in extension lists are counted here; a directory scan that
						// relies only on registered parsers is rejected.
						if ((m_HTML_ExtensionsArray.Count + m_TXT_ExtensionsArray.Count + m_PDF_ExtensionsArray.Count + m_DOC_ExtensionsArray.Count + m_PPT_ExtensionsArray.Count + m_XLS_ExtensionsArray.Count + m_Image_ExtensionsArray.Count + m_PUB_ExtensionsArray.Count) == 0) {
							ReportError("unexpectedly found no directory files specified");
							return 100;
						}
						// Directory scans always allow "../" paths, which Parse would otherwise
						// drop.
						ii.ParseUpHierarchy = true;
						break;
				}
				
				m_InitialSource = Fts.Normalise(m_InitialSource);
				
				m_UserAbortNow = false;
				// DoScan returns a positive code on early failure, or minus the number of reported
				// problems.
				status = DoScan();
				
				//
				// Output post-run information
				//
				
				if (findex.QuietMode < 2 && m_ErrorReport != null)
					findex.OutStream.WriteLine(m_ErrorReport);
				
				return status;
			}
			catch (System.Exception e) {
				findex.ErrStream.WriteLine("");
				findex.ErrStream.WriteLine("Unexpected exception: " + e.Message);
                findex.ErrStream.Write(e.StackTrace);
                findex.ErrStream.Flush();
                findex.ErrStream.WriteLine("");
				if (e.InnerException != null) {
					findex.ErrStream.WriteLine(".. inner exception: " + e.InnerException.Message);
					findex.ErrStream.Write(e.InnerException.StackTrace);
					findex.ErrStream.WriteLine("");
					findex.ErrStream.Flush();
				}
				return 5;
			}
			finally {
	            if (m_SystemFile != null) {
	                m_SystemFile.Close();
	            }
				if (m_Posn1File != null) {
	                m_Posn1File.Close(); }
				if (m_Posn2File != null) {
	                m_Posn2File.Close(); }
				if (m_Posn4File != null) {
	                m_Posn4File.Close(); }
				if (m_PagesFile != null) m_PagesFile.Close();
				if (m_AnchorsFile != null) m_AnchorsFile.Close();
				if (m_PageNamesFile != null) m_PageNamesFile.Close();
				if (m_AnchorNamesFile != null) m_AnchorNamesFile.Close();
				if (m_BaseURLNamesFile != null) m_BaseURLNamesFile.Close();
				if (m_AbstractsFile != null) m_AbstractsFile.Close();
				if (m_PageListFile != null) m_PageListFile.Close();
				if (m_PriorityListFile != null) m_PriorityListFile.Close();
				if (m_WordListFile != null) m_WordListFile.Close();
				if (m_WordHashFile != null) m_WordHashFile.Close();
				if (m_StopWordsFile != null) m_StopWordsFile.Close();
				if (m_FieldsFile != null) m_FieldsFile.Close();
				if (m_FieldsWordListFile != null) m_FieldsWordListFile.Close();
				if (m_PageTextFile != null) {
	                m_PageTextFile.Close(); }
				if (m_TempPageListFile != null) {
	                m_TempPageListFile.Close();
	            }
				NullifyEverything();
			}
		}
		
		/// <summary>
		/// Drops references to streams, lists and the caller so they can be collected. Later calls
		/// that use findex or ii will fail.
		/// </summary>
		private void  NullifyEverything() {
			ii = null;
			m_Include_WildItems = null;
			m_Exclude_WildItems = null;
			m_Robots_Disallow_WildItems = null;
			m_ParseURL = null;
			m_InputFile = null;
			m_CurrentPage = null;
			m_cookies = null;
			m_CredentialCache = null;
			m_lcStopWords = null;
			pages = null;
			m_lcPageListsOnPage = null;
			m_Fields = null;
			m_FieldsPageListEntries = null;
			m_PageFields = null;
			m_PagesToParse = null;
			m_Parsed = null;
			m_HTML_ExtensionsArray = null;
			m_TXT_ExtensionsArray = null;
			m_PDF_ExtensionsArray = null;
			m_DOC_ExtensionsArray = null;
			m_XLS_ExtensionsArray = null;
			m_PPT_ExtensionsArray = null;
			m_Image_ExtensionsArray = null;
			m_PUB_ExtensionsArray = null;
			m_HTML_WildItems = null;
			m_TXT_WildItems = null;
			m_PDF_WildItems = null;
			m_DOC_WildItems = null;
			m_XLS_WildItems = null;
			m_PPT_WildItems = null;
			m_Image_WildItems = null;
			m_PUB_WildItems = null;
			m_BaseUrls = null;
			m_Posn1File = null;
			m_Posn2File = null;
			m_Posn4File = null;
			m_PagesFile = null;
			m_AnchorsFile = null;
			m_PageNamesFile = null;
			m_AnchorNamesFile = null;
			m_BaseURLNamesFile = null;
			m_AbstractsFile = null;
			m_PageListFile = null;
			m_PriorityListFile = null;
			m_WordListFile = null;
			m_WordHashFile = null;
			m_SystemFile = null;
			m_StopWordsFile = null;
			m_FieldsFile = null;
			m_FieldsWordListFile = null;
			m_PageTextFile = null;
			m_TempPageListFile = null;
			m_bufSplitWord = null;
			m_bufSeparators = null;
			m_bufEndWord = null;
			m_PlainText = null;
			findex = null;
		}		

		private System.Collections.ArrayList ParseIncludeExclude(System.String spec) {
			
			if (spec == null)
				return null;
			
			if (!ii.CaseSignificant || ii.ScanType == fisScanType.directory)
				spec = spec.ToLower();
			
			System.Collections.ArrayList list = new System.Collections.ArrayList(4);
			
			if (spec.StartsWith("@")) {
				
				spec = spec.Substring(1);
				try {
					System.IO.TextReader inputFile = new System.IO.StreamReader(spec);
					
					if (inputFile == null) {
						if (findex.QuietMode == 0) {
							findex.OutStream.WriteLine("Could not open file: " + spec);
						}
						return null;
					}
					
					System.String line;
					
					while ((line = inputFile.ReadLine()) != null) {
						
						if (line.Length <= 0)
							continue;
						
						System.Collections.ArrayList iareitem = 
							new System.Collections.ArrayList(4);
						WildFileSpec.GetWildFileSpecItems(line, iareitem);
						list.Add(iareitem);
					}
					
					inputFile.Close();
				}
				catch (System.IO.IOException e) {
					if (findex.QuietMode == 0) {
						findex.OutStream.WriteLine("Include or Exclude file exception (" + spec + "): " + e);
					}
				}
			}
			else {
				com.belmerix.util.PHDStringTokenizer pst =
					new com.belmerix.util.PHDStringTokenizer(spec, ";", true);
				
				while (pst.hasMoreTokens()) {
					System.String token = pst.nextToken();
					System.Collections.ArrayList iareitem =
						new System.Collections.ArrayList(4);
					WildFileSpec.GetWildFileSpecItems(token, iareitem);
					list.Add(iareitem);
				}
			}
			
			return list;
		}

		/// <summary> Parse the Credentials string which has been given in the IndexInstructions</summary>
		/// <returns> the parsed CredentialCache
		/// </returns>
		private System.Net.CredentialCache ParseCredentials() {
			
			if (ii.sCredentials == null)
				return null;
			
			if (ii.ScanType != fisScanType.url) {
				ReportError("Credentials only valid for URL indexing runs");
				return null;
			}
			
			System.Net.CredentialCache cc = new System.Net.CredentialCache();
			int n = 0;
			
			com.belmerix.util.PHDStringTokenizer pst =
				new com.belmerix.util.PHDStringTokenizer(ii.sCredentials, ";", true);
			while (pst.hasMoreTokens()) {
				System.String spec = pst.nextToken();
				com.belmerix.util.PHDStringTokenizer pst2 =
					new com.belmerix.util.PHDStringTokenizer(spec, ",", true);
				System.String username = null;
				if (pst2.hasMoreTokens()) {
					username = pst2.nextToken();
				}
				if (!pst2.hasMoreTokens()) {
					ReportError("Invalid format credential: " + spec);
					continue;
				}
				System.String password = pst2.nextToken();
				System.String path = null;
				if (pst2.hasMoreTokens()) {
					path = pst2.nextToken();
				}
				try {
					System.Net.NetworkCredential nc = new System.Net.NetworkCredential(username, password);
					System.Uri uri = new System.Uri(m_BaseURLhost + (path == null ? "" : path));
					cc.Add(uri, "Basic", nc);
					cc.Add(uri, "Digest", nc);
					n++;
				}
				catch (System.Exception e) {
					ReportError("Credential error: " + e.Message);
					continue;
				}
			}
			
			if (n == 0)
				return null;
			
			return cc;
		}
		
		/// <summary>
		/// Runs the crawl and then the post-processing passes. The order matters: page lists must
		/// be written before priority numbers exist, and priority numbers before the word list. The
		/// system header comes last because it records the other files' lengths.
		/// </summary>
		internal int DoScan() {
			System.DateTime startscantime = System.DateTime.Now;
			
			m_ParseURL = null;
			pages = new System.Collections.ArrayList(10);	// should be the final set of all pages
			m_PagesToParse = new System.Collections.ArrayList(10);
			m_Parsed = new System.Collections.ArrayList(10);
			m_errors = 0;
			m_ErrorList = "";
			m_TotalBytesScanned = 0;
			m_PageCount = 0;
			m_AllWordCount = 0;
			
			m_BaseUrls = new System.Collections.ArrayList(4);
			m_Fields = new System.Collections.ArrayList(4);
			m_FieldsPageListEntries = new System.Collections.ArrayList(10);
			m_CrawlDelay = 0;
			m_cookies = new System.Net.CookieContainer();
			
			try {
			// Each non-empty stop-word line is copied to .hio with CRLF and added as a key. The
			// stored value is always 1, and only the keys are looked up.
			if (!ii.StoreStopWords) {
				// Read as Latin-1, so each char is one byte of the file: the bytes go to .hio as they are
				// and FromUTF8 decodes them.
				System.IO.TextReader swf = new System.IO.StreamReader(ii.StopWordFile, System.Text.Encoding.GetEncoding(28591));
				if (swf == null) {
					m_ErrorReport = "Could not open stop words file: " + ii.StopWordFile;
					return 100;
				}
				
				int lastswpage = 1;
				try {
					System.String line;
					while ((line = swf.ReadLine()) != null) {
						int linelength = line.Length;
						if (linelength > 0) {
							sbyte[] bline = new sbyte[linelength];
							SupportClass.GetSBytesFromString(line, 0, linelength, ref bline, 0);
							byte[] tmpBline = SupportClass.ToByteArray(bline);
							m_StopWordsFile.Write(tmpBline, 0, (bline).Length);
							m_StopWordsFile.WriteByte((byte) 0x0D);
							m_StopWordsFile.WriteByte((byte) 0x0A);
							
							System.String swStr = Fts.FromUTF8(line);
							m_lcStopWords[swStr] = lastswpage;
						}
					}
				}
				catch (System.IO.IOException e) {
				}
				swf.Close();
			}
			
			m_WordListBaseLen = 0;
			m_PriorityCount = 0;
			m_anchornameptr = 0;
			
			if (ii.ScanType == fisScanType.url) {
				if (Fts.IsAbsoluteURL(m_InitialSource) > 0) {
					String lcisURL = m_InitialSource.ToLower();
					if (lcisURL.StartsWith("http://")) {
						lcisURL = lcisURL.Substring(7);
						if (lcisURL.IndexOf('/') == -1) {
							m_InitialSource = m_InitialSource + '/';
						}
					}
				}
				else {
					if (m_InitialSource.IndexOf('/') == -1)
						m_InitialSource = m_InitialSource + '/';
					m_InitialSource = "http://" + m_InitialSource;
				}
			}
			
			int SlashPosn;
			System.String FilenameBase;
            
			m_BaseURLhasSubDir = false;
			m_BaseURL = "";
			m_BaseURLlen = 0;
			SlashPosn = m_InitialSource.LastIndexOf('/');
			if (SlashPosn != -1) {
				m_BaseURL = m_InitialSource.Substring(0, SlashPosn + 1);
				m_BaseURLlen = m_BaseURL.Length;
				m_InitialSource = m_InitialSource.Substring(SlashPosn + 1);
			}
			
			m_BaseUrlNo = 0;
			m_MaxBaseUrlNo = 0;
			
			if (ii.ScanType == fisScanType.url) {
				m_BaseUrlNo = 1;
				m_MaxBaseUrlNo = 1;
				if (!ii.UseNoBaseURLs)
					Fts.WriteString(m_BaseURLNamesFile, m_BaseURL);
				m_BaseUrls.Add(m_BaseURL);
				
				System.String lcisURL = m_BaseURL.ToLower();
				if (lcisURL.StartsWith("http://")) {
					lcisURL = lcisURL.Substring(7, m_BaseURLlen - 1 - 7);
					int sposn = lcisURL.IndexOf('/');
					if (sposn != -1) {
						m_BaseURLhost = "http://" + lcisURL.Substring(0, sposn + 1);
						m_BaseURLhasSubDir = true;
						m_BaseURLsubdir = m_BaseURL.Substring(sposn + 8);
						SlashPosn = m_BaseURLsubdir.LastIndexOf('/');
						if (SlashPosn != -1) {
							m_BaseURLsubdir = m_BaseURLsubdir.Substring(0, SlashPosn + 1);
						}
					}
					else {
						// the base is the site's root
						m_BaseURLhost = m_BaseURL;
					}
				}
			}
			else if (m_FileBaseURL != null) {
				m_BaseUrlNo = 1;
				m_MaxBaseUrlNo = 1;
				if (!ii.UseNoBaseURLs)
					Fts.WriteString(m_BaseURLNamesFile, m_FileBaseURL);
				m_BaseUrls.Add(m_FileBaseURL);
			}
			
			// Must follow the host computation above, because credentials are registered under
			// m_BaseURLhost.
			m_CredentialCache = ParseCredentials();
			// A Disallow of the whole site or of the base directory stops the run with 100 before
			// anything is fetched.
			if (ii.ScanType == fisScanType.url && ii.ObeyRobots) {
				if (AddRobotsTXTtoExcludes(ii)) {
					m_ErrorReport = "robots.txt disallows access to entire site/directory";
					return 100;
				}
			}
			
			m_TotalFileCount = 0;
			// Directory scans enumerate files for each enabled type and sum the counts. Other
			// scans queue only the initial source, and a source of an unwanted type is reported,
			// which leaves the queue empty.
			if (ii.ScanType == fisScanType.directory) {
				FilenameBase = m_BaseURL;
				m_TotalFileCount = 0;
				if (ii.ParseHTML) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_HTML_ExtensionsArray, URLtoParse.Type.HTML);
				}
				if (ii.ParseTXT) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_TXT_ExtensionsArray, URLtoParse.Type.TXT);
				}
				if (ii.ParsePDF) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_PDF_ExtensionsArray, URLtoParse.Type.PDF);
				}
				if (ii.ParseDOC) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_DOC_ExtensionsArray, URLtoParse.Type.DOC);
				}
				if (ii.ParseXLS) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_XLS_ExtensionsArray, URLtoParse.Type.XLS);
				}
				if (ii.ParsePPT) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_PPT_ExtensionsArray, URLtoParse.Type.PPT);
				}
				if (ii.ParseImage) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_Image_ExtensionsArray, URLtoParse.Type.Image);
				}
				if (ii.ParsePUB) {
					m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0, m_PUB_ExtensionsArray, URLtoParse.Type.PUB);
				}
				if (ii.parsers != null) {
					int n = ii.parsers.Count;
					for (int parserno = 0; parserno < n; parserno++) {
						fisParserInfo pi = (fisParserInfo) ii.parsers[parserno];
						if (pi.enabled) {
							m_TotalFileCount = m_TotalFileCount + WildFileSpec.FindAllDirScanFiles(FilenameBase, "", 0,
								pi.ExtensionsArray, pi.FileType);
						}
					}
				}
			}
			else {
				System.String Source = m_InitialSource;
				URLtoParse.Type FileType = GetFileType(Source);
				if (FileType == URLtoParse.Type.BAD) {
					ReportError("Your initial scan page is not one of the file types you want scanned");
				}
				else {
					System.String Title = "Initial scan page";
					URLtoParse p = new URLtoParse(Source, Title, "", FileType, null);
					if (p == null)
						return 4;
					m_PagesToParse.Add(p);
				}
			}
			
			int n_between_yields = 0;
			// Breadth-first crawl. The head stays in place while Parse runs, because ParseInto
			// only appends, and is removed afterwards.
			while (m_PagesToParse.Count > 0) {
				URLtoParse p = (URLtoParse) m_PagesToParse[0];
				m_ParseURL = p;
				NormaliseURL();
				Parse();
				m_PagesToParse.RemoveAt(0);

                if (m_UserAbortNow)
                {
                    break;
                }
				// After every 100th page the thread sleeps 100 ms.
				if ((n_between_yields = n_between_yields + 1) % 100 == 0) {
					try {
						System.Threading.Thread.Sleep(100);
					}
					catch (System.Exception e) {
					}
				}
                m_ParseURL = null;

                // FileLimit counts indexed pages (m_PageCount), not every fetch; pages skipped by
                // noindex don't count.
                if (FileLimit > 0 && m_PageCount >= FileLimit)
                {
                    ReportError("Indexing file limit exceeded");
                    break;
                }

				// Elapsed ticks become minutes through /10000 (ms), /1000 (s) and /60. Ninety
				// seconds gives 1, so the limit is checked in whole minutes.
				if (TimeLimit > 0) {
					System.DateTime now = System.DateTime.Now;
					long dt = now.Ticks - startscantime.Ticks;
					// convert to minutes after subtracting start time
					dt = (dt/10000)/1000/60;
					int min = (int) dt;
					if (min >= TimeLimit) {
                        ReportError("Indexing time limit exceeded");
						break;	// give up and write user's saveAs database
					}
				}
			}

            m_ParseURL = null;

			if (findex.QuietMode == 0) {
				findex.OutStream.Write("Post-processing...");
			}
			
			// Field page-list entries keep their positions until now and always use the 4-byte
			// position table.
			WriteSavedPLEpositions(4, m_FieldsPageListEntries);
			
			short anchornosize;
			
			// Anchor pointers are 2 bytes when all anchor names fit in the first 65536 bytes of
			// the names file. The anchor list starts with a zero entry, so offset 0 in a page
			// record means the page has no anchors.
			anchornosize = 4;
			
			if (m_anchornameptr < 65536) {
				anchornosize = 2;
			}
			
			int anchorptr = 1;
			
			Fts.WriteBytes(m_AnchorsFile, 0, anchornosize);
			int pno, npages;
			
			npages = pages.Count;
			// One record per indexed page. For example, a page with three anchors met when
			// anchorptr is 1 gets list offset 1 and uses entries 1 to 3, leaving anchorptr at 4.
			// AnchorPtrs is emptied once written.
			for (pno = 0; pno < npages; pno++) {
				ScanPage page = (ScanPage) pages[pno];
				int anchorPlistOffs = anchorptr;
				int nanchors = page.AnchorPtrs.Count;
				if (nanchors == 0) {
					anchorPlistOffs = 0;
				}
				else {
					for (int ano = 0; ano < nanchors; ano++) {
						int anphead = (int) page.AnchorPtrs[ano];
						Fts.Write12or4(m_AnchorsFile, anchornosize, anphead);
						anchorptr++;
					}
					System.Collections.ArrayList anxs = page.AnchorPtrs;
					anxs.RemoveRange(0, anxs.Count);
				}
				// The names file holds the pathname, then the title (the pathname when there is
				// none), then the target; the abstract goes to its own file.
				Fts.WriteString(m_PageNamesFile, page.Pathname);
				if (page.Title == null || page.Title.Length == 0)
					page.Title = page.Pathname;
				Fts.WriteString(m_PageNamesFile, page.Title);
				Fts.WriteString(m_PageNamesFile, page.Target);
				Fts.WriteString(m_AbstractsFile, page.Abstract);
				// Page record: anchor list offset, base URL number byte, revision byte, 8-byte
				// page-text offset, then 4-byte file size, modified time, index time and word
				// count. The times are seconds since 1970.
				Fts.Write12or4(m_PagesFile, anchornosize, anchorPlistOffs);
				if (ii.UseNoBaseURLs) {
					m_PagesFile.WriteByte((byte) 0);
				}
				else {
					m_PagesFile.WriteByte((byte) page.BaseURLno);
				}
				m_PagesFile.WriteByte((byte) page.RevisionNo);
				Fts.Write8(m_PagesFile, page.PageTextOffset);
				Fts.Write12or4(m_PagesFile, 4, page.FileSize);
				Fts.Write12or4(m_PagesFile, 4, toJavaTime(page.LastModifiedTime));
				Fts.Write12or4(m_PagesFile, 4, toJavaTime(page.IndexTime));
				Fts.Write12or4(m_PagesFile, 4, page.WordCount);
			}
			
			ShowProgress();
			
			// Narrowest width that holds the largest value. For example, 300 pages give 2-byte
			// page numbers, and fewer than 256 entries in a position table give 1-byte offsets.
			m_PageNoBytes = 4;
			if (m_PageCount < 256) {
				m_PageNoBytes = 1;
			}
			else if (m_PageCount < 65536) {
				m_PageNoBytes = 2;
			}
			
			m_posn1size = 4;
			if (m_CurrentPosn1Offset < 256) {
				m_posn1size = 1;
			}
			else if (m_CurrentPosn1Offset < 65536) {
				m_posn1size = 2;
			}
			
			m_posn2size = 4;
			if (m_CurrentPosn2Offset < 256) {
				m_posn2size = 1;
			}
			else if (m_CurrentPosn2Offset < 65536) {
				m_posn2size = 2;
			}
			
			m_posn4size = 4;
			if (m_CurrentPosn4Offset < 256) {
				m_posn4size = 1;
			}
			else if (m_CurrentPosn4Offset < 65536) {
				m_posn4size = 2;
			}
			
			m_pagelistptr = 0;
			
			// First pass: follows each temporary chain and copies it into the final page list. A
			// temporary entry is 4-byte page number, flag byte, 4-byte position offset and 4-byte
			// next offset (-1 ends it). The final copy uses the widths chosen above and leaves out
			// the offset for entries without positions.
			System.Collections.IEnumerator enuwordlist = m_lcwords.Values.GetEnumerator();
			while (enuwordlist.MoveNext()) {
				WordList worditem = (WordList) enuwordlist.Current;
				
				System.Collections.IEnumerator enuword = worditem.words.Values.GetEnumerator();
				while (enuword.MoveNext()) {
					PriorityList word = (PriorityList) enuword.Current;
					
					for (int pr = 0; pr < Fts.NUM_PRIORITIES; pr++) {
						PageList plist = (PageList) word.priorities[pr];
						if (plist == null)
							continue;
						
						int m_PageListPointerDone = m_pagelistptr;
						// The start offset of the temp chain is read here. After the loop, this
						// same field is set to the offset in the final .him page list. The field
						// therefore means two different things before and after this pass.
						int plehead = plist.pleOffset_tempPLEstartOffset;  // the tempfile pleOffset_tempPLEstartOffset
						while (plehead != -1) {
							m_TempPageListFile.Seek(plehead, System.IO.SeekOrigin.Begin);
							int page_number = Fts.Read12or4(m_TempPageListFile, 4);
							byte posn_and_type = (byte) Fts.Read12or4(m_TempPageListFile, 1);
							// Only the chain's last entry gets 0x80, which marks the end of that
							// word's page list.
							if (plehead == plist.tempPLElastOffset) {
								posn_and_type = (byte) (posn_and_type | 0x80);
							}
							int offset = Fts.Read12or4(m_TempPageListFile, 4);
							plehead = Fts.Read12or4(m_TempPageListFile, 4);
							// Bits 0x60 pick the position table: 0 for 1-byte, 0x20 for 2-byte,
							// 0x60 for 4-byte. 0x40 matches none of these and writes no offset.
							// With 1-byte page numbers and 2-byte posn1 offsets, a type-0 entry
							// takes 4 bytes.
							byte type_bits = (byte) (posn_and_type & 0x60);
							short posn_size_bytes = 0;
							if (type_bits == 0) {
								posn_size_bytes = m_posn1size;
							}
							else if (type_bits == 0x20) {
								posn_size_bytes = m_posn2size;
							}
							else if (type_bits == 0x60) {
								posn_size_bytes = m_posn4size;
							}
							Fts.Write12or4(m_PageListFile, m_PageNoBytes, page_number);
							Fts.Write12or4(m_PageListFile, 1, posn_and_type);
							if (posn_size_bytes != 0) {
								Fts.Write12or4(m_PageListFile, posn_size_bytes, offset);
							}
							m_pagelistptr += m_PageNoBytes + 1 + posn_size_bytes;
						}
						
						plist.pleOffset_tempPLEstartOffset = m_PageListPointerDone;
					}
				}
			}
			
			m_plpsize = 4;
			// The pointer is shifted left by 2, and the top bit may carry a flag, so an offset
			// with any of its top three bits set can't be encoded.
			if ((m_pagelistptr & unchecked((int) 0xE0000000)) != 0) {
				ReportError("PageListPointer too big.  Full text search will not work!");
			}
			// 8191 shifted left by 2 plus priority 3 is 32767, the most 15 bits can hold next to
			// the flag bit, so below 8192 two bytes are enough.
			if (m_pagelistptr < 8192) {
				m_plpsize = 2;
			}
			
			m_PriorityNo = 0;
			
			// Second pass gives each spelling a priority number: the index of its first entry in
			// the priority list, with one entry per priority it has. The word list written later
			// refers to words by this number.
			System.Collections.IEnumerator enuwordlist2 = m_lcwords.Values.GetEnumerator();
			while (enuwordlist2.MoveNext()) {
				WordList worditem2 = (WordList) enuwordlist2.Current;
				System.Collections.IEnumerator enuword2 = worditem2.words.Values.GetEnumerator();
				while (enuword2.MoveNext()) {
					PriorityList word2 = (PriorityList) enuword2.Current;
					word2.PriorityNo = m_PriorityNo;
					
					for (int pr = 0; pr < Fts.NUM_PRIORITIES; pr++) {
						PageList plist = (PageList) word2.priorities[pr];
						if (plist == null)
							continue;
						bool maxpriority = word2.maxpriority == pr;
						// Page-list offset shifted left 2 with the priority in the low bits;
						// offset 100 at priority 3 gives 403. The word's highest priority is
						// flagged.
						int encodedpageliststart = (plist.pleOffset_tempPLEstartOffset << 2) + pr;
						Fts.Write12or4(m_PriorityListFile, m_plpsize, encodedpageliststart, maxpriority);
						m_PriorityNo++;
					}
				}
			}
			
			m_prionosize = 4;
			// 2-byte priority numbers leave the top bit free for the last-in-list flag that
			// Write12or4 takes in the priority-list pass above, so the limit is 32768 and not
			// 65536.
			if (m_PriorityNo < 32768) {
				m_prionosize = 2;
			}
			
			// Open-addressing hash of lowercase keys with 2n+1 slots and linear probing that
			// wraps, so 5 keys use 11 slots. There are more slots than keys, so the probe loop
			// always ends.
			int nwords = m_lcwords.Count;
			int hashlen = nwords * 2 + 1;
			// Adds the lead byte and one priority number per spelling to the string bytes counted
			// in StoreWord; below 32768, 2-byte word-list pointers are enough.
			m_WordListBaseLen += 1 + (m_AllWordCount * m_prionosize);
			
			short wordlptrsize = 4;
			if (m_WordListBaseLen < 32768) {
				wordlptrsize = 2;
			}
			
			WordList[] enumwords = new WordList[hashlen];
			int hashi;
			
			for (hashi = 0; hashi < hashlen; hashi++)
				enumwords[hashi] = null;
			int maxhash = 0;
			
			System.Collections.IEnumerator enuwordlist3 = m_lcwords.Keys.GetEnumerator();
			while (enuwordlist3.MoveNext()) {
				System.String worditem = (System.String) enuwordlist3.Current;
				WordList wl = (WordList) m_lcwords[worditem];
				int hashval = com.belmerix.find.SearchDb.stringHashCode(worditem);
				hashi = hashval % hashlen;
				int thismax = 0;
				for (int thishashi = hashi; ;) {
					if (enumwords[thishashi] == null) {
						enumwords[thishashi] = wl;
						break;
					}
					thismax++;
					if (++thishashi == hashlen)
						thishashi = 0;
				}
				if (thismax > maxhash)
					maxhash = thismax;
			}
			
			ShowProgress();
			
			// Writing starts at offset 1 after a lead byte, so offset 0 in the hash file can mean
			// "empty slot".
			int ptr = 1;
			m_WordListFile.WriteByte(((byte) ptr));
			
			// Each slot holds 0 or the word-list offset of its group. A group lists each spelling
			// as its priority number (flagged on the last spelling) followed by the string, and
			// ptr advances by the bytes written.
			for (int k = 0; k < hashlen; k++) {
				WordList wlist = enumwords[k];
				if (wlist == null) {
					Fts.WriteBytes(m_WordHashFile, 0, wordlptrsize);
					continue;
				}
				else {
					Fts.Write12or4(m_WordHashFile, wordlptrsize, ptr);
				}
				
				System.Collections.IEnumerator enum2 = wlist.words.Keys.GetEnumerator();
				bool tmpMoveNext;
				tmpMoveNext = enum2.MoveNext();
				while (tmpMoveNext) {
					System.String s = (System.String) enum2.Current;
					
					PriorityList pwords = (PriorityList) wlist.words[s];
					tmpMoveNext = enum2.MoveNext();
					bool lastinlist = !tmpMoveNext;
					Fts.Write12or4(m_WordListFile, m_prionosize, pwords.PriorityNo, lastinlist);
					int prefixpos = Fts.WriteString(m_WordListFile, s);
					ptr = ptr + m_prionosize + prefixpos;
				}
			}
			enumwords = null;
			
			if (findex.QuietMode == 0) {
				findex.OutStream.WriteLine();
			}
			
			int SrcFieldDataPtrSize;
			int t2 = 0;
			// Fields table
			for (int nfields = m_Fields.Count, fno = 0; fno < nfields; fno++) {
				MetaField mf = (MetaField) m_Fields[fno];
				int ptrtothis = t2;
				for (int nfieldwords = mf.words.Count, fwno = 0; fwno < nfieldwords; fwno++) {
					FieldWord fw = (FieldWord) mf.words[fwno];
					fw.pagelist.pleOffset = m_pagelistptr;
					for (int nples = fw.pagelist.field_pagelistentries.Count, pleno = 0; pleno < nples; pleno++) {
						PageListEntry pw = (PageListEntry) fw.pagelist.field_pagelistentries[pleno];
						bool lastfieldpl = pleno == nples - 1;
						int page_number = pw.page.pageno;
						Fts.Write12or4(m_PageListFile, m_PageNoBytes, page_number);
						short anchorno = pw.anchorno;
						// Only the low 5 bits are free, because bits 0x20 to 0x80 are flags, so
						// anchor numbers above 31 are stored as 0.
						if (anchorno > 31) {
							anchorno = 0;
						}
						byte anchorno_plus_bits = (byte) anchorno;
						if (lastfieldpl) {
							anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x80);
						}
						SrcFieldDataPtrSize = - 1;
						switch (pw.PositionTableNo) {
							case 1:
								SrcFieldDataPtrSize = m_posn1size; break;
							case 2:
								anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x20);
								SrcFieldDataPtrSize = m_posn2size;
								break;
							case 4:
								anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x60);
								SrcFieldDataPtrSize = m_posn4size;
								break;
							case 0:
								anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x40);
								SrcFieldDataPtrSize = 0;
								break;
							default:
								throw new System.IO.IOException("pagelistentry.PositionTableNo error");
						}
						Fts.Write12or4(m_PageListFile, 1, anchorno_plus_bits);
						if (SrcFieldDataPtrSize != 0) {
							Fts.Write12or4(m_PageListFile, SrcFieldDataPtrSize, pw.PositionOffset);
						}
						m_pagelistptr += m_PageNoBytes + 1 + SrcFieldDataPtrSize;
					}
					int nfieldwordbytes = Fts.WriteString(m_FieldsWordListFile, fw.word);
					Fts.Write12or4(m_FieldsWordListFile, 4, fw.pagelist.pleOffset);
					t2 = t2 + nfieldwordbytes + 4;
				}
				
				Fts.Write12or4(m_FieldsWordListFile, 1, 0);
				t2 = t2 + 1;

				Fts.WriteString(m_FieldsFile, mf.lcname);
				Fts.Write12or4(m_FieldsFile, 4, ptrtothis);
			}
			
			// Every table ends with one zero byte.
			m_Posn1File.WriteByte((byte) 0);
			m_Posn2File.WriteByte((byte) 0);
			m_Posn4File.WriteByte((byte) 0);
			m_AnchorsFile.WriteByte((byte) 0);
			m_PageNamesFile.WriteByte((byte) 0);
			m_AnchorNamesFile.WriteByte((byte) 0);
			m_AbstractsFile.WriteByte((byte) 0);
			m_PageListFile.WriteByte((byte) 0);
			m_PriorityListFile.WriteByte((byte) 0);
			m_WordListFile.WriteByte((byte) 0);
			m_WordHashFile.WriteByte((byte) 0);
			m_PageTextFile.WriteByte((byte) 0);
			
			m_Posn1File.Close();
			m_Posn2File.Close();
			m_Posn4File.Close();
			m_PagesFile.Close();
			m_AnchorsFile.Close();
			m_PageNamesFile.Close();
			m_AnchorNamesFile.Close();
			m_BaseURLNamesFile.Close();
			m_AbstractsFile.Close();
			m_PageListFile.Close();
			m_PriorityListFile.Close();
			m_WordListFile.Close();
			m_WordHashFile.Close();
			if (m_StopWordsFile != null) m_StopWordsFile.Close();
			if (m_FieldsFile != null) m_FieldsFile.Close();
			if (m_FieldsWordListFile != null) m_FieldsWordListFile.Close();
			m_PageTextFile.Close();
			m_TempPageListFile.Close();
			
			// The closed files are measured by name so their lengths can go into the header.
			System.IO.FileInfo f_Posn1File = new System.IO.FileInfo(ii.SaveAsPath + ".hi1");
			System.IO.FileInfo f_Posn2File = new System.IO.FileInfo(ii.SaveAsPath + ".hi2");
			System.IO.FileInfo f_Posn4File = new System.IO.FileInfo(ii.SaveAsPath + ".hi4");
			System.IO.FileInfo f_PageNamesFile = new System.IO.FileInfo(ii.SaveAsPath + ".hin");
			System.IO.FileInfo f_PagesFile = new System.IO.FileInfo(ii.SaveAsPath + ".hip");
			System.IO.FileInfo f_AnchorNamesFile = new System.IO.FileInfo(ii.SaveAsPath + ".hiz");
			System.IO.FileInfo f_AnchorsFile = new System.IO.FileInfo(ii.SaveAsPath + ".hia");
			System.IO.FileInfo f_BaseURLsFile = new System.IO.FileInfo(ii.SaveAsPath + ".hib");
			System.IO.FileInfo f_AbstractsFile = new System.IO.FileInfo(ii.SaveAsPath + ".hic");
			System.IO.FileInfo f_PageListFile = new System.IO.FileInfo(ii.SaveAsPath + ".him");
			System.IO.FileInfo f_PriorityListFile = new System.IO.FileInfo(ii.SaveAsPath + ".hiq");
			System.IO.FileInfo f_WordListFile = new System.IO.FileInfo(ii.SaveAsPath + ".hiw");
			System.IO.FileInfo f_WordHashFile = new System.IO.FileInfo(ii.SaveAsPath + ".hih");
			System.IO.FileInfo f_TempPageListFile = new System.IO.FileInfo(ii.SaveAsPath + ".his");
			System.IO.FileInfo f_StopWordsFile = null;
			if (!ii.StoreStopWords)
				f_StopWordsFile = new System.IO.FileInfo(ii.SaveAsPath + ".hio");
			System.IO.FileInfo f_FieldsFile = new System.IO.FileInfo(ii.SaveAsPath + ".hif");
			System.IO.FileInfo f_FieldsWordListFile = new System.IO.FileInfo(ii.SaveAsPath + ".hig");
			System.IO.FileInfo f_PageTextFile = new System.IO.FileInfo(ii.SaveAsPath + ".hix");
			
			if (f_Posn1File == null ||
                f_Posn2File == null ||
                f_Posn4File == null ||
                f_PageNamesFile == null ||
                f_PagesFile == null ||
                f_AnchorNamesFile == null ||
                f_AnchorsFile == null ||
                f_BaseURLsFile == null ||
                f_AbstractsFile == null ||
                f_PageListFile == null ||
                f_PriorityListFile == null ||
                f_WordListFile == null ||
                f_WordHashFile == null ||
                f_TempPageListFile == null ||
                f_PageTextFile == null ||
                f_FieldsFile == null ||
                f_FieldsWordListFile == null)
				throw new System.IO.IOException("Unable to reopen as File at end of build");
            
			// The .his name is shared with the temporary page-list file. That file was closed
			// above after the last read, and this Create truncates it and reuses the name for the
			// system header.
			m_SystemFile = new System.IO.FileStream(ii.SaveAsPath + ".his", System.IO.FileMode.Create);
			
			// The compact layout needs every count that the system file writes in 2 bytes to fit.
			// Any overflow switches the whole header to 4-byte fields and to the extra fields
			// written for that layout.
			bool Is_2_byte_file = anchornosize == 2 && (anchorptr <= 65535) && !(m_PageCount > 65535);
			
			// The header starts with the layout byte, the flags, the page count and the base URL
			// count, then the anchor count, sizes and widths that readers need.
			Fts.Write12or4(m_SystemFile, 1, Is_2_byte_file ? 0 : 1); // 2 or 4 byte file
			
			int filebits = 0;
			
			if (ii.StorePositions)
				filebits = filebits | (int) SystemFileBits.isFile_StorePositions;
			if (ii.StoreStopWords)
				filebits = filebits | (int) SystemFileBits.isFile_StoreStopWords;
			if (ii.StoreLoneWords)
				filebits = filebits | (int) SystemFileBits.isFile_StoreLoneWords;
			filebits = filebits | (int) SystemFileBits.isFile_WordListFileMarkCompacted;
			filebits = filebits | (int) SystemFileBits.isFile_CompressedPages;
			// Every page record in .hip carries the extra page information.
			filebits = filebits | (int) SystemFileBits.isFile_PageInfo1;
			if (ii.UseNoBaseURLs)
				filebits = filebits | (int) SystemFileBits.isFile_UseNoBaseURLs;
			
			Fts.Write12or4(m_SystemFile, 1, filebits);
			
			if (Is_2_byte_file)
				Fts.Write12or4(m_SystemFile, 2, m_PageCount);
			else
				Fts.Write12or4(m_SystemFile, 4, m_PageCount);
			
			Fts.Write12or4(m_SystemFile, 1, (ii.UseNoBaseURLs ? 0 : m_MaxBaseUrlNo));
			
			if (Is_2_byte_file)
				Fts.Write12or4(m_SystemFile, 2, anchorptr);
			else
				Fts.Write12or4(m_SystemFile, 4, anchorptr);
			
			Fts.Write12or4(m_SystemFile, 1, wordlptrsize);
			Fts.Write12or4(m_SystemFile, 4, nwords);
			Fts.Write12or4(m_SystemFile, 4, hashlen);
			
			Fts.Write12or4(m_SystemFile, 1, m_prionosize);
			Fts.Write12or4(m_SystemFile, 1, m_plpsize);
			Fts.Write12or4(m_SystemFile, 1, m_PageNoBytes);
			Fts.Write12or4(m_SystemFile, 1, m_posn1size);
			Fts.Write12or4(m_SystemFile, 1, m_posn2size);
			Fts.Write12or4(m_SystemFile, 1, m_posn4size);
			
			// The 4-byte layout adds the anchor pointer width and two zero words.
			if (!Is_2_byte_file) {
				Fts.Write12or4(m_SystemFile, 1, anchornosize);
				Fts.Write12or4(m_SystemFile, 4, 0); // pageListPointerOffsetBits
				Fts.Write12or4(m_SystemFile, 4, 0); // priorityListPointerOffsetBits
			}
			
			// The build date is written in the current culture's short date form, so its text
			// depends on the machine's settings.
			Fts.WriteString(m_SystemFile, m_Description);
			System.DateTime today = System.DateTime.Now;
			Fts.WriteString(m_SystemFile, today.ToString("d", 
				System.Globalization.CultureInfo.CurrentCulture));
			Fts.WriteString(m_SystemFile, m_SearchPage);
			Fts.Write12or4(m_SystemFile, 1, (int)ii.ScanType);
			// The stored source is the base plus initial source, turned back into backslashes for
			// file and directory scans. A directory scan also appends ";levels;HTML spec".
			m_BaseURL = m_BaseURL + m_InitialSource;
			if (ii.ScanType == fisScanType.file || ii.ScanType == fisScanType.directory) {
				m_BaseURL = m_BaseURL.Replace('/', '\\');
			}
			if (ii.ScanType == fisScanType.directory) {
				m_BaseURL = m_BaseURL
					+ ";" + ii.ScanDirLevels
					+ ";" + ii.HTML_Files;
			}
			Fts.WriteString(m_SystemFile, m_BaseURL);
			// Written as 1 when stop words are left out of the index, the reverse of
			// StoreStopWords.
			Fts.Write12or4(m_SystemFile, 1, (ii.StoreStopWords) ? 0 : 1);
			Fts.WriteString(m_SystemFile, ii.StopWordFile);
			Fts.Write12or4(m_SystemFile, 1, (ii.StorePositions) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.UseMetaDescriptionAsAbstract) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.UseMetaAbstractAsAbstract) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 4, ii.AbstractWords);
			Fts.Write12or4(m_SystemFile, 1, (ii.CaseSignificant) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.IgnorePage) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, 0);		// was 2-byte support enabled
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseUpHierarchy) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseHTML) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseTXT) ? 1 : 0);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParsePDF) ? 1 : 0);
			Fts.WriteString(m_SystemFile, ii.HTML_Files);
			Fts.WriteString(m_SystemFile, ii.TXT_Files);
			Fts.WriteString(m_SystemFile, ii.PDF_Files);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseDOC) ? 1 : 0);
			Fts.WriteString(m_SystemFile, ii.DOC_Files);
			long today_millis = today.Ticks/10000;
			// Build time in seconds since 1970.
			Fts.Write12or4(m_SystemFile, 4, (int)((today_millis - JavaTimeStartMillis)/1000));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved for ParseRTF_RevTime
			// Table lengths follow in a fixed order with a zero word after each; readers rely on
			// this order.
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_WordHashFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_WordListFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_PriorityListFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_PageListFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_PagesFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_PageNamesFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_BaseURLsFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_AbstractsFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_AnchorsFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_AnchorNamesFile));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_Posn1File));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_Posn2File));
			Fts.Write12or4(m_SystemFile, 4, 0);	// reserved
			Fts.Write12or4(m_SystemFile, 4, (int)SupportClass.FileLength(f_Posn4File));
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseXLS) ? 1 : 0);
			Fts.WriteString(m_SystemFile, ii.XLS_Files);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParsePPT) ? 1 : 0);
			Fts.WriteString(m_SystemFile, ii.PPT_Files);
			Fts.WriteString(m_SystemFile, ii.sInclude);
			Fts.WriteString(m_SystemFile, ii.sExclude);
			Fts.Write12or4(m_SystemFile, 1, (ii.ParseImage) ? 1 : 0);
			Fts.WriteString(m_SystemFile, ii.Image_Files);
			
			// extended data
			Fts.Write12or4(m_SystemFile, 4, ii.IndexDepth);
			// end extended data
			
			long allfilessize = SupportClass.FileLength(f_Posn1File) +
				SupportClass.FileLength(f_Posn2File) +
				SupportClass.FileLength(f_Posn4File) +
				SupportClass.FileLength(f_PagesFile) +
				SupportClass.FileLength(f_AnchorsFile) +
				SupportClass.FileLength(f_PageNamesFile) +
				SupportClass.FileLength(f_AnchorNamesFile) +
				SupportClass.FileLength(f_BaseURLsFile) +
				SupportClass.FileLength(f_AbstractsFile) +
				SupportClass.FileLength(f_PageListFile) +
				SupportClass.FileLength(f_PriorityListFile) +
				SupportClass.FileLength(f_WordListFile) +
				SupportClass.FileLength(f_WordHashFile) +
				SupportClass.FileLength(f_TempPageListFile) +
				SupportClass.FileLength(f_FieldsFile) +
				SupportClass.FileLength(f_FieldsWordListFile) +
				SupportClass.FileLength(f_PageTextFile);
			if (f_StopWordsFile != null)
				allfilessize += SupportClass.FileLength(f_StopWordsFile);
			// Sum of the output files in kilobytes, e.g. 2048 bytes give 3.
			allfilessize /= 1024;
			allfilessize++;
			// Kilobytes are rounded up, and the +1 also keeps the percentage division below from
			// dividing by zero when nothing was read.
			m_TotalBytesScanned /= 1024;
			m_TotalBytesScanned++;
			
			if (m_InputFile != null) {
				m_InputFile.Close();
				m_InputFile = null;
			}
			
			// The visited list is emptied, since the run is over.
			System.Collections.ArrayList strindex = m_Parsed;
			strindex.RemoveRange(0, strindex.Count);
			m_SystemFile.Close();
			
			if (m_errors == 0) {
				m_ErrorReport = "No problems while scanning.\r\n";
			}
			else {
				m_ErrorReport = "" + m_errors + " problem" + ((m_errors == 1)?"":"s") + " while scanning.\r\n";
			}
			
			// Output size as a percentage of input, e.g. 300 kB from 1000 kB gives 30.
			int percent = (int)((allfilessize * 100) / m_TotalBytesScanned);
			
			System.DateTime end_today = System.DateTime.Now;
			// Elapsed time split by /10000, /1000, %60 and /60; 3725 seconds shows as 1 hour, 2
			// minutes, 5 seconds.
			long elapsedTicks = end_today.Ticks - startscantime.Ticks;
			long elapsed = elapsedTicks / 10000;
			elapsed /= 1000;
			int secssincemin = (int) (elapsed % 60);
			elapsed /= 60;
			int minssincehour = (int) (elapsed % 60);
			long hourssinceday = elapsed / 60;
			
			String report = "\r\nPages found:\t\t\t" + m_PageCount
                + "  (" + m_TotalBytesScanned
                + "kB)\r\nWords found:\t\t\t" + m_lcwords.Count
                + "\r\nTotal output database size:\t" + allfilessize
                + "kB  (" + percent + "%)"
                + "\r\nTime taken:\t\t\t";
			m_ErrorReport += report;
			if (hourssinceday > 0L) {
				String report2 = "" + hourssinceday + " hour" + ((hourssinceday == 1L)?"":"s") + ", ";
				m_ErrorReport += report2;
			}
			String report3 = "" + minssincehour + " minute" + ((minssincehour == 1)?"":"s")
				+ ", " + secssincemin + " second" + ((secssincemin == 1)?"":"s") + ".";
			m_ErrorReport += report3;
			}
			catch (System.IO.IOException e) {
	            String err = e.ToString();
				ReportError("Unexpected scan error exception:  " + err);
	        }
			// 0 after a clean run, otherwise minus the number of problems reported.
			return - m_errors;
		}
		
		/// <summary>
		/// A zero DateTime gives 0; any other value gives whole seconds since 1970, with no
		/// time-zone change (one minute past the epoch gives 60).
		/// </summary>
		private int toJavaTime(System.DateTime dt) {
			long ct = dt.Ticks/10000;
			int jt = 0;
			if (ct != 0) {
				jt = (int)((ct - JavaTimeStartMillis)/1000);
			}
			return jt;
		}
		
		/// <summary>
		/// Reads robots.txt from the host root and returns true only when the rules bar the whole
		/// site or the base directory. Other Disallow rules become patterns, and Crawl-delay sets
		/// m_CrawlDelay. Any exception, including a failed fetch, means no restrictions.
		/// </summary>
		private bool AddRobotsTXTtoExcludes(IndexInstructions ii) {
			System.String fullname;
			
			try {
				if (m_BaseURL == null) return false;

				// Assume www.server.nn/some/directory/ and extract www.server.nn
				// Add /robots.txt
				fullname = m_BaseURL;
				int sposn = fullname.IndexOf('/',"http://".Length);
				if (sposn == -1)
					fullname = fullname + '/';
				else
					fullname = fullname.Substring(0, sposn + 1);
				fullname = fullname + "robots.txt";
				
				WebRequest req = HttpWebRequest.Create(fullname);
				if (req is HttpWebRequest) {
					HttpWebRequest httpReq = (HttpWebRequest) req;
					httpReq.UserAgent = UserAgent;
				}

				System.IO.Stream robotsTXTFile = req.GetResponse().GetResponseStream();
				
				if (robotsTXTFile == null) {
					return false;
				}
				int robotslen = 0;
				int maxrobotslen = 200;
				byte[] robots = new byte[maxrobotslen];
								
				// read the stream into robots[], growing it as needed
				int chRead;
				// Reads the whole body into a buffer that grows four times whenever it fills.
				while((chRead = robotsTXTFile.ReadByte()) != -1 ) {
					if (robotslen == maxrobotslen) {
						int newmaxrobotslen = maxrobotslen * 4;
						byte[] newrobots = new byte[newmaxrobotslen];
						Array.Copy(robots, 0, newrobots, 0, maxrobotslen);
						robots = newrobots; newrobots = null;
						maxrobotslen = newmaxrobotslen;
					}
					robots[robotslen++] = (byte) chRead;
				}
				robotsTXTFile.Close();

				// decode as UTF-8 if the UTF-8 preamble is present, otherwise as ASCII
				Encoding ourEncoding = System.Text.Encoding.UTF8;
				byte[] utf8preamble = ourEncoding.GetPreamble();
				bool eitherok = false;
				// UTF-8 is used only when the file starts with the UTF-8 byte-order mark;
				// otherwise it is read as ASCII.
				if (utf8preamble != null && 0 < utf8preamble.Length && utf8preamble.Length < robotslen) {
					eitherok = true;
					for (int z = 0; z < utf8preamble.Length; z++) {
						if (utf8preamble[z] != robots[z]) {
							eitherok = false;
							break;
						}
					}
				}
				if (!eitherok) {
					ourEncoding = System.Text.Encoding.ASCII;
				}
				String robotstxt = ourEncoding.GetString(robots, 0, robotslen);
				robotstxt = robotstxt.Replace('\t',' ');
				
				System.Collections.ArrayList robotsarray = new System.Collections.ArrayList();
				int off = 0;
				// Splits on CR, LF or CRLF. Truly blank lines are kept as "" because they end a
				// record group, while lines that are empty only after their '#' comment is removed
				// are dropped.
				while (true) {
					int nlpos = robotstxt.IndexOfAny(new char[] {'\r', '\n'}, off);
					String nextone;
					if (nlpos == -1) {
						nextone = robotstxt.Substring(off);
					}
					else {
						nextone = robotstxt.Substring(off, nlpos - off);
					}
					
					// trim leading and trailing whitespaces, and remove comments
					nextone = nextone.Trim();
					if (nextone.Length == 0) {
						robotsarray.Add(nextone);
					}
					else {
						int commentpos = nextone.IndexOf('#');
						if (commentpos != - 1)
							nextone = nextone.Substring(0, commentpos);
						nextone = nextone.Trim();
						if (nextone.Length > 0)
							robotsarray.Add(nextone);
					}
					if (nlpos == -1)
						break;
					off = nlpos;
					if (robotstxt[off] == '\r' &&
						off + 1 < robotstxt.Length && robotstxt[off+1] == '\n')
						off++;
					off++;
				}
				
				// Case-insensitive prefix match. A line naming this bot wins at once; otherwise
				// the last "*" group is used; with neither there is nothing to obey.
				int agentno = - 1;
				for (int robi = 0; robi < robotsarray.Count; robi++) {
					String lcis = (String) robotsarray[robi];
					if (String.Compare("User-Agent:", 0, lcis, 0, "User-Agent:".Length, true) == 0) {
						lcis = lcis.Substring("User-Agent:".Length).Trim();
						if (lcis == "*") {
							agentno = robi;
						}
						else if (String.Compare(BotName, 0, lcis, 0, BotName.Length, true) == 0) {
							agentno = robi;
							break;
						}
					}
				}
				// nothing to obey unless there are rules for every bot, or our bot in particular
				if (agentno == - 1) {
					return false;
				}
				m_Robots_Disallow_WildItems = new System.Collections.ArrayList();
				
				// now examine our disallows
				System.String path = m_BaseURLsubdir;
				if (path != null && !ii.CaseSignificant || ii.ScanType == fisScanType.directory)
					path = path.ToLower();
				
				// Reads from the chosen User-Agent line until the first blank line. "Disallow: /"
				// bars everything and an empty Disallow allows everything.
				for (int robi = agentno; robi < robotsarray.Count; robi++) {
					String lcis2 = (String) robotsarray[robi];
					if (lcis2.Length == 0)
						break;
					if (String.Compare("disallow:", 0, lcis2, 0, "disallow:".Length, true) == 0) {
						lcis2 = lcis2.Substring("disallow:".Length).Trim();
						if (lcis2 == "/") {
							return true;
						}
						if (lcis2.Length == 0)
							continue;
						lcis2 = lcis2.Substring(1);
						if (!ii.CaseSignificant || ii.ScanType == fisScanType.directory)
							lcis2 = lcis2.ToLower();
						
						if (path != null) {
							if (path.StartsWith(lcis2)) {
								return true;
							}
							else if (lcis2.StartsWith(path)) {
								lcis2 = lcis2.Substring(path.Length);
							}
							else {
								// ignore this one
								continue;
							}
						}
						
						System.Collections.ArrayList iareitem2 = 
							new System.Collections.ArrayList();
						WildFileSpec.GetWildFileSpecItems(lcis2 + "*", iareitem2);
						m_Robots_Disallow_WildItems.Add(iareitem2);
					}
					else if (String.Compare("crawl-delay:", 0, lcis2, 0, "crawl-delay:".Length, true) == 0) {
						// An unparsable delay is ignored; larger values are capped at 60 seconds.
						lcis2 = lcis2.Substring("crawl-delay:".Length).Trim();
						try {
							m_CrawlDelay = int.Parse(lcis2);
							if (m_CrawlDelay > 60)
								m_CrawlDelay = 60;
						}
						catch (System.Exception e) {
						}
					}
				}
				
				m_NumRobotsDisallows = m_Robots_Disallow_WildItems.Count;
			}
			catch (System.Exception e) {
			}
			return false;
		}
		
		internal void  NormaliseURL() {
			
			System.String baseURL = m_BaseURL;
			System.String url = m_ParseURL.Source;
			
			int ipos = url.IndexOf('#');
			if (ipos != - 1)
				url = url.Substring(0, ipos);
			
			System.String relurl = url;
			
			if (Fts.IsAbsoluteURL(url) == 0)
				url = baseURL + url;
			
			url = Fts.Normalise(url);
			
			System.String baseCmp1 = url;
			if (baseCmp1.Length > m_BaseURLlen)
				baseCmp1 = baseCmp1.Substring(0, m_BaseURLlen);
			
			System.String baseCmp2 = baseURL;
			
			bool baseCmp1OK = false;
			bool baseCmp2OK = false;
			
			if (m_BaseURLlen > 0) {
				baseCmp1OK = baseCmp1.Equals(baseURL);
				
				baseCmp1 = baseCmp1.ToLower();
				baseCmp2 = baseCmp2.ToLower();
				
				baseCmp2OK = baseCmp1.Equals(baseCmp2);
			}
			if (m_BaseURLlen > 0 && ((ii.CaseSignificant && baseCmp1OK != false) || (!ii.CaseSignificant && baseCmp2OK != false))) {
				m_ParseURL.URL = url.Substring(m_BaseURLlen);
			}
			else {
				m_ParseURL.URL = relurl;
			}
			m_ParseURL.Source = url;
			m_ParseURL.URL = Fts.Normalise(m_ParseURL.URL);
		}
		
		internal void  Parse() {
			m_InputFile = null;
			
			// Unless up-hierarchy parsing is on, "../" paths are dropped, and so are absolute URLs
			// under a subdirectory base whose last '/' lies within the base length.
			if (!ii.ParseUpHierarchy) {
				if (m_ParseURL.URL.StartsWith("../")) {
					return ;
				}
				if (m_BaseURLhasSubDir && Fts.IsAbsoluteURL(m_ParseURL.URL) > 0) {
					int SlashPosn = m_ParseURL.URL.LastIndexOf('/');
					if (SlashPosn != - 1 && SlashPosn < m_BaseURLlen) {
						return ;
					}
				}
			}
			
			System.String Source = m_ParseURL.Source;
			
			System.String cmpstr = Source;
			if (!ii.CaseSignificant) {
				cmpstr = cmpstr.ToLower();
			}
			
			// Linear search of every handled source; the source is recorded before include/exclude
			// checks, so a barred page is never retried.
			int nAlreadyParsed = m_Parsed.Count;
			for (int k = 0; k < nAlreadyParsed; k++) {
				if (cmpstr.Equals((System.String) m_Parsed[k])) {
					return ;
				}
			}
			
			m_Parsed.Add(cmpstr);
			
			// must reinitialise every page
			m_RobotsNoIndexOverride = false;
			
			// A robots.txt disallow skips the page; include/exclude failures still parse it for
			// links but mark it noindex.
			if (MatchIncludeExclude(m_ParseURL.URL)) {
				return ;
			}
			
			if (findex.QuietMode == 0) {
				findex.OutStream.Write(m_ParseURL.URL);
			}
			Parse2(Source);
			if (findex.QuietMode == 0) {
				findex.OutStream.WriteLine();
			}
		}
		
		private bool MatchIncludeExclude(System.String URL) {
			// Sets the robots noindex flags if the URL is not included by any
			// include condition, or matches an exclude condition.
			// Returns true if the URL is disallowed by robots.txt and so must
			// not be parsed at all.
			if (m_NumIncludes != 0) {
				if (!WildFileSpec.MatchesFileSpec(m_Include_WildItems, URL)) {
					m_RobotsNoIndexOverride = true;
					m_RobotsNoIndex = true;
				}
			}
			if (m_NumExcludes != 0) {
				if (WildFileSpec.MatchesFileSpec(m_Exclude_WildItems, URL)) {
					m_RobotsNoIndexOverride = true;
					m_RobotsNoIndex = true;
				}
			}
			if (m_NumRobotsDisallows != 0) {
				if (WildFileSpec.MatchesFileSpec(m_Robots_Disallow_WildItems, URL))
					return true;
			}
			return false;
		}
		
		/// <summary> Copy the given File, but special handling of URL depending on Base URL
		/// variable ii.ScanUrl.
		/// UrlString can be a pathname or a URL.
		/// </summary>
		/// <param name="uInput"> the URL or file to scan
		/// 
		/// </param>
		internal void Parse2(System.String uInput) {
			
			// The robots.txt crawl delay is applied before every page fetch.
			if (m_CrawlDelay > 0) {
				try {
					System.Threading.Thread.Sleep(m_CrawlDelay * 1000);
				}
				catch (System.Exception e) {
				}
			}
			
			// Ends the previous page (flushing its page lists) and makes this one current; the
			// result decides whether the page is added to pages later.
			bool CreatedNewScanPage = FindOrCreatePage(m_ParseURL.URL, m_ParseURL.Target);

            System.String lastContentType = null;
			
			m_CurrentAnchorNo = 0;
			m_LastAnchorNo = m_CurrentAnchorNo;
			
			m_CurrentAbstract = "";
			m_CurrentAbstractPriority = 4;
			m_CurrentAbstractWordCount = 0;
			// A limit of zero words means the abstract counts as complete from the start.
			m_GotAbstract = ii.AbstractWords == 0;

			m_bufSeparators = new System.Text.StringBuilder();
			m_bufEndWord = new System.Text.StringBuilder();
			
			m_ForceAbstractLinefeed = false;
			m_LastForceAbstractLinefeed = false;
			
			m_isFirstWord = true;
			m_LastWasStopWord = false;
			m_LastWasEndOfSentence = true;
			m_PreprocessWordWithSeparators = "";
			m_PreprocessWordLC = "";
			m_LastWord = "";
			m_LastWordLC = "";
			m_LastWordWithSeparators = "";
			m_PageWordCount = 0;
			
			if (m_PlainText == null)
				m_PlainText = new System.Text.StringBuilder();
			else
				m_PlainText.Length = 0;
			
			m_EndWordPriority = 3;
			m_EndWordNotComplete = false;
			m_RobotsNoFollowLinks = false;
			
			// Each page starts with the noindex state set by include/exclude; robots meta tags may
			// add to it.
			m_RobotsNoIndex = m_RobotsNoIndexOverride;
			
			m_PageFields = new System.Collections.ArrayList(10);
			m_IncWordNoForFieldSeparator = false;

			try {
				if (ii.ScanType == fisScanType.url) {
					m_InputFile = null;
					// Redirects are followed ten times at most, so a page that sends the scanner
					// back to itself can't hold it.
					int redirects = 0;
					for (; ; ) {
						System.Net.WebRequest req = HttpWebRequest.Create(uInput);
						if (req is HttpWebRequest) {
							HttpWebRequest httpReq = (HttpWebRequest) req;
							// Redirects are handled by hand, so the include/exclude rules and
							// base-relative URLs can be applied to each new location.
							httpReq.AllowAutoRedirect = false;
							httpReq.UserAgent = UserAgent;
							httpReq.CookieContainer = m_cookies;
							httpReq.Credentials = m_CredentialCache;
							HttpWebResponse response = (HttpWebResponse)
								httpReq.GetResponse();
							HttpStatusCode code = response.StatusCode;
							if (code == HttpStatusCode.Redirect ||
								code == HttpStatusCode.Moved ||
								code == HttpStatusCode.Found) {
								if (++redirects > 10) {
									response.Close();
									this.ReportError(uInput + ": Server redirected too many times.");
									return;
								}
								System.String location = response.Headers.Get("Location");
								if (location == null) {
									this.ReportError(uInput + ": Server reported URL moved, but no new URL given.");
								}
								else {
									if (!com.belmerix.find.SearchDb.isAbsoluteURL(location)) {
										// A root-relative location is joined to the host when the
										// base has a subdirectory, else to the base.
										if (location.StartsWith("/")) {
											System.String t0 = m_BaseURL;
											if (m_BaseURLhasSubDir) {
												t0 = m_BaseURLhost;
											}
											location = t0 + location.Substring(1);
										}
										else {
											// maybe it's a relative URL within this site?
											int lastslash = m_ParseURL.URL.LastIndexOf('/');
											if (lastslash != -1) {
												m_ParseURL.URL = m_ParseURL.URL.Substring(0, lastslash + 1);
											}
											else {
												m_ParseURL.URL = "";
											}
											m_ParseURL.URL += location;
											
											lastslash = uInput.LastIndexOf('/');
											if (lastslash != -1) {
												uInput = uInput.Substring(0, lastslash + 1);
											}
											uInput += location;
											
											response.Close();
											
											req = null;
											httpReq = null;

											if (! MatchIncludeExclude(m_ParseURL.URL)) {
												continue;
											}
											return;
										}
									}
									
									System.String lclocation = ContractURLPercents(location.ToLower());
									System.String luInput = ContractURLPercents(uInput.ToLower());
									if (lclocation.StartsWith(luInput)) {
										location = ContractURLPercents(location);
										int luInput_length = luInput.Length;
										m_ParseURL.Source = location;
										System.String newischar = (location.Substring(luInput_length));
										m_ParseURL.URL = m_ParseURL.URL + newischar;
										uInput = location;
										response.Close();
										req = null;
										httpReq = null;
										if (MatchIncludeExclude(m_ParseURL.URL)) {
											return;
										}
									}
									else {
										ParseInto(location, "");
										response.Close();
										return;
									}
									continue;
								}
							}
							
							// Content-Type may carry the charset given to the HTML parser; an
							// unparsable Last-Modified keeps the existing value.
							lastContentType = response.Headers.Get("Content-Type");
							
							System.String t1 = response.Headers.Get("Last-Modified");
							if (t1 != null) {
								try {
									m_CurrentPage.LastModifiedTime =
										System.DateTime.Parse(t1, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
								}
								catch (System.Exception e) {
								}
							}
							// Only 200 gives a stream. Other codes, and a redirect without a
							// Location header, end in "Could not open URL".
							if (code == HttpStatusCode.OK) {
								m_InputFile = response.GetResponseStream();
							}
							else {
								response.Close();
							}

							break;
						}
						else {
							// Requests that aren't HTTP are read as returned, with no redirect or
							// header handling.
							m_InputFile = req.GetResponse().GetResponseStream();
							break;
						}
					}
					if (m_InputFile == null) {
						ReportError("Could not open URL " + uInput);
						m_CurrentPage = null;
						return;
					}
				}
				else {
					// For files the creation time is stored as LastModifiedTime.
					m_CurrentPage.LastModifiedTime = System.IO.File.GetCreationTime(uInput);
					m_InputFile = new System.IO.FileStream(uInput, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					if (m_InputFile == null) {
						ReportError("m_InputFile null");
						m_CurrentPage = null;
						return;
					}
				}
			}
			catch (System.Exception e) {
				ReportError("Error opening: " + uInput + " " + e.Message);
				m_CurrentPage = null;
				// and continue with other files
				return;
			}

			// Tag, ignore and comment states start fresh for each page.
			m_GotTitle = false;
			m_TagState = 0;
			m_InHeading = false;
			m_IgnoreText = false;
			m_IgnoreTextOnly = false;
			m_IgnoreTextInAbstract = false;
			m_LastIgnoreTextInAbstract = false;
			m_OnlyStoreAbstract = false;
			m_IgnoreTextComment = false;
			m_NoFollowLinksComment = false;
			m_BaseTag = null;
			
			fisParserInfo parserinfo = new fisParserInfo();
			parserinfo.SetParam("Filename", uInput);
			parserinfo.FileType = m_ParseURL.FileType;
			parserinfo.addpage = true;
			parserinfo.TranslateEscapeSequences = false;

			m_ParseURL.parserinfo = parserinfo;

			// The page's text starts at the current end of the page-text file.
			m_CurrentPage.PageTextOffset = m_PageTextFile.Position;
			m_CurrentPage.IndexTime = System.DateTime.Now;

			int ScanP_FileSize = 0;
			switch(m_ParseURL.FileType) {
				// Only HTML turns on escape translation, which Attribute, TaggedText and PlainText
				// apply to the text.
				case URLtoParse.Type.HTML: {
					ParseHTML ph = new ParseHTML();
					m_ParseURL.parser = ph;
					parserinfo.TranslateEscapeSequences = true;
					if (lastContentType != null)
						parserinfo.SetParam("HTTP_HTMLCharSet", lastContentType);
					ScanP_FileSize = ph.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.TXT: {
					ParseTXT pt = new ParseTXT();
					m_ParseURL.parser = pt;
					ScanP_FileSize = pt.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.PDF: {
					com.belmerix.findex.pdf.ParsePDF pp = new com.belmerix.findex.pdf.ParsePDF();
					m_ParseURL.parser = pp;
					parserinfo.SetParam("PDF_Passwords", ii.PDF_Passwords);
					parserinfo.SetBoolParam("PDF_ReportCharacterDecodeProblems", ii.PDF_ReportCharacterDecodeProblems);
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.DOC: {
					ParseDOC pp = new ParseDOC();
					m_ParseURL.parser = pp;
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.XLS: {
					ParseXLS pp = new ParseXLS();
					m_ParseURL.parser = pp;
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.PPT: {
					ParsePPT pp = new ParsePPT();
					m_ParseURL.parser = pp;
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo);
					break;
				}
				case URLtoParse.Type.Image: {
					ParseImage pp = new ParseImage();
					m_ParseURL.parser = pp;
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo, m_ParseURL.Title);
					break;
				}
				case URLtoParse.Type.PUB: {
					ParsePUB pp = new ParsePUB();
					m_ParseURL.parser = pp;
					ScanP_FileSize = pp.parse(m_InputFile, this, parserinfo);
					break;
				}
				default:
					// search arraylist of registered parsers
					if (ii.parsers != null) {
						int n = ii.parsers.Count;
						for (int pno = 0; pno < n; pno++) {
							fisParserInfo pi = (fisParserInfo) ii.parsers[pno];
							if (pi.enabled && pi.FileType == m_ParseURL.FileType) {
								m_ParseURL.parser = pi.handler;
								m_ParseURL.parserinfo = pi;
								ScanP_FileSize = pi.handler.parse(m_InputFile, this, pi);
								return;
							}
						}
					}
					return ;
			}
			
			m_CurrentPage.FileSize = ScanP_FileSize;
			m_TotalBytesScanned += ScanP_FileSize;
			
			// Field values are split as priority-0 words with forced end separators. The flag
			// gives each value a word-number gap through StoreWord.
			for (int pfcount = m_PageFields.Count, pfno = 0; pfno < pfcount; pfno++) {
				System.String pfval = (System.String) m_PageFields[pfno];
				m_IncWordNoForFieldSeparator = true;
				SplitIntoWords((sbyte) 0, pfval, true);
				m_IncWordNoForFieldSeparator = false;
			}
			
			// The page's URL is indexed as priority-1 words, which can't run on into later text.
			SplitIntoWords((sbyte) 1, m_ParseURL.URL);
			
			// Flushes any half-built word, then sends the sentinel so the last real word passes
			// the one-word delay and is stored.
			if (m_EndWordNotComplete) {
				PreProcessWord(m_EndWordPriority, m_bufEndWord);
			}
			PreProcessWord(m_EndWordPriority, bufAnyEndWord);
			
			// strip leading and double spaces from the abstract
			int ilen = m_CurrentAbstract.Length;
			int i;
			
			// Drops a space after each newline, then leading spaces and newlines: "\n foo bar"
			// becomes "\nfoo bar" and then "foo bar".
			for (i = 0; i < ilen - 1; i++) {
				if (m_CurrentAbstract[i] == '\n' && m_CurrentAbstract[i + 1] == ' ') {
					m_CurrentAbstract = m_CurrentAbstract.Substring(0, i + 1) + m_CurrentAbstract.Substring(i + 2);
					ilen--;
					i--;
				}
			}
			
			for (; ilen > 0; ilen--) {
				char ch = m_CurrentAbstract[0];
				if (ch != '\n' && ch != ' ') {
					break;
				}
				m_CurrentAbstract = m_CurrentAbstract.Substring(1);
			}
			
			m_CurrentPage.Abstract = m_CurrentAbstract;
			// Added only when newly created, when the parser left addpage on, and when the page
			// isn't noindex.
			if (CreatedNewScanPage && m_ParseURL.parserinfo.addpage && !m_RobotsNoIndex) {
				pages.Add(m_CurrentPage);
				m_PageCount++;
			}
			
			m_CurrentPage.WordCount = m_PageWordCount;
			
			if (!(m_RobotsNoIndex)) {
				// Each indexed page's text is one compression-type byte (0, none) followed by its
				// UTF-8 text.
				byte[] utf8pagetext = Fts.ToUTF8(m_PlainText.ToString());
				Fts.Write12or4(m_PageTextFile, 1, 0);	// text compression type = 0, no compression
				m_PageTextFile.Write(utf8pagetext, 0, (utf8pagetext).Length);
			}
			
			EndPage();
			
			try {
				m_InputFile.Close();
			}
			catch (System.IO.IOException e) {
			}
			m_InputFile = null;
		}
		
		/**
		* Compress percent encoding of URL string, eg "%2F" becomes "/"
		**/
		private System.String ContractURLPercents(System.String URL) {
			while (true) {
				int nPercent = URL.IndexOf('%');
				if (nPercent == - 1) {
					break;
				}
				System.String hexcode = URL.Substring(nPercent + 1, 2);
				try {
					int charcode = Convert.ToInt32(hexcode, 16);
					char ch = (char)charcode;
					URL = URL.Substring(0, nPercent) + ch + URL.Substring(nPercent + 3);
				}
				catch (System.FormatException exc) {
					break;
				}
			}
			return URL;
		}
		
		/// <summary> Check if the current page has already been created, either because
		/// it has already been parsed, or because it has already been linked as a
		/// hyperlink.
		/// Otherwise create it on the end of the pages arraylist.
		/// 
		/// </summary>
		/// <param name="URL"> the pathname of the page we want.  Note that this has already had
		/// the BaseURL stripped from the front of it.
		/// 
		/// </param>
		/// <param name="target"> where self is to be opened
		/// 
		/// </param>
		/// <returns> true if the page is newly created or false if already found
		/// </returns>
		private bool FindOrCreatePage(System.String URL, System.String target) {
			
			if (target == null) {
				target = "";
			}
			
			// The page being left is finished first, so its page lists reach the temporary file
			// before state changes.
			if (m_CurrentPage != null) {
				EndPage();
			}
			
			int npages = pages.Count;
			int pno;
			
			for (pno = 0; pno < npages; pno++) {
				ScanPage page = (ScanPage) pages[pno];
				// Exact, case-sensitive match on the stored pathname.
				if (page.Pathname.Equals(URL)) {
					m_CurrentPage = page;
					return false;
				}
			}
			
			m_CurrentPage = new ScanPage();
			// The page number is the current indexed count. m_WordNo starts at -1 so the first
			// word gets position 0, and a fresh list collects this page's page lists.
			m_CurrentPage.pageno = m_PageCount;
			m_CurrentPage.Pathname = URL;
			m_CurrentPage.BaseURLno = m_BaseUrlNo;
			m_CurrentPage.RevisionNo = 0;
			m_CurrentPage.Target = target;
			m_WordNo = -1;
			m_lcPageListsOnPage = new System.Collections.ArrayList(10);
			
			return true;
		}
		
		private void  EndPage() {
			if (m_CurrentPage == null)
				return ;
			
			// Width of the position table from the page's word count: below 128 one byte (leaving
			// the top bit for the last-entry flag), below 32768 two, else four. A 500-word page
			// uses the 2-byte table.
			sbyte PosnFileToUse = 4;
			if (m_WordNo < 128) {
				PosnFileToUse = 1;
			}
			else if (m_WordNo < 32768) {
				PosnFileToUse = 2;
			}
			WritePLsForPage(PosnFileToUse);
			m_CurrentPage.WordCount = m_WordNo;
			m_CurrentPage = null;
		}
		
		/// <summary>
		/// For each page list touched on the page, writes its positions, then appends a 13-byte
		/// temporary entry at the end of the file and links it in. For example, a second entry at
		/// offset 13 after one at 0 causes 13 to be written at byte 9, the first entry's next
		/// field.
		/// </summary>
		private void  WritePLsForPage(sbyte PosnFileToUse) {
			System.Collections.IEnumerator enuworditem = m_lcPageListsOnPage.GetEnumerator();
			while (enuworditem.MoveNext()) {
				PageList word = (PageList) enuworditem.Current;
				PageListEntry ple = word.pleCurrentPage;
				WritePLEpositions(PosnFileToUse, ple);
				int tcko = (int) m_TempPageListFile.Seek(0L, System.IO.SeekOrigin.End);
				// write page number
				int pno0 = ple.page.pageno;
				Fts.Write12or4(m_TempPageListFile, 4, pno0);
				short anchorno = ple.anchorno;
				if (anchorno > 31) {
					anchorno = 0;
				}
				byte anchorno_plus_bits = (byte) anchorno;
				// Type bits match the final page list: none for the 1-byte table, 0x20 for 2-byte,
				// 0x60 for 4-byte, 0x40 for no positions.
				switch (ple.PositionTableNo) {
					case 1:
						break;
					case 2:
						anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x20);
						break;
					case 4:
						anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x60);
						break;
					case 0:
						anchorno_plus_bits = (byte) (anchorno_plus_bits | 0x40);
						break;
					default:
						throw new System.IO.IOException("pagelistentry.PositionTableNo error");
				}
				Fts.Write12or4(m_TempPageListFile, 1, anchorno_plus_bits);
				Fts.Write12or4(m_TempPageListFile, 4, ple.PositionOffset);
				Fts.Write12or4(m_TempPageListFile, 4, - 1);
				
				if (word.tempPLElastOffset != - 1) {
					m_TempPageListFile.Seek((word.tempPLElastOffset + 9), System.IO.SeekOrigin.Begin);
					Fts.Write12or4(m_TempPageListFile, 4, tcko);
				}
				if (word.pleOffset_tempPLEstartOffset == - 1) {
					word.pleOffset_tempPLEstartOffset = tcko;
				}
				word.tempPLElastOffset = tcko;
				word.pleCurrentPage = null;
			}
		}
		
		/// <summary>
		/// Writes the held positions of each given entry, used for field entries once the crawl
		/// ends.
		/// </summary>
		private void  WriteSavedPLEpositions(sbyte PosnFileToUse, System.Collections.ArrayList ples) {
			System.Collections.IEnumerator enuple = ples.GetEnumerator();
			while (enuple.MoveNext()) {
				PageListEntry ple = (PageListEntry) enuple.Current;
				WritePLEpositions(PosnFileToUse, ple);
			}
		}

        /// <summary>
        /// Table 0 means the entry has no positions. Otherwise the entry records the table and its
        /// current entry count as offset. Positions [3, 7, 12] written to table 2 at count 40 fill
        /// entries 40 to 42, the last one flagged.
        /// </summary>
        private void WritePLEpositions(sbyte PosnFileToUse, PageListEntry pagelistentry)
		{
			if (pagelistentry == null || pagelistentry.positions == null)
				return ;
			
			pagelistentry.PositionTableNo = 0;
			int nposns = pagelistentry.positions.Count;
			if (nposns > 0) {
				pagelistentry.PositionTableNo = PosnFileToUse;
				switch (PosnFileToUse) {
					
					case 1:
						pagelistentry.PositionOffset = m_CurrentPosn1Offset; break;
					
					case 2:
						pagelistentry.PositionOffset = m_CurrentPosn2Offset; break;
					
					case 4:
						pagelistentry.PositionOffset = m_CurrentPosn4Offset; break;
					
					default:
						throw new System.IO.IOException("duff PosnFileToUse");
				}
				for (int wordi = 0; wordi < nposns; wordi++) {
					int wordno0 = (int) pagelistentry.positions[wordi];
					bool lastone = wordi == nposns - 1;
					switch (PosnFileToUse) {
						
						case 1:
							Fts.Write12or4(m_Posn1File, 1, wordno0, lastone);
							m_CurrentPosn1Offset++;
							break;
						
						case 2:
							Fts.Write12or4(m_Posn2File, 2, wordno0, lastone);
							m_CurrentPosn2Offset++;
							break;
						
						case 4:
							Fts.Write12or4(m_Posn4File, 4, wordno0, lastone);
							m_CurrentPosn4Offset++;
							break;
						
						default:
							throw new System.IO.IOException("duff PosnFileToUse");
					}
				}
			}
			// Positions are dropped once written so the memory is freed. A second call with the
			// same entry returns early at the null check above.
			pagelistentry.positions = null;
		}
		
        /// <summary>
        /// Search the given URL for hypertext.
        /// If the URL is not to be scanned (due to FileType or IncludeFiles/ExcludeFiles)
        /// then we don't do anything.
        /// Otherwise we create a URLtoParse object containing the URL and then
        /// add this to the end of the PagesToParse structure.
        /// </summary>
        /// <param name="URL">the URL to search</param>
        /// <param name="Target">the frame in which the hyperlink forList URL should be opened</param>
        internal void ParseInto(System.String URL, System.String Target)
        {
            // Same as the three-argument form with no title.
            ParseInto(URL, Target, null);
        }

		/// <summary> Search the given URL for hypertext.  If the URL is not to be
		/// scanned (due to FileType or IncludeFiles/ExcludeFiles) then we don't
		/// do anything.  Otherwise we create a URLtoParse object containing the URL
		/// and then add this to the end of the PagesToParse structure.
		/// 
		/// </summary>
		/// <param name="URL">    the URL to search
		/// </param>
		/// <param name="Target"> the frame in which the hyperlink forList URL should be opened
		/// 
		/// </param>
		internal void ParseInto(System.String URL, System.String Target, System.String title)
		{
			if (m_RobotsNoFollowLinks || m_NoFollowLinksComment) {
				// don't scan this page for links to other pages
				return ;
			}
            if (ii.ScanType == fisScanType.directory)
            {
                // links don't matter here
                return;
            }

			URL = URL.Trim();
			
			if (m_BaseTag != null && Fts.IsAbsoluteURL(URL) == 0 && !URL.StartsWith("#")) {
				URL = m_BaseTag + URL;
			}
			
			if (ii.MaxURLLength > 0) {
				if (URL.Length > ii.MaxURLLength) {
					int n = 20;
					if (URL.Length < n)
						n = URL.Length;
					ReportError("URL length (" + URL.Length + ") exceeds MaxURLLength: " + URL.Substring(0, n) + "...");
					return ;
				}
			}
			
			// convert backslashes to forward slashes
			// remove double slashes

			System.String isType = URL;
			int pos = Fts.IsAbsoluteURL(URL);
			System.String scheme = "";
			if (pos != 0) {
				scheme = isType;
				scheme = scheme.Substring(0, pos + 1);
				isType = isType.Substring(pos + 1);
				if (isType.StartsWith("//")) {
					isType = isType.Substring(2);
					scheme = scheme + "//";
				}
			}
			int sposn = isType.IndexOf('?');
			int hposn = isType.IndexOf('#');
			System.String parameters = "";
			if (sposn != -1 || hposn != -1) {
				if (sposn != -1) {
					if (hposn != -1 && hposn < sposn) {
						pos = hposn;
					}
					else {
						pos = sposn;
					}
				}
				else {
					pos = hposn;
				}
				parameters = isType;
				parameters = parameters.Substring(pos);
				isType = isType.Substring(0, pos);
			}

			isType = isType.Replace('\\', '/');
			for (; ; ) {
				int nDoubleSlash = isType.IndexOf("//");
				if (nDoubleSlash == - 1) {
					break;
				}
				isType = isType.Substring(0, nDoubleSlash) + isType.Substring(nDoubleSlash + 1);
			}
			URL = scheme;
			URL += isType;
			URL += parameters;
			
			System.String lcURL = URL.ToLower();
			hposn = lcURL.IndexOf('#');
			if (hposn != - 1) {
				lcURL = lcURL.Substring(0, hposn);
			}
			
			int URLlen = lcURL.Length;
			if (URLlen == 0) {
				return ;
			}
			
			// An empty target takes the current page's target; relative links are resolved from
			// the current page's directory.
			if (Target.Length == 0)
				Target = m_ParseURL.Target;
			
			// Assume that the URL doesn't refer to another server
			// First look for dir
			System.String dir = "";
			sposn = m_ParseURL.URL.LastIndexOf('/');
			if (sposn != - 1) {
				dir = m_ParseURL.URL;
				dir = dir.Substring(0, sposn + 1);
			}
			bool absURL = false;
			// A leading '/' means the site root. In a file scan a bare "/" is ignored; under a
			// subdirectory base the host is put in front, which makes the link absolute so the
			// base check below decides.
			if (URL[0] == '/') {
				// Could be same site but with reg exp of server missing,
				// so just adjust
				dir = "";
				URL = URL.Substring(1);
				lcURL = lcURL.Substring(1);
				URLlen--;
				
				if (ii.ScanType == fisScanType.file && URLlen == 0) {
					return ;
				}
				
				if (m_BaseURLhasSubDir) {
					// a root-relative link is relative to the host, not to the base URL's subdirectory
					System.String newhdr = m_BaseURLhost;
					System.String newURL = newhdr + URL;
					URL = newURL;
					newURL = newhdr + lcURL;
					lcURL = newURL;
					URLlen = lcURL.Length;
				}
			}
			absURL = Fts.IsAbsoluteURL(lcURL) > 0;
			
			if (absURL && ii.ScanType == fisScanType.url && m_BaseURL.Length > 0) {
				System.String lcbase = m_BaseURL.ToLower();
				int lcbaselen = lcbase.Length;
				if (lcbase[lcbaselen - 1] == '/') {
					lcbase = lcbase.Substring(0, lcbaselen - 1);
				}
				if (lcURL.StartsWith(lcbase)) {
					absURL = false;
					dir = "";
					if (URLlen >= lcbaselen) {
						URL = URL.Substring(lcbaselen);
					}
					else if (URLlen == lcbaselen - 1) {
						URL = "";
					}
				}
			}
			// The type comes from the path without query or fragment; the current page is recorded
			// as the parent.
			URLtoParse.Type FileType = GetFileType(isType);
			if (absURL || FileType == URLtoParse.Type.BAD) {
				return ;
			}
			
			dir += URL;
			URLtoParse p = new URLtoParse(dir, m_ParseURL.URL, Target, FileType, title);
			m_PagesToParse.Add(p);
		}
		
		/// <summary>
		/// Switches indexing to another page on request. An absolute URL must lie under the base
		/// and is stored relative to it. A new page is added at once, whatever the noindex state.
		/// </summary>
		public void  SetPage(System.String URL, System.String target) {
			if (Fts.IsAbsoluteURL(URL) > 0) {
				System.String lcURL = URL.ToLower();
				bool gotPageInBaseUrl = false;
				if (m_BaseURL.Length > 0) {
					System.String lcbase = m_BaseURL.ToLower();
					int lcbaselen = lcbase.Length;
					if (lcbase[lcbaselen - 1] != '/') {
						lcbase = lcbase + '/';
						lcbaselen++;
					}
					if (lcURL.StartsWith(lcbase)) {
						gotPageInBaseUrl = true;
						URL = URL.Substring(lcbaselen);
					}
				}
				if (!gotPageInBaseUrl) {
					ReportError("SetPage(" + URL + "): invalid Base URL");
					return ;
				}
			}
			
			if (findex.QuietMode == 0) {
				findex.OutStream.Write("..." + URL);
			}
			try {
				bool CreatedNewScanPage = FindOrCreatePage(URL, target);
				if (CreatedNewScanPage) {
					pages.Add(m_CurrentPage);
					m_PageCount++;
				}
			}
			catch (System.IO.IOException e) {
				ReportError("SetPage: " + e);
			}
		}
		
		public int Tag(System.String tag) {
			tag = tag.ToLower();
			// The previous tag's attribute state ends when a new tag begins.
			if (m_TagState < 0)  m_TagState = 0;
			// In ignore mode every tag is swallowed; only closing applet, script, style or div
			// ends it.
			if (m_IgnoreText) {
				if (tag.Equals("/applet") || tag.Equals("/script") || tag.Equals("/style") || tag.Equals("/div")) {
					// end of applet/script/style
					m_IgnoreText = false;
				}
				return 0;
			}
			if (m_IgnoreTextOnly && tag.Equals("/div")) {
				m_IgnoreTextOnly = false;
				return 0;
			}
			// Ends the word in progress with a space when the nospyabstract div closes; all other
			// tags are swallowed until then.
			if (m_IgnoreTextInAbstract) {
				if (tag.Equals("/div")) {
					SplitIntoWords(m_InHeading ? (sbyte) 2 : (sbyte) 3, " ");
					m_IgnoreTextInAbstract = false;
				}
				return 0;
			}
			// Every tag until "/title" returns TAG_TITLE. After it, TaggedText takes text received
			// in the TAG_TITLE_ENDED state as the title, and the next tag clears that state.
			if (tag.Equals("title")) {
				m_GotTitle = true;
				m_TagState = TAG_TITLE;
				return TAG_TITLE;
			}
			if (m_TagState == TAG_TITLE) {
				if (tag.Equals("/title")) {
					m_TagState = TAG_TITLE_ENDED;
					return 0;
				}
				return TAG_TITLE;
			}
			if (tag.Equals("a")) {
				m_AttREL = "";
				m_AttHREF = "";
				m_AttTarget = "";
				m_TagState = TAG_A;
				return 0;
			}
			if (tag.Equals("frame")) {
				m_AttREL = "";
				m_AttHREF = "";
				m_AttTarget = "";
				m_TagState = TAG_FRAME;
				return 0;
			}
			if (tag.Equals("meta")) {
				m_TagState = TAG_META;
				m_AttMetaHttpEquiv = "";
				m_AttMetaName = "";
				m_AttMetaContents = "";
				return 0;
			}
			if (tag.Equals("div")) {
				m_TagState = TAG_DIV;
				return 0;
			}
			if (tag.Equals("img")) {
				m_TagState = TAG_IMG;
				m_AttImgSrc = "";
				m_AttImgAlt = "";
				return 0;
			}
			if (tag.Equals("body")) {
				m_TagState = TAG_BODY;
				return 0;
			}
			// h1 to h6 raise following text to priority 2; the matching close tag sets it back to
			// 3.
			if (tag.Length == 2 && tag[0] == 'h') {
				char h = tag[1];
				if (h >= '1' && h <= '6') {
					m_TagState = 0;
					m_InHeading = true;
					return 0;
				}
			}
			if (m_InHeading && tag.Length == 3 && tag.StartsWith("/h")) {
				char h = tag[2];
				if (h >= '1' && h <= '6') {
					m_TagState = 0;
					m_InHeading = false;
					return 0;
				}
			}			
			
			// Block tags end the current word and start a new abstract line, then carry on to the
			// checks below.
			if (tag.Equals("br") || tag.Equals("p") || tag.Equals("hr") ||
				tag.Equals("wbr") || tag.Equals("td") || tag.Equals("th") ||
				tag.Equals("li") || tag.Equals("dl") || tag.Equals("dt") ||
				tag.Equals("dd")) {

				SplitIntoWords(m_InHeading ? (sbyte) 2 : (sbyte) 3, " ");
				m_ForceAbstractLinefeed = true;
				// fall thru
			}
			
			if (tag.Equals("applet") || tag.Equals("script") || tag.Equals("style")) {
				m_IgnoreText = true;
				return 0;
			}
			// Inside noframes only the abstract is gathered; the tag still carries on to the
			// checks below.
			if (tag.Equals("noframes")) {
				m_OnlyStoreAbstract = true;
				// fall thru
			}
			if (tag.Equals("base")) {
				m_TagState = TAG_BASE;
				return 0;
			}
			
			// Any other tag can still give a followable href.
			m_TagState = TAG_ANOTHER;
			m_AttREL = "";
			m_AttHREF = "";
			m_AttTarget = "";
			return 0;
		}

		/// <summary>
		/// Called when '>' or '/>' is seen in an HTML tag.
		/// </summary>
		public void TagEnd() {
            try {
                // Links are queued when their tag ends, after all attributes have arrived; an img
                // also queues its src, with the alt text as title.
                if (m_TagState == TAG_A || m_TagState == TAG_FRAME || m_TagState == TAG_ANOTHER)
                    ProcessHrefTagEnd();
                if (m_TagState == TAG_META)
                    ProcessMetaTagEnd();
                if (m_TagState == TAG_IMG && m_AttImgSrc.Length > 0)
                    ParseInto(m_AttImgSrc, "", m_AttImgAlt);
            } catch (System.IO.IOException e) {
                if (findex.QuietMode < 2)
                    com.belmerix.util.SupportClass.WriteStackTrace(e, findex.ErrStream);
            }
		}

		private void ProcessHrefTagEnd() {
			// A rel or spy value of "ignore", or one containing "nofollow", stops the link; with
			// IgnorePage on, links are followed only after a title.
			if (m_AttREL.Length > 0) {
				m_AttREL = m_AttREL.ToLower();
				if (m_AttREL.Equals("ignore") || m_AttREL.IndexOf("nofollow") != - 1) {
					return ;
				}
			}
			if (m_AttHREF.Length > 0) {
				if (m_GotTitle || !ii.IgnorePage) {
					ParseInto(m_AttHREF, m_AttTarget);
				}
			}
		}

		private void ProcessMetaTagEnd() {
			// Every named meta tag becomes a field, and content-language also becomes field
			// "lang". In the chain below, content-type is checked first, so a content-type tag
			// never sets an abstract.
			ProcessField(m_AttMetaName, m_AttMetaContents);
			if (m_AttMetaHttpEquiv.Equals("content-language")) {
				ProcessField("lang", m_AttMetaContents);
			}
			
			if (m_AttMetaHttpEquiv.Equals("content-type")) {
				// content="text/html; charset=iso-8859-1
				int charset = ScanCharset.GetHTMLCharSet(m_AttMetaContents);
				if (charset == ScanCharset.NO_CHARSET) {
					ReportError("The character set for this page is not recognised.\r\n" +
						"  It is '" + m_AttMetaContents + "'.  Scan of page continuing.");
				}
				else {
					// Switches the running parser to the charset named in the tag; an unknown
					// charset is reported and the page goes on.
					m_ParseURL.parser.SetCharset(charset);
				}
			}
			else if (m_AttMetaName.Equals("description")
                && m_AttMetaContents.Length > 0
                && ii.UseMetaDescriptionAsAbstract) {
                
                // A meta description or abstract replaces any abstract text so far and stops more
                // words being added. In the abstract, upper-case "<BR>" becomes a newline.
                m_CurrentAbstract = m_AttMetaContents;
				m_GotAbstract = true;
			}
			else if (ii.UseMetaAbstractAsAbstract
                && m_AttMetaName.Equals("abstract")
                && m_AttMetaContents.Length > 0) {
				
                int nbr;
				while ((nbr = m_AttMetaContents.IndexOf("<BR>")) != - 1) {
					m_AttMetaContents = m_AttMetaContents.Substring(0, nbr)
                        + '\n' + m_AttMetaContents.Substring(nbr + 4);
				}
                m_CurrentAbstract = m_AttMetaContents;
				m_GotAbstract = true;
			}
			else if (m_AttMetaName.Equals("phd-spy-rebase")
                && m_AttMetaContents.Length > 0) {
				
                // Content is "base[,path[,target]]". An empty base keeps the page's base number, a
                // known base is reused, and a new one is written and numbered, up to 254. Path "-"
                // keeps only the file name, "+" keeps the pathname, and any other path replaces
                // it.
                System.String useURL = m_AttMetaContents;
				System.String withURL = "";
				System.String andURL = "";
				bool doWith = false;
				bool doAnd = false;
				int commaposn = m_AttMetaContents.IndexOf(',');
				if (commaposn != - 1) {
					doWith = true;
					useURL = m_AttMetaContents.Substring(0, commaposn);
					System.String next = m_AttMetaContents.Substring(commaposn+1);
					commaposn = next.IndexOf(',');
					if (commaposn == - 1) {
						withURL = next;
					}
					else {
						doAnd = true;
						withURL = next.Substring(0, commaposn);
						andURL = next.Substring(commaposn+1);
					}
				}
				int BaseUrlptr = - 1;
				if (useURL.Length == 0) {
					BaseUrlptr = - 2;
				}
				else {
					for (System.Int16 i = 0; i < m_MaxBaseUrlNo; i++) {
						System.String val = (System.String) m_BaseUrls[i];
						if (val == useURL) {
							BaseUrlptr = i;
							break;
						}
					}
				}
				if (BaseUrlptr == - 1) {
					if (m_MaxBaseUrlNo == 254) {
						ReportError("META phd-spy-rebase too many Base URLs");
						return ;
					}
					if (!ii.UseNoBaseURLs) {
						Fts.WriteString(m_BaseURLNamesFile, useURL);
					}
					m_BaseUrls.Add(useURL);
					m_MaxBaseUrlNo++;
					BaseUrlptr = m_MaxBaseUrlNo - 1;
				}
				if (BaseUrlptr != - 2) {
					m_CurrentPage.BaseURLno = (System.Int16) (BaseUrlptr + 1);
				}
				if (doWith) {
					if (withURL.Equals("-")) {
						int sposn = m_CurrentPage.Pathname.LastIndexOf('/');
						if (sposn != - 1) {
							m_CurrentPage.Pathname = m_CurrentPage.Pathname.Substring(sposn+1);
						}
					}
					else if (!withURL.Equals("+")) {
						m_CurrentPage.Pathname = withURL;
					}
				}
				if (doAnd) {
					m_CurrentPage.Target = andURL;
				}
			}
			else if (m_AttMetaName.Equals("phd-spy-revision") ||
				m_AttMetaName.Equals("phd-spy-priority")) {
				// The number must parse and lie within 0 to 255, since it goes into a single byte
				// of the page record.
				if (m_AttMetaContents.Length > 0) {
					int revno = -1;
					try {
						revno = int.Parse(m_AttMetaContents);
					}
					catch (System.Exception e) {
					}
					if (revno < 0 || revno > 255) {
						ReportError("META phd-spy-priority is invalid: " + m_AttMetaContents);
						return ;
					}
					m_CurrentPage.RevisionNo = (System.Int16) revno;
				}
			}
			else if (m_AttMetaName.Equals("robots") && m_AttMetaContents.Length > 0) {
				// set global robotsnoindex and noindexoverride if desired
				m_AttMetaContents = m_AttMetaContents.ToLower();
				com.belmerix.util.PHDStringTokenizer pst =
					new com.belmerix.util.PHDStringTokenizer(m_AttMetaContents, ",", true);
				bool indexit = true;
				bool followLinks = true;
				bool spyignore = false;
				// Later tokens override earlier ones, and "spyignore" makes the whole tag be
				// ignored. Noindex set by include/exclude always stays on.
				while (pst.hasMoreTokens()) {
					System.String token = pst.nextToken();
					if (token.Equals("index")) {
						indexit = true;
					}
					else if (token.Equals("noindex") || token.Equals("no-index")) {
						indexit = false;
					}
					else if (token.Equals("follow")) {
						followLinks = true;
					}
					else if (token.Equals("nofollow")) {
						followLinks = false;
					}
					else if (token.Equals("all")) {
						indexit = true;
						followLinks = true;
					}
					else if (token.Equals("none")) {
						indexit = false;
						followLinks = false;
					}
					else if (token.Equals("spyignore")) {
						spyignore = true;
						break;
					}
				}
				if (!spyignore) {
					m_RobotsNoFollowLinks = ! followLinks;
					m_RobotsNoIndex = ! indexit;
					if (m_RobotsNoIndexOverride)
						m_RobotsNoIndex = true;
				}
			}			
		}
		
		/// <summary>
		/// Handles one attribute of the open tag. Values are trimmed, escapes are translated for
		/// HTML, and empty values are ignored. a, frame and meta tags return 1; the others fall
		/// through and return 0.
		/// </summary>
		public int Attribute(System.String name, System.String text) {
			try {
				System.String lcName = name.ToLower();
				text = text.Trim();
				
				if (m_ParseURL.parserinfo.TranslateEscapeSequences) {
					text = CharEscSeq.TranslateEscapeSequences(text);
				}
				
				if (text.Length == 0)
					return 0;
				
				if (m_TagState == TAG_A) {
					if (lcName.Equals("name")) {
						// Unless the page is noindex, each named anchor's name goes to the names
						// file, its offset is stored for the page and the anchor count rises for
						// later words.
						if (!m_RobotsNoIndex) {
							System.String anchorForList = text;
							int strlen = Fts.WriteString(m_AnchorNamesFile, anchorForList);
							m_CurrentPage.AnchorPtrs.Add(m_anchornameptr);
							m_anchornameptr += strlen;
							m_CurrentAnchorNo++;
						}
					}
					else if (lcName.Equals("href")) {
						m_AttHREF = text;
					}
					else if (lcName.Equals("target")) {
						m_AttTarget = text;
					}
					else if (lcName.Equals("spy")) {
						m_AttREL = text;
					}
					else if (lcName.Equals("rel")) {
						m_AttREL = text;
					}
					return 1;
				}
				
				if (m_TagState == TAG_FRAME) {
					if (lcName.Equals("src")) {
						m_AttHREF = text;
					}
					else if (lcName.Equals("name")) {
						m_AttTarget = text;
					}
					else if (lcName.Equals("spy")) {
						m_AttREL = text;
					}
					return 1;
				}
				
				if (m_TagState == TAG_META) {
					if (lcName.Equals("content")) {
						m_AttMetaContents = text;
					}
					else {
						System.String lctext = text.ToLower();
						if (lcName.Equals("name")) {
							m_AttMetaName = lctext;
						}
						else if (lcName.Equals("http-equiv")) {
							m_AttMetaHttpEquiv = lctext;
						}
					}
					return 1;
				}
				
				// div classes switch on ignore modes that the next "/div" ends: nospy hides text,
				// nospytext hides text only, nospyabstract keeps text out of the abstract.
				if (m_TagState == TAG_DIV && lcName.Equals("class")) {
					System.String className = text;
					if (className.Equals("nospy")) {
						m_IgnoreText = true;
					}
					if (className.Equals("nospytext")) {
						m_IgnoreTextOnly = true;
					}
					if (className.Equals("nospyabstract")) {
						m_IgnoreTextInAbstract = true;
					}
				}
				
				if (m_TagState == TAG_IMG) {
					if (lcName.Equals("src")) {
						m_AttImgSrc = text;
					}
					if (lcName.Equals("alt")) {
						m_AttImgAlt = text;
						ProcessField("img", text);
					}
				}
				
				if (m_TagState == TAG_BODY && lcName.Equals("lang")) {
					// <body lang="en-GB">
					ProcessField("lang", text);
				}

				if (m_TagState == TAG_BASE && lcName.Equals("href")) {
					m_BaseTag = text;
				}

				if (m_TagState == TAG_ANOTHER) {
					if (lcName.Equals("href")) {
						m_AttHREF = text;
					}
					else if (lcName.Equals("target")) {
						m_AttTarget = text;
					}
					else if (lcName.Equals("spy")) {
						m_AttREL = text;
					}
					else if (lcName.Equals("rel")) {
						m_AttREL = text;
					}
				}
			}
			catch (System.IO.IOException e) {
                if (findex.QuietMode < 2)
                    com.belmerix.util.SupportClass.WriteStackTrace(e, findex.ErrStream);
			}
			return 0;
		}

		public int TaggedText(System.String text) {
			text = text.Trim();
			
			if (m_ParseURL.parserinfo.TranslateEscapeSequences) {
				text = CharEscSeq.TranslateEscapeSequences(text);
			}
			
			text = CharCanon.CanonicaliseText(text);

			// The title can become the description unless the instructions set one. Only the first
			// title is used, except that in a directory scan an index.* or default.* page replaces
			// it.
			if (m_TagState == TAG_TITLE_ENDED) {
				if (!m_DescriptionWasSet) {
					bool isdefaultdoc = ii.ScanType == fisScanType.directory &&
						(m_ParseURL.URL.StartsWith("index.") ||
							m_ParseURL.URL.StartsWith("default."));
					if (!m_DescriptionGotFromTitle || isdefaultdoc) {
						if (text.Length > 0) {
							m_DescriptionGotFromTitle = true;
							m_Description = text;
						}
					}
				}
				ProcessField("title", text);
				m_CurrentPage.Title = text;
				return 0;
			}
			// Text inside a heading is indexed at priority 2, other text at 3.
			SplitIntoWords(m_InHeading ? (sbyte) 2 : (sbyte) 3, text);
			return 0;
		}
		
		public int PlainText(System.String text) {
			if (m_ParseURL.parserinfo.TranslateEscapeSequences) {
				text = CharEscSeq.TranslateEscapeSequences(text);
			}
			
			text = CharCanon.CanonicaliseText(text);

			SplitIntoWords(m_InHeading ? (sbyte) 2 : (sbyte) 3, text);
			return 0;
		}
		
		// html comments
		public void  Comment(System.String text) {
			// Recognised markers have the form "prefix: words". Words are "all", "index" and
			// "follow", separated by commas or spaces; "all" sets both flags, index the text one
			// and follow the link one.
			if (text.IndexOf(':') == - 1)
				return ;
			
			text = text.ToLower().Trim();
			bool onComment = false;
			bool offComment = false;
			
			if (text.StartsWith("googleon:") || text.StartsWith("findinsiteon:")) {
				onComment = true;
			}
			if (text.StartsWith("googleoff:") || text.StartsWith("findinsiteoff:")) {
				offComment = true;
			}
			if (!(onComment || offComment))
				return ;
			
			int nposn = text.IndexOf(':');
			if (nposn == - 1)
				return ;
			
			text = text.Substring(nposn + 1);
			System.String[] words = text.Split(new char[] {',', ' '});
			for (int i = 0; i < words.Length; i++) {
				System.String word = words[i];
				
				if (word == "all") {
					if (onComment) {
						m_IgnoreTextComment = false;
						m_NoFollowLinksComment = false;
					}
					else if (offComment) {
						m_IgnoreTextComment = true;
						m_NoFollowLinksComment = true;
					}
				}
				
				if (word == "index") {
					if (onComment) {
						m_IgnoreTextComment = false;
					}
					else if (offComment) {
						m_IgnoreTextComment = true;
					}
				}
				
				if (word == "follow") {
					if (onComment) {
						m_NoFollowLinksComment = false;
					}
					else if (offComment) {
						m_NoFollowLinksComment = true;
					}
				}				
			}
		}
		
		/// <summary> Add this metafield to the fields structure for this page if approp.
		/// </summary>
		/// <param name="FieldName"></param>
		/// <param name="FieldValue"></param>
		private void  ProcessField(System.String FieldName, System.String FieldValue) {
			
			// Noindex pages and empty names or values add nothing.
			if (m_RobotsNoIndex || FieldName == null || FieldValue == null)
				return ;
			
			FieldName = FieldName.Trim();
			FieldValue = FieldValue.Trim();
			if (FieldName.Length == 0 || FieldValue.Length == 0)
				return ;
			
			// Dots in field names become colons, so "dc.title" is stored as "dc:title".
			FieldName = FieldName.Replace('.', ':');
			
			MetaField newmf = null;
			System.String lc = FieldName.ToLower();
			
			int nfields = m_Fields.Count;
			int fi;
			
			// Fields are kept sorted by CompareTo on the lowercase name; the loop stops at the
			// match or at the first larger name, which is where a new field goes.
			for (fi = 0; fi < nfields; fi++) {
				MetaField mf = (MetaField) m_Fields[fi];
				int nposn = mf.lcname.CompareTo(lc);
				if (nposn == 0) {
					newmf = mf;
					break;
				}
				if (nposn > 0)
					break;
			}
			//fi is the index of where we are to insert a new field
			//or reuse an existing one
			
			if (newmf == null) {
				newmf = new MetaField(this, lc);
				m_Fields.Insert(fi, newmf);
			}
			
			// The value is split into words when the page ends (see Parse2) and also added to the
			// field's own word list.
			m_PageFields.Add(FieldValue);
			newmf.addLine(FieldValue);
		}
		
		public void  ReportError(System.String ErrorMsg) {
			// Every call counts towards DoScan's negative result. The message is prefixed with the
			// page URL and either the parser's position or, when it has none, the parent URL.
			m_errors++;
			System.String serrs = "";
			System.String extra = null;
			if (m_ParseURL != null) {
				serrs = m_ParseURL.URL;
				System.String t1 = null;
				if (m_ParseURL.parser != null) {
					t1 = m_ParseURL.parser.GetPosition();
				}
				if (t1 != null) {
					serrs = serrs + " " + t1;
				}
				else {
					extra = " (page linked from " + m_ParseURL.ParentURL + ")";
				}
				serrs = serrs + ": ";
			}
			serrs = serrs + ErrorMsg;
			if (extra != null) {
				serrs += extra;
			}
			m_ErrorList = m_ErrorList + serrs + "\r\n";
			
			if (findex.QuietMode < 2) {
				findex.ErrStream.WriteLine(serrs);
			}
		}
		
		/// <summary> Does nothing if quietMode !=0</summary>
		public void ShowProgress() {
			if (findex.QuietMode == 0) {
				findex.OutStream.Write(".");
			}
		}

		public bool AbortNow() { return m_UserAbortNow; }

		private void WritePageText(System.String text, bool ForceEndSeparators)
		{
			// Appends text while collapsing space runs; the flag carries across calls, so "a "
			// followed by "  b" stores "a b". Forced separators add a trailing space.
			int origlen = m_PlainText.Length;
			m_PlainText.Append(text);
			for (int x = text.Length, i = 0; i < x; i++) {
				bool is_a_space = m_PlainText[origlen + i] == ' ';
				if (is_a_space && LastPageTextCharWasSpace) {
					m_PlainText.Remove(origlen + i, 1);
					i--; x--;
				}
				LastPageTextCharWasSpace = is_a_space;
			}
			if (ForceEndSeparators && !LastPageTextCharWasSpace) {
				m_PlainText.Append(' ');
				LastPageTextCharWasSpace = true;
			}
		}

		internal void SplitIntoWords(System.SByte priority, System.String Line) {
			SplitIntoWords(priority, Line, false);
		}

		internal void SplitIntoWords(System.SByte priority, System.String Line, bool ForceEndSeparators)
		{
			// Nothing is indexed or kept as page text while any ignore flag is on, the page is
			// noindex, or IgnorePage is on and no title has been seen.
			if (m_IgnoreText || m_IgnoreTextOnly || m_RobotsNoIndex || m_IgnoreTextComment) {
				return ;
			}
			if (!m_GotTitle && ii.IgnorePage) {
				return ;
			}
			
			// Priorities 0 and 1 (fields and URL) get a trailing space, so they always end a word
			// and never join the next call.
			bool canBreakWithinLine = priority > 1;
			if (!canBreakWithinLine) {
				Line = Line + ' ';
			}
			
			int LineLength = Line.Length;
			
			int j;
			char ch;
			
			if (LineLength == 0)
				return ;
			
			WritePageText(Line, ForceEndSeparators);
			
			// A word held over from the last call is finished when this text starts with a
			// separator, a non-Latin character or a forced break.
			if (m_EndWordNotComplete) {
				ch = Line[0];
				bool islatin = com.belmerix.find.CharSet.IsUnicodeCharLatin(ch);
				if (ForceEndSeparators || com.belmerix.find.CharSet.IsUnicodeSeparator(ch) || !islatin) {
					PreProcessWord(m_EndWordPriority, m_bufEndWord);
					m_EndWordNotComplete = false;
				}
			}
			
			bool donteol = false;
			// If the text ends in a Latin letter, the last word is held for the next call.
			// PlainText("inter") then PlainText("national rules") index "international" and hold
			// "rules".
			ch = Line[LineLength - 1];
			bool islatin2 = com.belmerix.find.CharSet.IsUnicodeCharLatin(ch);
			if (islatin2 && !ForceEndSeparators && !com.belmerix.find.CharSet.IsUnicodeSeparator(ch)) {
				donteol = true;
			}
			
			if (m_EndWordNotComplete) {
				m_bufSplitWord = new System.Text.StringBuilder(m_bufEndWord.ToString());
			}
			System.Text.StringBuilder buf2 = null;
			
			for (j = 0; j < LineLength; j++) {
				ch = Line[j];
				if (ch == 0)
					ch = ' ';
				
				bool islatin = true;
				bool isSep = com.belmerix.find.CharSet.IsUnicodeSeparator(ch);
				if (!isSep)
					islatin = com.belmerix.find.CharSet.IsUnicodeCharLatin(ch);
				// Each non-Latin character is a word of its own. Separators end the word being
				// built and, while the abstract is open and priority is above 1, are kept for the
				// abstract.
				if (!islatin || isSep) {
					if (buf2 != null) {
						if (m_EndWordNotComplete) {
							m_bufSplitWord.Append(buf2.ToString());
							m_EndWordNotComplete = false;
						}
						else {
							m_bufSplitWord = buf2;
						}
						PreProcessWord(priority, m_bufSplitWord);
						buf2 = null;
					}
					else if (m_EndWordNotComplete) {
						PreProcessWord(priority, m_bufSplitWord);
						m_EndWordNotComplete = false;
					}
					
					if (!m_GotAbstract) {
						if (isSep) {
							if (canBreakWithinLine)
								m_bufSeparators.Append(ch);
						}
					}
					if (!islatin) {
						if (m_bufSplitWord == null)
							m_bufSplitWord = new System.Text.StringBuilder();
						else
							m_bufSplitWord.Length = 0;
						m_bufSplitWord.Append(ch);
						PreProcessWord(priority, m_bufSplitWord);
					}
					
					continue;
				}
				if (buf2 == null)
					buf2 = new System.Text.StringBuilder();
				buf2.Append(ch);
			}
			if (!donteol) {
				if (buf2 != null || m_EndWordNotComplete) {
					if (buf2 != null) {
						if (m_EndWordNotComplete) {
							m_bufSplitWord.Append(buf2.ToString());
							m_EndWordNotComplete = false;
						}
						else {
							m_bufSplitWord = buf2;
						}
					}
					PreProcessWord(priority, m_bufSplitWord);
				}
			}
			// Keeps the unfinished tail, and its priority, in m_bufEndWord for the next call.
			if (m_EndWordNotComplete || donteol) {
				if (!m_EndWordNotComplete)
					m_bufEndWord.Length = 0;
				if (donteol) {
					m_bufEndWord.Append(buf2.ToString());
				}
				m_EndWordPriority = priority;
				m_EndWordNotComplete = true;
			}
			
			// Separators left at the end of the text are attached to the last word's abstract
			// text.
			if (!m_GotAbstract) {
				if (canBreakWithinLine) {
					m_LastWordWithSeparators += m_bufSeparators.ToString();
					m_bufSeparators.Length = 0;
				}
			}
			return ;
		}
		
		/// <summary>
		/// Handles one word but stores the previous one, so the next word's stop-word status is
		/// known first. Also adds the previous word to the abstract and moves the current word into
		/// the "last" fields.
		/// </summary>
		internal void PreProcessWord(System.SByte priority, System.Text.StringBuilder bufPreprocessWord)
		{
			// A leading Arabic article is removed, and a word that was only the article is
			// dropped.
			if (com.belmerix.lang.Language.StartsWithArabicThe(bufPreprocessWord)) {
				bufPreprocessWord.Remove(0, 2);
				if (bufPreprocessWord.Length == 0) {
					return ;
				}
			}
			
			System.String PreprocessWord = bufPreprocessWord.ToString();
			
			bool IsEndOfSentence = false;
			if (!m_GotAbstract && priority >= 2) {
				m_PreprocessWordWithSeparators = m_bufSeparators.ToString();
				m_PreprocessWordWithSeparators += PreprocessWord;
				m_bufSeparators.Length = 0;
			}
			
			m_PreprocessWordLC = com.belmerix.find.CharSet.ToUnicodeLowerCase(PreprocessWord);
			
			bool IsStopWord = false;
			if (!ii.StoreStopWords) {
				IsStopWord = m_lcStopWords.ContainsKey(m_PreprocessWordLC);
			}
			
			if (m_isFirstWord) {
				m_isFirstWord = false;
			}
			else {
				// Only words of priority above 1 go into the abstract. A space goes in on a forced
				// line break or a change of priority (heading against body), and the word is left
				// out when it came from a nospyabstract area.
				if (!m_GotAbstract && m_CurrentAbstractWordCount < ii.AbstractWords) {
					if (m_LastWordPriority > 1) {
						if ((m_CurrentAbstractWordCount = m_CurrentAbstractWordCount + 1) == ii.AbstractWords) {
							m_GotAbstract = true;
						}
						if (m_LastForceAbstractLinefeed || (m_CurrentAbstract.Length > 0 && m_CurrentAbstractPriority != m_LastWordPriority)) {
							m_CurrentAbstract = m_CurrentAbstract + ' ';
						}
						if (!m_LastIgnoreTextInAbstract) {
							m_CurrentAbstract = m_CurrentAbstract + m_LastWordWithSeparators;
						}
						m_LastWordWithSeparators = "";
						m_CurrentAbstractPriority = m_LastWordPriority;
					}
				}
				else if (m_OnlyStoreAbstract) {
					m_IgnoreText = true;
				}
				
				if (!m_OnlyStoreAbstract) {
					// The stored word's position is left out when the word before it is a stop
					// word (or it is the first on the page) and the word after it is a stop word,
					// unless StoreLoneWords is on.
					bool IgnoreThisWord = (m_PrevWasStopWord || m_PrevWasEndOfSentence)
                        && (IsStopWord || m_LastWasEndOfSentence);
					
					if (!m_LastWasStopWord || ii.StoreStopWords) {
						StoreWord(m_LastWordPriority, m_LastWord, m_LastWordLC, m_LastWasStopWord,
                            !IgnoreThisWord || ii.StoreLoneWords, m_WordNo, m_LastAnchorNo);
					}
				}
			}
			
			// The new word's number and state become the "last" values used on the next call.
			m_WordNo++;
			m_PrevWasStopWord = m_LastWasStopWord;
			m_PrevWasEndOfSentence = m_LastWasEndOfSentence;
			m_LastWasStopWord = IsStopWord;
			m_LastWasEndOfSentence = IsEndOfSentence;
			m_LastWord = PreprocessWord;
			m_LastWordLC = m_PreprocessWordLC;
			m_LastWordPriority = priority;
			if (!m_GotAbstract) {
				m_LastWordWithSeparators += m_PreprocessWordWithSeparators;
			}
			m_LastForceAbstractLinefeed = m_ForceAbstractLinefeed;
			m_LastAnchorNo = m_CurrentAnchorNo;
			m_LastIgnoreTextInAbstract = m_IgnoreTextInAbstract;
			
			m_ForceAbstractLinefeed = false;
		}
		
        /// <summary>
        /// Adds one occurrence. Creates the lowercase entry, exact spelling and priority list on
        /// first use, counting bytes for the word list. Then opens the page list's entry for this
        /// page, once per page, using the anchor of the first occurrence.
        /// </summary>
        internal void StoreWord(sbyte priority, string StoreWord, string StoreWordLC,
            bool isStopWord, bool StorePosition, int WordNo, short AnchorNo)
		{
			if (isStopWord && !ii.StoreStopWords) {
				return ;
			}
			
			m_PageWordCount++;
			
			WordList wordlistitem = (WordList) m_lcwords[StoreWordLC];
			if (wordlistitem == null) {
				wordlistitem = new WordList();
				m_lcwords[StoreWordLC] = wordlistitem;
			}
			
			PriorityList word = (PriorityList) wordlistitem.words[StoreWord];
			if (word == null) {
				word = new PriorityList();
				wordlistitem.words[StoreWord] = word;
				
				m_AllWordCount++;
				byte[] utf8string = Fts.ToUTF8(StoreWord);
				m_WordListBaseLen += utf8string.Length + 1;
			}
			PageList plist = (PageList) word.priorities[priority];
			if (plist == null) {
				if (priority > word.maxpriority) {
					word.maxpriority = priority;
				}
				
				plist = new PageList();
				word.priorities[priority] = plist;
				m_PriorityCount++;
			}
			
			if (plist.pleCurrentPage == null) {
				plist.pleCurrentPage = new PageListEntry(m_CurrentPage, AnchorNo);
				m_lcPageListsOnPage.Add(plist);
			}
			// Positions are kept only when both the caller and the instructions ask; field
			// separators then add one extra to the word counter.
			if (StorePosition && ii.StorePositions) {
				plist.pleCurrentPage.positions.Add(WordNo);
				if (m_IncWordNoForFieldSeparator) {
					m_WordNo++;
					m_IncWordNoForFieldSeparator = false;
				}
			}
		}
		
		/// <summary> Return whether pathname's .xyz is one of the accepted
		/// IncludeFiles/ExcludeFiles types that have been configured.
		/// A directory always hits !
		/// </summary>
		/// <returns> a URLtoParse.Type enum
		/// </returns>
		internal URLtoParse.Type GetFileType(System.String PathName) {
			
			int SlashPosn = PathName.LastIndexOf('/');
			if (SlashPosn != - 1) {
				PathName = PathName.Substring(SlashPosn + 1);
			}

			if (ii.ParseHTML) {
				if (PathName.Length == 0) {
					return URLtoParse.Type.HTML;
				}
			}
			if (ii.ParseHTML &&WildFileSpec.MatchesFileSpec(m_HTML_WildItems, PathName)) {
				return URLtoParse.Type.HTML;
			}
			if (ii.ParseHTML && PathName.IndexOf('.') == -1) {
				return URLtoParse.Type.HTML;
			}
            if (ii.ParseTXT && WildFileSpec.MatchesFileSpec(m_TXT_WildItems, PathName)) {
				return URLtoParse.Type.TXT;
            }
            if (ii.ParsePDF && WildFileSpec.MatchesFileSpec(m_PDF_WildItems, PathName)) {
				return URLtoParse.Type.PDF;
            }
            if (ii.ParseDOC && WildFileSpec.MatchesFileSpec(m_DOC_WildItems, PathName)) {
				return URLtoParse.Type.DOC;
            }
            if (ii.ParseXLS && WildFileSpec.MatchesFileSpec(m_XLS_WildItems, PathName)) {
				return URLtoParse.Type.XLS;
            }
            if (ii.ParsePPT && WildFileSpec.MatchesFileSpec(m_PPT_WildItems, PathName)) {
				return URLtoParse.Type.PPT;
            }
            if (ii.ParseImage && WildFileSpec.MatchesFileSpec(m_Image_WildItems, PathName)) {
				return URLtoParse.Type.Image;
            }
            if (ii.ParsePUB && WildFileSpec.MatchesFileSpec(m_PUB_WildItems, PathName)) {
				return URLtoParse.Type.PUB;
            }
            else if (ii.parsers != null) {
				int n = ii.parsers.Count;
				for (int pno = 0; pno < n; pno++) {
					fisParserInfo pi = (fisParserInfo) ii.parsers[pno];
					if (pi.enabled && WildFileSpec.MatchesFileSpec(pi.WildItems, PathName)) {
						return pi.FileType;
					}
				}
			}
			return URLtoParse.Type.BAD;
		}

		/// <summary>
		/// Tests a name against one pattern, selected by ExtNo, from the type's list; the case
		/// rules are the same as for include/exclude. Types with no matching enabled parser give
		/// false.
		/// </summary>
		internal bool CheckFileType(System.String uFileName, URLtoParse.Type FileType, int ExtNo) {
			if (!ii.CaseSignificant || ii.ScanType == fisScanType.directory) {
				uFileName = uFileName.ToLower();
			}

			switch (FileType) {
				case URLtoParse.Type.HTML:
					return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_HTML_WildItems[ExtNo], uFileName);	// must be HTML
				case URLtoParse.Type.TXT:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_TXT_WildItems[ExtNo], uFileName);	// must be TXT
				case URLtoParse.Type.PDF:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_PDF_WildItems[ExtNo], uFileName);	// must be PDF
				case URLtoParse.Type.DOC:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_DOC_WildItems[ExtNo], uFileName);	// must be DOC
				case URLtoParse.Type.XLS:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_XLS_WildItems[ExtNo], uFileName);	// must be XLS
				case URLtoParse.Type.PPT:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_PPT_WildItems[ExtNo], uFileName);	// must be PPT
				case URLtoParse.Type.Image:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_Image_WildItems[ExtNo], uFileName);	// must be Image
				case URLtoParse.Type.PUB:
                    return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) m_PUB_WildItems[ExtNo], uFileName);	// must be PUB
				default:
					{
						if (ii.parsers != null) {
							int n = ii.parsers.Count;
							for (int pno = 0; pno < n; pno++) {
								fisParserInfo pi = (fisParserInfo) ii.parsers[pno];
								if (pi.enabled && pi.FileType == FileType) {
									return WildFileSpec.MatchesThisFileSpec((System.Collections.ArrayList) pi.WildItems[ExtNo], uFileName);
								}
							}
						}
						break;
					}

			}
			return false;
		}

		/// <summary> Find a relative path for a given pathname, to the location of another
		/// pathname, returning it as an absolute path from the root.
		/// </summary>
		/// <param name="ToPathname">      the absolute or relative pathname   of this file
		/// </param>
		/// <param name="FromPathname">    the relative pathname               of this file
		/// </param>
		/// <param name="CaseSignificant"> true if case is significant
		/// </param>
		/// <returns> a pathname which is relative to the current working dir
		/// </returns>
		public static System.String MakeRelativePath(System.String ToPathname, System.String FromPathname, bool CaseSignificant) {
			
			// strip the filename, leaving the directory ending with /
			FromPathname = DirectoryOf(FromPathname);
			
			// on different drives there is no relative path
			if (ToPathname.Length > 2 && FromPathname.Length > 2) {
				if (ToPathname[1] == ':' || FromPathname[1] == ':') {
					bool cmpResult;
					if (CaseSignificant) {
						cmpResult = !ToPathname.Substring(0, 2).Equals(FromPathname.Substring(0, 2));
					}
					else {
						cmpResult = !ToPathname.Substring(0, 2).ToUpper().Equals(FromPathname.Substring(0, 2).ToUpper());
					}
					if (cmpResult) {
						return null;
					}
				}
			}
			
			// Drops leading components that match in both paths, with case ignored unless
			// significant.
			for (; ; ) {
				int ToSlashPosn = ToPathname.IndexOf('/');
				if (ToSlashPosn == - 1 || FromPathname.Length <= ToSlashPosn) {
					break;
				}
				
				System.String ToComponent = ToPathname.Substring(0, ToSlashPosn);
				System.String FromComponent = FromPathname.Substring(0, ToSlashPosn);
				
				bool cmpResult;
				if (CaseSignificant) {
					cmpResult = !ToComponent.Equals(FromComponent);
				}
				else {
					cmpResult = !ToComponent.ToUpper().Equals(FromComponent.ToUpper());
				}
				
				// the from component must end there too: "site/" is no part of "site2/"
				if (cmpResult || FromPathname[ToSlashPosn] != '/') {
					break;
				}
				ToPathname = ToPathname.Substring(ToSlashPosn + 1);
				FromPathname = FromPathname.Substring(ToSlashPosn + 1);
			}
			
			System.String relpath = "";
			// Each directory left in From adds one "../".
			for (; ; ) {
				int FromSlashPosn = FromPathname.IndexOf('/');
				if (FromSlashPosn == - 1) {
					break;
				}
				relpath = relpath + "../";
				FromPathname = FromPathname.Substring(FromSlashPosn + 1);
			}
			ToPathname = relpath + ToPathname;
			return ToPathname;
		}
		
		// the directory part of a pathname, including the trailing '/'
		internal static System.String DirectoryOf(System.String Pathname) {
			int i = Pathname.LastIndexOf('/');
			if (i == -1)
				return "";
			return Pathname.Substring(0, i + 1);
		}
	}
}
