/*
 * Holds every setting for one indexing run and fills it from built-in defaults, from the header of
 * an existing index file, or from an XML properties file. The constructor calls ResetToDefaults,
 * so both readers lay their values over the defaults instead of over blank fields. The XML reader
 * also keeps any value whose element is missing or empty. The binary reader must consume fields in
 * exactly the order and widths the index was written with, and it skips unused values to stay
 * aligned. CheckIndexInstructions inspects the resulting values and returns the first failing
 * result code, or OK.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
namespace com.belmerix.findex
{
	
	public class IndexInstructions
	{
		/////////////////////////////////////////////
		// Indexing defaults (for UI)
		
		private const sbyte SCAN_FILE = 0;
		private const sbyte SCAN_URL = 1;
		private const sbyte SCAN_DIRECTORY = 2;
		
		/// <summary>
		/// ScanType holds one of the SCAN_* codes (0 file, 1 URL, 2 directory); the same codes are
		/// compared against the scan type byte read from an existing index and are chosen by the
		/// XML ScanType text.
		/// </summary>
		public static readonly sbyte DefaultScanType = SCAN_URL;
		public const System.String DefaultScanDirectory = null;
		/// <summary>
		/// -1 is the value the XML text "all" maps to; CheckIndexInstructions accepts -1 through
		/// 255 for directory scans.
		/// </summary>
		public const short DefaultScanDirLevels = - 1;
		public const System.String DefaultScanFilename = null;
		public const System.String DefaultScanURL = null;
		public const bool DefaultParseHTML = true;
		public const System.String DefaultHTML_Files = "*.htm,*.html,*.asp,*.aspx,*.php";
		public const bool DefaultParseTXT = false;
		public const System.String DefaultTXT_Files = "*.txt";
		public const bool DefaultParsePDF = false;
		public const System.String DefaultPDF_Files = "*.pdf";
		public const bool DefaultPDF_ReportCharacterDecodeProblems = false;
		public const bool DefaultParseDOC = false;
		public const System.String DefaultDOC_Files = "*.doc,*.docx,*.docm";
		public const bool DefaultParseXLS = false;
		public const System.String DefaultXLS_Files = "*.xls,*.xlsx,*.xlsm";
		public const bool DefaultParsePPT = false;
		public const System.String DefaultPPT_Files = "*.ppt,*.pps, *.pptx, *.pptm";
		public const bool DefaultParseImage = false;
		public const System.String DefaultImage_Files = "*.jpg,*.jpeg,*.tif,*.tiff";
		public const bool DefaultParsePUB = false;
		public const System.String DefaultPUB_Files = "*.pub";
		public const bool DefaultStoreStopWords = true;
		public const System.String DefaultStopWordFile = null;
		public const bool DefaultIgnorePage = false;
		public const bool DefaultParseUpHierarchy = false;
		public const bool DefaultStorePositions = true;
		public const bool DefaultStoreLoneWords = true;
		public const bool DefaultUseNoBaseURLs = false;
		public const bool DefaultUseMetaDescriptionAsAbstract = true;
		public const bool DefaultUseMetaAbstractAsAbstract = true;
		public const int DefaultAbstractWords = 0;
		public const System.String DefaultsInclude = null;
		public const System.String DefaultsExclude = null;
		public const int DefaultIndexDepth = - 1;
		public const System.String DefaultUserAgent = null;
		public const bool DefaultObeyRobots = true;
		public const System.String DefaultsCredentials = null;
		public const int DefaultMaxURLLength = 1024;
		
		/// <summary>
		/// Bit masks tested against the properties byte of an existing index header; for example a
		/// byte of 6 (2 | 4) turns on StorePositions and StoreStopWords and leaves StoreLoneWords
		/// and UseNoBaseURLs false.
		/// </summary>
		private static int DATABASE_POSITIONS = 2;
		private static int DATABASE_STOP_WORDS = 4;
		private static int DATABASE_STORE_LONE_WORDS = 8;
		private static int DATABASE_USE_NO_BASE_URLS = 16;
		
		/////////////////////////////
		
		public System.String SaveAsFile;
		public System.String SaveAsFileBase;
		public System.String Description;
		public sbyte ScanType;
		public System.String ScanDirectory;
		public short ScanDirLevels;
		public System.String ScanFilename;
		public System.String ScanURL;
		public bool ParseHTML;
		public System.String HTML_Files;
		public bool ParseTXT;
		public System.String TXT_Files;
		public bool ParsePDF;
		public System.String PDF_Files;
		public System.String PDF_Passwords;
		public bool PDF_ReportCharacterDecodeProblems;
		public bool ParseDOC;
		public System.String DOC_Files;
		public bool ParseXLS;
		public System.String XLS_Files;
		public bool ParsePPT;
		public System.String PPT_Files;
		public bool ParseImage;
		public System.String Image_Files;
		public bool ParsePUB;
		public System.String PUB_Files;
		public bool CaseSignificant;
		public bool StoreStopWords;
		public System.String StopWordFile;
		public bool IgnorePage;
		public bool ParseUpHierarchy;
		public bool StorePositions;
		public bool StoreLoneWords;
		public bool UseNoBaseURLs;
		public bool UseMetaDescriptionAsAbstract;
		public bool UseMetaAbstractAsAbstract;
		public int AbstractWords;
		public System.String sInclude;
		public System.String sExclude;
		public int IndexDepth;
		public System.String UserAgent;
		public bool ObeyRobots;
		public System.String sCredentials;
		public int MaxURLLength;

		/// <summary>
		/// SaveAsPath is set only by ReadIndexingInstructionsFromExistingDb and, like
		/// OverwriteFilename, is not cleared by ResetToDefaults; either it or SaveAsFile satisfies
		/// the first check in CheckIndexInstructions.
		/// </summary>
		public System.String SaveAsPath = null;
		public System.String OverwriteFilename = null;
		public System.Collections.ArrayList parsers = null;
		/// <summary>
		/// Starts at IndexingFileTypes.FIRST_XML_TYPE and is put back there by every
		/// ResetToDefaults.
		/// </summary>
		private byte nextFreeFileType = IndexingFileTypes.FIRST_XML_TYPE;
		
		public IndexInstructions()
		{
			ResetToDefaults();
			return ;
		}
		
		/// <summary>
		/// Restores all settings except SaveAsPath and OverwriteFilename; CaseSignificant follows
		/// Findex.OperatingSystemCaseSignificant rather than a constant, and parsers is dropped to
		/// null.
		/// </summary>
		public virtual void  ResetToDefaults()
		{
			SaveAsFile = null;
			SaveAsFileBase = null;
			Description = null;
			ScanType = DefaultScanType;
			ScanDirectory = null;
			ScanDirLevels = DefaultScanDirLevels;
			ScanFilename = null;
			ScanURL = null;

			ParseHTML = DefaultParseHTML;
			HTML_Files = DefaultHTML_Files;
			ParseTXT = DefaultParseTXT;
			TXT_Files = DefaultTXT_Files;
			ParsePDF = DefaultParsePDF;
			PDF_Files = DefaultPDF_Files;
			PDF_Passwords = null;
			PDF_ReportCharacterDecodeProblems = DefaultPDF_ReportCharacterDecodeProblems;
			ParseDOC = DefaultParseDOC;
			DOC_Files = DefaultDOC_Files;
			ParseXLS = DefaultParseXLS;
			XLS_Files = DefaultXLS_Files;
			ParsePPT = DefaultParsePPT;
			PPT_Files = DefaultPPT_Files;
			ParseImage = DefaultParseImage;
			Image_Files = DefaultImage_Files;
			ParsePUB = DefaultParsePUB;
			PUB_Files = DefaultPUB_Files;
			CaseSignificant = Findex.OperatingSystemCaseSignificant;
			StoreStopWords = DefaultStoreStopWords;
			StopWordFile = DefaultStopWordFile;
			IgnorePage = DefaultIgnorePage;
			ParseUpHierarchy = DefaultParseUpHierarchy;
			StorePositions = DefaultStorePositions;
			StoreLoneWords = DefaultStoreLoneWords;
			UseNoBaseURLs = DefaultUseNoBaseURLs;
			UseMetaDescriptionAsAbstract = DefaultUseMetaDescriptionAsAbstract;
			UseMetaAbstractAsAbstract = DefaultUseMetaAbstractAsAbstract;
			AbstractWords = DefaultAbstractWords;
			sInclude = DefaultsInclude;
			sExclude = DefaultsExclude;
			IndexDepth = DefaultIndexDepth;
			UserAgent = DefaultUserAgent;
			ObeyRobots = DefaultObeyRobots;
			sCredentials = DefaultsCredentials;
			MaxURLLength = DefaultMaxURLLength;

			parsers = null;
			nextFreeFileType = IndexingFileTypes.FIRST_XML_TYPE;
			return ;
		}
		
		/// <summary>
		/// Reopens an existing index and recovers its settings by reading the header field by field
		/// in the order it was written. Returns OK, or INSTR_FILE_TOO_NEW for an unknown layout
		/// value, a malformed directory entry or any exception, including a missing file.
		/// SaveAsPath is recorded before the file is opened, so it is set even on failure.
		/// </summary>
		public virtual int ReadIndexingInstructionsFromExistingDb(System.String Pathname, int QuietMode, System.IO.TextWriter ErrStream)
		{
			SaveAsPath = Pathname;
			FileStream stream = null;
			try
			{
				stream = new FileStream(Pathname, FileMode.Open, FileAccess.Read);
				
				// The first value selects the layout: 0 means the layout with two-byte counters, 1
				// the four-byte layout, and anything above 1 is rejected.
				int tsize = Fts.Read12or4(stream, 1);
				bool TwoByteFiles = (tsize == 0);
				if (tsize > 1)
				{
					return FileNamesAndData.FNDStrings.INSTR_FILE_TOO_NEW;
				}
				
				// Flag bits of the index; each of the four settings is cleared first so only a set
				// bit turns it on.
				sbyte DbProps = (sbyte) Fts.Read12or4(stream, 1);
				
				StorePositions = false;
				if ((DbProps & DATABASE_POSITIONS) != 0)
				{
					StorePositions = true;
				}
				StoreStopWords = false;
				if ((DbProps & DATABASE_STOP_WORDS) != 0)
				{
					StoreStopWords = true;
				}
				StoreLoneWords = false;
				if ((DbProps & DATABASE_STORE_LONE_WORDS) != 0)
				{
					StoreLoneWords = true;
				}
				UseNoBaseURLs = false;
				if ((DbProps & DATABASE_USE_NO_BASE_URLS) != 0)
				{
					UseNoBaseURLs = true;
				}
				
				// CLASS LoadIndex
				if (TwoByteFiles)
				{
					// These counts only advance the stream; their width is 2 bytes when
					// TwoByteFiles and 4 otherwise, and a wrong width would misalign every later
					// field.
					Fts.Read12or4(stream, (int) readtype.twoshort); //lvn_total
					
				}
				else
				{
					Fts.Read12or4(stream, (int) readtype.fourlong); //lvn_total
					
				}
				Fts.Read12or4(stream, (int) readtype.onebyte); //nodes_per_lvn
				
				if (TwoByteFiles)
				{
					Fts.Read12or4(stream, (int) readtype.twoshort); //lvw_total
					
				}
				else
				{
					Fts.Read12or4(stream, (int) readtype.fourlong); //lvw_total
					
				}
				Fts.Read12or4(stream, (int) readtype.onebyte); //words_per_lvw
				Fts.Read12or4(stream, (int) readtype.fourlong); //ntotal_pages
				Fts.Read12or4(stream, (int) readtype.fourlong); //ntotal_words
				Fts.Read12or4(stream, (int) readtype.onebyte); //masterindexattributes
				Fts.Read12or4(stream, (int) readtype.onebyte); //masterpageattributes
				Fts.Read12or4(stream, (int) readtype.onebyte); //lw_wordlen
				Fts.Read12or4(stream, (int) readtype.onebyte); //lw_filenolen
				Fts.Read12or4(stream, (int) readtype.onebyte); //pp_posnolen
				Fts.Read12or4(stream, (int) readtype.onebyte); //pp_totalpositionslen
				// The three last-position fields exist only in the four-byte layout.
				if (!TwoByteFiles)
				{
					// ParseDocument RE-READ File History INFO
					Fts.Read12or4(stream, (int) readtype.onebyte); //pp_lastposnolen
					Fts.Read12or4(stream, (int) readtype.fourlong); //pp_lastpositionamount                  
					Fts.Read12or4(stream, (int) readtype.fourlong); //pp_lasttotalpositionslen
				}
				Fts.ReadString(stream); // stored index name  dbCurrentIndexname
				// The stored name and description are read only to move past them; Description is
				// cleared instead of taking the stored value.
				Description = null;
				Fts.ReadString(stream); // stored index description dbCurrentDescription
				
				Fts.ReadString(stream); // entry paths
				
				// ScanFilename and ScanURL both receive the raw scan string; for a directory scan
				// it is split at its first two ';' characters.
				ScanType = (sbyte) Fts.Read12or4(stream, (int) readtype.onebyte); // scantype
				System.String s = Fts.ReadString(stream);
				ScanFilename = s;
				ScanURL = s;
				
				if (ScanType == SCAN_DIRECTORY)
				{
					// Example: "/docs;3;x" gives fnameindex 5, so ScanDirectory is "/docs"; the
					// second ';' is at 7, so the levels text is "3". A string with no ';' returns
					// INSTR_FILE_TOO_NEW, and one with no second ';' makes Substring throw, which
					// the outer catch turns into the same code.
					int fnameindex = s.IndexOf(';');
					if (fnameindex == - 1)
					{
						return FileNamesAndData.FNDStrings.INSTR_FILE_TOO_NEW;
					}
					
					ScanDirectory = s.Substring(0, fnameindex);
					fnameindex++;
					int levelindex = s.IndexOf(';', fnameindex);
					s = s.Substring(fnameindex, levelindex - fnameindex);
					// fileDirParseLevels
					ScanDirLevels = (System.Int16) System.Int32.Parse(s);
				}
				
				// The per-run options follow in stored order, so the StoreStopWords and
				// StorePositions values read here replace those taken from the flag byte;
				// StoreStopWords is true when its byte is 0.
				StoreStopWords = Fts.Read12or4(stream, (int) readtype.onebyte) == 0;  // default true
				StopWordFile = Fts.ReadString(stream); // stopWordFile
				StorePositions = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default true
				UseMetaDescriptionAsAbstract = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default true
				UseMetaAbstractAsAbstract = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default true
				AbstractWords = Fts.Read12or4(stream, (int) readtype.fourlong); // AbstractWords
				CaseSignificant = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;
				IgnorePage = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				// The stored lone-words byte is read and discarded; StoreLoneWords keeps the value
				// from the flag byte.
				Fts.Read12or4(stream, (int) readtype.onebyte); // (int)(iwd.wi.storeLoneWords?1:0)
				ParseUpHierarchy = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				ParseHTML = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default true
				ParseTXT = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				ParsePDF = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				HTML_Files = Fts.ReadString(stream); // PatternHTML
				TXT_Files = Fts.ReadString(stream); // PatternTXT
				PDF_Files = Fts.ReadString(stream); // PatternPDF
				ParseDOC = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				DOC_Files = Fts.ReadString(stream); // PatternDOC
				// Twenty-seven four-byte values are skipped so that the XLS and PPT fields after
				// them line up; the count must match the stored layout.
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				Fts.Read12or4(stream, (int) readtype.fourlong);
				ParseXLS = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				XLS_Files = Fts.ReadString(stream); // PatternXLS
				ParsePPT = Fts.Read12or4(stream, (int) readtype.onebyte) != 0;  // default false
				PPT_Files = Fts.ReadString(stream); // PatternPPT
				
				// Put this in a separate try/catch block since it was added at a different time without
				// incrementing the version number
				try
				{
					// If the file ends inside this block the exception is swallowed: fields read
					// before the failure keep their new values and the rest keep what they held.
					// Empty include and exclude strings become null, matching their null defaults.
					sInclude = Fts.ReadString(stream);
					if (sInclude != null && sInclude.Length == 0)
					{
						sInclude = null;
					}
					
					sExclude = Fts.ReadString(stream);
					if (sExclude != null && sExclude.Length == 0)
					{
						sExclude = null;
					}
					
					ParseImage = Fts.Read12or4(stream, (int) readtype.onebyte) != 0; // default false
					Image_Files = Fts.ReadString(stream); // Image File Pattern
					
					IndexDepth = Fts.Read12or4(stream, (int) readtype.fourlong); // Indexing Depth
					
					MaxURLLength = Fts.Read12or4(stream, (int) readtype.fourlong);
				}
				catch (System.Exception)
				{
				}
				
				// Close File
				stream.Close();
			}
			catch (System.Exception e)
			{
				// QuietMode below 2 writes the stack trace to ErrStream; any failure is reported
				// as INSTR_FILE_TOO_NEW.
				if (QuietMode < 2)
					SupportClass.WriteStackTrace(e, ErrStream);
				return FileNamesAndData.FNDStrings.INSTR_FILE_TOO_NEW;
			}
			finally
			{
				// After a normal read the stream is closed twice, which is harmless because
				// closing an already closed FileStream does nothing.
				if (stream != null)
					stream.Close();
			}
			
			return FileNamesAndData.FNDStrings.OK;
		}
		
		/// <summary>
		/// Loads an XML properties file and lays the first spy/indexing element over the current
		/// settings. A null XmlResolver stops the loader from fetching external DTDs or entities.
		/// Load errors, and exceptions escaping the element reader such as a non-numeric integer,
		/// return INSTR_FILE_XML_PARSE_ERR after an optional stack trace; a file with no
		/// spy/indexing element returns the same code.
		/// </summary>
		internal virtual int  ReadIndexInstructionsFromPropertiesFile(System.String Pathname, int QuietMode, System.IO.TextWriter ErrStream)
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(Pathname);
				XmlNodeList list = xmlDoc.SelectNodes("spy/indexing");
				if (list.Count > 0)
					return ReadIndexInstructionsFromProperties(list[0]);
			}
			catch (System.Exception e)
			{
				if (QuietMode < 2)
					SupportClass.WriteStackTrace(e, ErrStream);
				return FileNamesAndData.FNDStrings.INSTR_FILE_XML_PARSE_ERR;
			}
			
			return FileNamesAndData.FNDStrings.INSTR_FILE_XML_PARSE_ERR;
		}
		
		/// <summary>
		/// Applies each child element of node to its field, keeping the current value when the
		/// element is missing or blank. Some names differ: SaveAsPathname sets SaveAsFile,
		/// ScanPathname sets ScanFilename, NoTitleIgnorePageLinks sets IgnorePage, and Include,
		/// Exclude and Credentials set the s-prefixed fields. An early error return leaves fields
		/// already applied in place.
		/// </summary>
		private int  ReadIndexInstructionsFromProperties(System.Xml.XmlNode node)
		{
			Description = SetString(node, Description, "Description");
			SaveAsFile = SetString(node, SaveAsFile, "SaveAsPathname");
			
			// ScanType is optional; unknown text returns INSTR_SCAN_TYPE_ERR, and only the scan
			// target matching the resulting type is read below.
			XmlElement e = node["ScanType"];
			if (e != null)
			{
				System.String s = e.InnerText;
				if (s == "dir")
				{
					ScanType = SCAN_DIRECTORY;
				}
				else if (s == "file")
				{
					ScanType = SCAN_FILE;
				}
				else if (s == "url")
				{
					ScanType = SCAN_URL;
				}
				else
				{
					return FileNamesAndData.FNDStrings.INSTR_SCAN_TYPE_ERR;
				}
			}
			
			if (ScanType == SCAN_DIRECTORY)
			{
				ScanDirectory = SetString(node, ScanDirectory, "ScanDirectory");
				e = node["ScanDirLevels"];
				if (e != null)
				{
					System.String s = e.InnerText;
					// "all" maps to -1; other text must parse as an integer or
					// INSTR_SCAN_LEVEL_ERR is returned, and the range is checked later by
					// CheckIndexInstructions.
					if (s == "all")
					{
						ScanDirLevels = - 1;
					}
					else
					{
						try
						{
							ScanDirLevels = (System.Int16) System.Int32.Parse(s);
						}
						catch (System.Exception)
						{
							return FileNamesAndData.FNDStrings.INSTR_SCAN_LEVEL_ERR;
						}
					}
				}
			}
			
			if (ScanType == SCAN_FILE)
			{
				ScanFilename = SetString(node, ScanFilename, "ScanPathname");
			}
			
			if (ScanType == SCAN_URL)
			{
				ScanURL = SetString(node, ScanURL, "ScanURL");
			}
			
			ParseHTML = SetBoolean(node, ParseHTML, "ParseHTML");
			HTML_Files = SetString(node, HTML_Files, "HTML_Files");
			ParseTXT = SetBoolean(node, ParseTXT, "ParseTXT");
			TXT_Files = SetString(node, TXT_Files, "TXT_Files");
			ParsePDF = SetBoolean(node, ParsePDF, "ParsePDF");
			PDF_Files = SetString(node, PDF_Files, "PDF_Files");
			PDF_Passwords = SetString(node, PDF_Passwords, "PDF_Passwords");
			PDF_ReportCharacterDecodeProblems = SetBoolean(node, PDF_ReportCharacterDecodeProblems, "PDF_ReportCharacterDecodeProblems");
			ParseDOC = SetBoolean(node, ParseDOC, "ParseDOC");
			DOC_Files = SetString(node, DOC_Files, "DOC_Files");
			ParseXLS = SetBoolean(node, ParseXLS, "ParseXLS");
			XLS_Files = SetString(node, XLS_Files, "XLS_Files");
			ParsePPT = SetBoolean(node, ParsePPT, "ParsePPT");
			PPT_Files = SetString(node, PPT_Files, "PPT_Files");
			ParseImage = SetBoolean(node, ParseImage, "ParseImage");
			Image_Files = SetString(node, Image_Files, "Image_Files");
			ParsePUB = SetBoolean(node, ParsePUB, "ParsePUB");
			PUB_Files = SetString(node, PUB_Files, "PUB_Files");
			
			CaseSignificant = SetBoolean(node, CaseSignificant, "CaseSignificant");
			StoreStopWords = SetBoolean(node, StoreStopWords, "StoreStopWords");
			StopWordFile = SetString(node, StopWordFile, "StopWordFile");
			IgnorePage = SetBoolean(node, IgnorePage, "NoTitleIgnorePageLinks");
			ParseUpHierarchy = SetBoolean(node, ParseUpHierarchy, "ParseUpHierarchy");
			StorePositions = SetBoolean(node, StorePositions, "StorePositions");
			StoreLoneWords = SetBoolean(node, StoreLoneWords, "StoreLoneWords");
			UseNoBaseURLs = SetBoolean(node, UseNoBaseURLs, "UseNoBaseURLs");
			
			UseMetaDescriptionAsAbstract = SetBoolean(node, UseMetaDescriptionAsAbstract, "UseMetaDescriptionAsAbstract");
			UseMetaAbstractAsAbstract = SetBoolean(node, UseMetaAbstractAsAbstract, "UseMetaAbstractAsAbstract");
			AbstractWords = SetInteger(node, AbstractWords, "AbstractWords");
			
			sInclude = SetString(node, sInclude, "Include");
			sExclude = SetString(node, sExclude, "Exclude");

			IndexDepth = SetInteger(node, IndexDepth, "IndexDepth");
			UserAgent = SetString(node, UserAgent, "UserAgent");
			ObeyRobots = SetBoolean(node, ObeyRobots, "ObeyRobots");
			sCredentials = SetString(node, sCredentials, "Credentials");
			MaxURLLength = SetInteger(node, MaxURLLength, "MaxURLLength");
			return FileNamesAndData.FNDStrings.OK;
		}
		
		/// <summary>
		/// Returns the element's text when it is present and non-empty, else str unchanged, so an
		/// empty element cannot clear a setting to null.
		/// </summary>
		private System.String SetString(System.Xml.XmlNode node, System.String str, System.String name)
		{
			XmlElement e = node[name];
			if (e != null)
			{
				System.String s = e.InnerText;
				if (s != null && s.Length > 0)
				{
					str = s;
				}
			}
			return str;
		}
		
		/// <summary>
		/// Accepts true/yes/on and false/no/off in any letter case; any other text, such as "1",
		/// leaves b unchanged without error.
		/// </summary>
		private bool SetBoolean(System.Xml.XmlNode node, bool b, System.String name)
		{
			XmlElement e = node[name];
			if (e != null)
			{
				System.String s = e.InnerText;
				if (s != null && s.Length > 0)
				{
					s = s.ToLower();
					if (s == "true" || s == "yes" || s == "on")
					{
						return true;
					}
					else if (s == "false" || s == "no" || s == "off")
					{
						return false;
					}
				}
			}
			return b;
		}
		
		/// <summary>
		/// Missing or empty elements keep i; text that is not an integer makes Int32.Parse throw,
		/// which reaches the catch in ReadIndexInstructionsFromPropertiesFile.
		/// </summary>
		private int SetInteger(System.Xml.XmlNode node, int i, System.String name)
		{
			XmlElement e = node[name];
			if (e != null)
			{
				System.String s = e.InnerText;
				if (s != null && s.Length > 0)
				{
					return System.Int32.Parse(s);
				}
			}
			return i;
		}
		
		//------------------------------
		
		internal static int DecodeBooleanString(System.String sBool)
		{
			// Three-way decode that compares case-insensitively by upper-casing both sides: "Yes"
			// gives 1, "OFF" gives 0, and any other text, such as "maybe", gives 2. A null
			// argument throws.
			if (sBool.ToUpper().Equals("true".ToUpper()) || sBool.ToUpper().Equals("yes".ToUpper()) || sBool.ToUpper().Equals("on".ToUpper()))
			{
				return 1;
			}
			else if (sBool.ToUpper().Equals("false".ToUpper()) || sBool.ToUpper().Equals("no".ToUpper()) || sBool.ToUpper().Equals("off".ToUpper()))
			{
				return 0;
			}
			else
			{
				return 2;
			}
		}

		/// <summary>
		/// Checks the settings in a fixed order and returns the first failing result code, or OK:
		/// first an output location, then the target for the chosen scan type; an unknown ScanType
		/// fails with INSTR_SCAN_TYPE_ERR.
		/// </summary>
		internal virtual int CheckIndexInstructions()
		{
			if (SaveAsPath == null && SaveAsFile == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_INDEXPATH;
			
			if (ScanType == SCAN_DIRECTORY)
			{
				if (ScanDirectory == null)
					return FileNamesAndData.FNDStrings.INSTR_NO_SCAN_DIRPATH;
				// Directory depth must lie in -1 to 255, so -1 passes while -2 or 256 fails; the
				// limit is checked only for directory scans.
				if (ScanDirLevels < - 1 || ScanDirLevels > 255)
					return FileNamesAndData.FNDStrings.INSTR_SCAN_LEVEL_ERR;
			}
			else if (ScanType == SCAN_FILE)
			{
				if (ScanFilename == null)
					return FileNamesAndData.FNDStrings.INSTR_NO_SCAN_FILEPATH;
			}
			else if (ScanType == SCAN_URL)
			{
				if (ScanURL == null)
					return FileNamesAndData.FNDStrings.INSTR_NO_SCAN_URL;
			}
			else
				return FileNamesAndData.FNDStrings.INSTR_SCAN_TYPE_ERR;
			
			// Each enabled file type needs a non-null pattern list, and the same result code is
			// returned whichever type lacks one; disabled types may have null patterns.
			if (ParseHTML && HTML_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParseTXT && TXT_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParsePDF && PDF_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParseDOC && DOC_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParseXLS && XLS_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParsePPT && PPT_Files == null)
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			if (ParseImage && Image_Files == null)
			{
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			}
			if (ParsePUB && PUB_Files == null)
			{
				return FileNamesAndData.FNDStrings.INSTR_NO_HTML_PATTERNS;
			}
			// Zero passes; only negative lengths fail.
			if (MaxURLLength < 0)
				return FileNamesAndData.FNDStrings.INSTR_BAD_MAXURLLEN;
			
			return FileNamesAndData.FNDStrings.OK;
		}
	}
}
