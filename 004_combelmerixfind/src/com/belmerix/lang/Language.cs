using System;

using VirtualDbFile = com.belmerix.find.VirtualDbFile;

namespace com.belmerix.lang
{
	/// <summary>
	/// Holds the 100 interface strings for one language. English is loaded first, and a supplied
	/// file then overwrites only the entries it sets.
	/// </summary>
	public class Language
	{
		public const System.String suppliedLanguageFileList = "Find.com.belmerix.lang.findde3.hil,Find.com.belmerix.lang.findes3.hil,Find.com.belmerix.lang.findfr3.hil,Find.com.belmerix.lang.findhr3.hil,Find.com.belmerix.lang.findit3.hil,"
			+ "Find.com.belmerix.lang.findnl3.hil,Find.com.belmerix.lang.findno3.hil,Find.com.belmerix.lang.findpt3.hil,Find.com.belmerix.lang.findsl3.hil,Find.com.belmerix.lang.findar3.hil,"
			+ "Find.com.belmerix.lang.findja3.hil,Find.com.belmerix.lang.findth3.hil,Find.com.belmerix.lang.findzh3.hil,Find.com.belmerix.lang.findzhtw3.hil";
		
		public static System.IO.Stream OpenResource(System.String name)
		{
			System.Reflection.Assembly curAsm = System.Reflection.Assembly.GetExecutingAssembly();
            return curAsm.GetManifestResourceStream(name);
		}
		
		/// <summary>
		/// Built-in format 1 text: "1", the two names, then the strings in index order. Empty lines
		/// are skipped, and "." stands for an empty string.
		/// </summary>
		private const System.String English = "1\nEnglish\nEnglish\nSearch\nStop\nHelp\n.\n.\n.\nReading \nDescription: \nContains: \n pages and \n words.\nCreated: \nFile: \n" + "User locale: \nSite: \n.\n.\nEnter your search text in the box above and click on Search.\n" + "<strong>find</strong>in<strong>site</strong> finds pages that contain all the words in your search "
			+ "text anywhere on the page.\n.\nUse double quotes <B>\"&nbsp;\"</B> to find adjacent words.\nUse single quotes <B>'&nbsp;'</B> to find matching capital letters.\n.\nThe search database files "
			+ "could not be read.\nTo view a page in the results list, click on its title.\n.\n.\nNothing to search for\nSearch aborted\n page\n found\nSorry, adjacent word searches are not supported by this search database\nSorry, your search "
			+ "text has mismatched double-quotes\nSorry, your search text has mismatched single-quotes\nSorry, this search database does not store different letter cases\n.\n.\nThese words were found, "
			+ "but not in this order:&nbsp;\n pages\n.\n.\n.\nUse <B>?</B> to match exactly one character and <B>*</B> to match any number of characters.\n.\n" + ".\n.\n.\nLanguage:\nSorry, your search text has mismatched parentheses ( and )\nUse " + "<B>\n</B> and parentheses <B>(</B> <B>)</B> to do logical searches.\nSelect language:\nShowing\nThese words were not found in any pages:\nParentheses not allowed within \"double quotes\"\n in incorrect "
			+ "place\n* and ? not allowed within 'single quotes'\nAND\nOR\nNOT\n.\n* not allowed within \"double quotes\"\nRules:\nSubsets\nChoose subsets to include in search:\n.\ndatabases\nLanguages\nIndexes\n" + "Select index:\nIndex:\nNo subsets are selected.\n:\n.\n.\n.\nFindinSite-MS\n<strong>find</strong>in<strong>site-ms</strong>\nsearch engine\n<strong>find</strong>in<strong>site-ms</strong> finds pages that "
			+ "contain all the words in your search text anywhere on the page.\nSearch for: \nSearch results for: \nPrevious\nNext\n<strong>find</strong>in<strong>site-ms</strong> Error\n<strong>find</strong>in<strong>site-ms</strong> Results\n" + "Ignored common words: \nWord highlighting: \nRequires a Java-enabled browser. \nSearch database loading... please try again soon.\nSearch timed out.\nFirst\nLast\nof\nResults\n.\nseconds\n.\n.\n.\n";

		// Language names
		public const sbyte L_SEARCH = 0;

		public const sbyte L_STOP = 1;

		public const sbyte L_HELP = 2;

		public const sbyte L_READING = 6;

		public const sbyte L_DESCRIPTION = 7;

		public const sbyte L_CONTAINS = 8;

		public const sbyte L_PAGES_AND = 9;

		public const sbyte L_WORDS = 10;

		public const sbyte L_CREATED = 11;

		public const sbyte L_FILE = 12;

		public const sbyte L_USER_LOCALE = 13;

		public const sbyte L_SITE = 14;

		public const sbyte L_ENTER_TEXT = 17;

		public const sbyte L_HELP_TOP = 18;

		public const sbyte L_HELP_ADJACENT = 20;

		public const sbyte L_HELP_MATCH = 21;

		public const sbyte L_HELP_UNREADABLE = 23;

		public const sbyte L_HELP_SEL_PAGE = 24;

		public const sbyte L_NO_SEARCH = 27;

		public const sbyte L_ABORTED = 28;

		public const sbyte L_PAGE = 29;

		public const sbyte L_FOUND = 30;

		public const sbyte L_NO_CONTIG = 31;

		public const sbyte L_2DQ_NEEDED = 32;

		public const sbyte L_2SQ_NEEDED = 33;

		public const sbyte L_NO_EXACT = 34;

		public const sbyte L_FOUND_UNORDERED = 37;

		public const sbyte L_PAGES = 38;

		public const sbyte L_HELP_WILD = 42;

		public const sbyte L_PRE_FOUND = 43;

		public const sbyte L_LANGUAGE = 47;

		public const sbyte L_MISMATCHED_PARENTHESES = 48;

		public const sbyte L_HELP_LOGICAL_OPERATORS1 = 49;

		public const sbyte L_HELP_LOGICAL_OPERATORS2 = 50;

		public const sbyte L_SELECT_LANG = 51;

		public const sbyte L_SHOWING = 52;

		public const sbyte L_WORDS_NOT_FOUND = 53;

		public const sbyte L_BAD_BRACKETS = 54;

		public const sbyte L_INCORRECT_PLACE = 55;

		public const sbyte L_BAD_WILD = 56;

		public const sbyte L_AND = 57;

		public const sbyte L_OR = 58;

		public const sbyte L_NOT = 59;

		public const sbyte L_BAD_ASTERISK_DQ = 61;

		public const sbyte L_RULESET = 62;

		public const sbyte L_SUBSETS = 63;

		public const sbyte L_SELECT_SUBSETS = 64;

		public const sbyte L_POST_SHOWING = 65;

		public const sbyte L_DATABASES = 66;

		public const sbyte L_LANGUAGES = 67;

		public const sbyte L_INDEXES = 68;

		public const sbyte L_SELECT_INDEX = 69;

		public const sbyte L_INDEX = 70;

		public const sbyte L_NO_SUBSETS_SELECTED = 71;

		public const sbyte L_POST_READING = 72;

		public const sbyte L_FOUND_PLURAL = 73;

		public const sbyte L_FOUND_ZERO = 74;

		public const sbyte L_PAGES_ZERO = 75;

		// javascript only
		public const sbyte L_APPNAME = 76;

		public const sbyte L_APPNAME_HTML = 77;

		public const sbyte L_SEARCH_ENGINE = 78;

		public const sbyte L_HELP_TOP_SERVER = 79;

		public const sbyte L_SEARCH_FOR = 80;

		public const sbyte L_SEARCH_RESULTS_FOR = 81;

		public const sbyte L_PREVIOUS = 82;

		public const sbyte L_NEXT = 83;

		public const sbyte L_SERVER_ERROR = 84;

		public const sbyte L_SERVER_RESULT = 85;

		public const sbyte L_STOP_WORDS = 86;

		public const sbyte L_PRE_HIGHLIGHTING = 87;

		public const sbyte L_POST_HIGHLIGHTING = 88;

		public const sbyte L_SEARCH_WAIT = 89;

		public const sbyte L_SEARCH_TIMEDOUT = 90;

		public const sbyte L_FIRST = 91;

		public const sbyte L_LAST = 92;

		public const sbyte L_OF = 93;

		public const sbyte L_RESULTS = 94;

		public const sbyte L_RESULTS_TOTAL_BEFORE = 95;

		public const sbyte L_SECONDS = 96;

		public const sbyte L_HTML_TAG = 97;

		public const sbyte L_BODY_TAG = 98;

		public const sbyte L_ALIGN_TAG = 99;

		/// <summary>
		/// Indexes run from 0 to L_MAX, which matches the 100-entry arrays.
		/// </summary>
		public const sbyte L_MAX = 99; // this is a convenient no.

		/// <summary>
		/// Exactly 100 lines, one per index. Blank lines keep unnamed indexes in place, and a wrong
		/// count makes LoadAllLanguageStringNames end the process.
		/// </summary>
		private const System.String AllLanguageStringNames =
			"L_SEARCH\nL_STOP\nL_HELP\n\n\n\nL_READING\nL_DESCRIPTION\nL_CONTAINS\nL_PAGES_AND\nL_WORDS\n" +
			"L_CREATED\nL_FILE\nL_USER_LOCALE\nL_SITE\n\n\nL_ENTER_TEXT\nL_HELP_TOP\n" +
			"\nL_HELP_ADJACENT\nL_HELP_MATCH\n\nL_HELP_UNREADABLE\nL_HELP_SEL_PAGE\n\n\nL_NO_SEARCH\nL_ABORTED\nL_PAGE\n" +
			"L_FOUND\nL_NO_CONTIG\nL_2DQ_NEEDED\nL_2SQ_NEEDED\nL_NO_EXACT\n\n\nL_FOUND_UNORDERED\nL_PAGES\n\n\n" +
			"\nL_HELP_WILD\nL_PRE_FOUND\n\n\n\nL_LANGUAGE\nL_MISMATCHED_PARENTHESES\n" +
			"L_HELP_LOGICAL_OPERATORS1\nL_HELP_LOGICAL_OPERATORS2\nL_SELECT_LANG\n" +
			"L_SHOWING\nL_WORDS_NOT_FOUND\nL_BAD_BRACKETS\nL_INCORRECT_PLACE\nL_BAD_WILD\nL_AND\nL_OR\nL_NOT\n" +
			"\nL_BAD_ASTERISK_DQ\nL_RULESET\nL_SUBSETS\nL_SELECT_SUBSETS\nL_POST_SHOWING\nL_DATABASES\n" +
			"L_LANGUAGES\nL_INDEXES\nL_SELECT_INDEX\nL_INDEX\nL_NO_SUBSETS_SELECTED\nL_POST_READING\n" +
			"L_FOUND_PLURAL\nL_FOUND_ZERO\nL_PAGES_ZERO\nL_APPNAME\nL_APPNAME_HTML\nL_SEARCH_ENGINE\n" +
			"L_HELP_TOP_SERVER\nL_SEARCH_FOR\nL_SEARCH_RESULTS_FOR\nL_PREVIOUS\nL_NEXT\nL_SERVER_ERROR\n" +
			"L_SERVER_RESULT\nL_STOP_WORDS\nL_PRE_HIGHLIGHTING\nL_POST_HIGHLIGHTING\nL_SEARCH_WAIT\nL_SEARCH_TIMEDOUT\n" +
			"L_FIRST\nL_LAST\nL_OF\nL_RESULTS\nL_RESULTS_TOTAL_BEFORE\nL_SECONDS\nL_HTML_TAG\nL_BODY_TAG\nL_ALIGN_TAG\n";
		
		
		// Data members
		public System.String languageName; // the name in the file, in its own language
		
		public System.String languageNameInEnglish; // the name in the file, in English
		
		// The 2 letter language code as a string
		public System.String languageCode;
		
		// The language code the host server (or client) should use to substitute
		// language code in IndexPages and html.
		public System.String countryCode;
		
		// The language code the host server (or client) should use to substitute
		// language code in IndexPages and html.
		public System.String allCountryCodes;

        /// <summary>
        /// Filled from the comma-separated "country" value of a format 3 file. The first entry
        /// becomes countryCode.
        /// </summary>
        public System.Collections.ArrayList countryCodes = new System.Collections.ArrayList(10); // When loading a language fixed file from disk, these are the available alternative vars
		
		// when using a client-server search mechanism, we need to have a count of input clients
		// for a particular language as known on the server
		public bool inUse = true; // temp
		
		// an instance hold all the strings loaded for a language
		private static readonly System.String[] LanguageStringNames = new System.String[100]; // for information only
		
		private System.String[] LanguageStrings = new System.String[100];


        private static bool AllLanguageStringNamesLoaded = false;
		
		/// <summary>
		/// English is loaded first, so a partial language file still leaves every string set.
		/// </summary>
		public Language(System.IO.Stream lis)
		{
			LoadAllLanguageStringNames();
			LoadEnglish();
			if (lis != null)
			{
				LoadLanguage(new System.IO.StreamReader(lis, System.Text.Encoding.UTF8));
			}
		}
		
		public virtual System.String Locale
		{
			get
			{
				return languageCode + countryCode;
			}
			
		}
		
		// the Java 1.2Locale.toString(), because its ToString() produces _ instead of -
		public virtual System.String Locale2
		{
			get
			{
				// Throws if countryCode is null. LoadEnglish sets it to "", but a format 3 file
				// can only change it through a "country" value.
				if (countryCode.Length == 0)
				{
					return languageCode;
				}
				return languageCode + "-" + countryCode;
			}
		}
		
		public virtual System.String AllLocales
		{
			get
			{
				return languageCode + allCountryCodes;
			}
			
		}
		
		// LoadEnglish - Load in English strings.
		// Convenient default settings
		internal void  LoadEnglish()
		{
			System.IO.TextReader tr = new System.IO.StringReader(English);
			languageCode = "en";
			countryCode = "";
			allCountryCodes = "";
			LoadLanguage(tr);
		}
		
		// LoadLanguage - Load a language into memory
		// Currently, a language file can be either in binary (Format 2) or in plain text (Format 3)
		// format.  It requires a panel in which to load a new dictionary fixed file,
		// as given by the "next" global.  ["next" now sort of defunct, since talking to servers]
		// On return, the language fixed file is loaded into the data members
		// languageCode, countryCode, asciiLetters, upperChars, lowerChars, unicodeLetters.
		// Also the languageStrings is set up, but we don't know how many are loaded yet.
		public void  LoadLanguage(System.IO.TextReader tr)
		{
			// Note 73 etc not in English
			LanguageStrings[L_FOUND_PLURAL] = ""; // will set dependent on L_FOUND
			LanguageStrings[L_FOUND_ZERO] = "";
			LanguageStrings[L_PAGES_ZERO] = "";
			// Any load error is ignored, leaving whatever was read so far. The fallbacks below
			// still run.
			try
			{
				LoadLanguage2(tr);
			}
			catch (System.Exception e)
			{
			}
			// Fallback chain: plural from L_FOUND, zero-found from plural, zero pages from
			// L_PAGES.
			if (String.IsNullOrEmpty(LanguageStrings[L_FOUND_PLURAL]))
			{
				LanguageStrings[L_FOUND_PLURAL] = LanguageStrings[L_FOUND];
			}
			if (String.IsNullOrEmpty(LanguageStrings[L_FOUND_ZERO]))
			{
				LanguageStrings[L_FOUND_ZERO] = LanguageStrings[L_FOUND_PLURAL];
			}
			if (String.IsNullOrEmpty(LanguageStrings[L_PAGES_ZERO]))
			{
				LanguageStrings[L_PAGES_ZERO] = LanguageStrings[L_PAGES];
			}
		}
		
		internal void  LoadLanguage2(System.IO.TextReader tr)
		{
			System.String s;
			// Format 1 file
			if ((s = tr.ReadLine()) == null)
			{
				return ;
			}
			s = s.Trim();
            if (s.Equals("1"))
            {
			    // read languageName languageNameInEnglish langCode countryCode langID
			    if ((s = tr.ReadLine()) == null)
			    {
			        return ;
			    }
			    languageName = s;
			    if ((s = tr.ReadLine()) == null)
			    {
			        return ;
			    }
			    languageNameInEnglish = s;
			    short index = 0;
			    // Fills indexes 0..99 in order, skipping empty lines. Running out of lines simply
			    // stops early.
			    while (index <= L_MAX)
			    {
			        if ((s = tr.ReadLine()) == null)
			        {
			            return ;
			        }
			        if (s.Length != 0)
			        {
			            LanguageStrings[index++] = s.Equals(".") ? "" : s;
			        }
			    }
			    return ;
			}
			// Format 2 file
            if (s.Equals("2"))
            {
			    languageName = VirtualDbFile.ReadString(tr, true);
			    languageNameInEnglish = VirtualDbFile.ReadString(tr, true);
			    short index = 0;
			    while (index <= L_MAX)
			    {
			        s = VirtualDbFile.ReadString(tr,true);
			        if (s.Length != 0)
			        {
			            LanguageStrings[index++] = s.Equals(".") ? "" : s;
			        }
			    }
			    return ;
			}
			// Format 3 file
            if (s.Equals("3"))
            {
			    // Each line is "name=value". Names are matched without regard to case against the
			    // fixed keys or the L_ names. Unknown names are ignored.
			    for (; ; )
			    {
			        if ((s = tr.ReadLine()) == null)
			        {
			            return ;
			        }
			        // we have a line, decode it.
			        if (s.Length != 0)
			        {
			            int i = s.IndexOf('=');
			            System.String n = s, vs = null;
			            if (i != - 1)
			            {
			                n = s.Substring(0, i);
			                vs = DecodeLangLine(s.Substring(i + 1));
			            }
			            n = n.ToLower();
			            // see if we recognize the name
			            if (n == "language")
			            {
			                // A line without '=' leaves vs null, so the value becomes null.
			                languageCode = vs; // didn't have a value, value turns out to be null
			            }
			            else if (n == "country")
			            {
			                if (vs == null)
			                {
			                    allCountryCodes = "";
			                }
			                else
			                {
			                    com.belmerix.util.PHDStringTokenizer st = new com.belmerix.util.PHDStringTokenizer(vs, ",", true);
			                    while (st.hasMoreTokens())
			                        countryCodes.Add(st.nextToken());
			                    
			                    if (countryCodes.Count>0)
			                    {
			                        countryCode = (System.String) countryCodes[0];
			                    }
			                }
			            }
			            else if (n == "localname")
			            {
			                languageName = vs;
			            }
			            else if (n == "englishname")
			            {
			                languageNameInEnglish = vs;
			            }
			            else
			            {
			                for (int i2 = 0; i2 < LanguageStringNames.Length; i2++)
			                {
			                    if (n == LanguageStringNames[i2])
			                    {
			                        // A name line without '=' stores null for that string.
			                        LanguageStrings[i2] = vs;
			                        break;
			                    }
			                }
			            }
			        }
			    }
			}
		}
		
		
		// DecodeLangLine - take a language file value string, decode it.
		// "\uFFFF" means \U with the specified value
		private System.String DecodeLangLine(System.String line)
		{
			if (line == null)
			{
				return null;
			}
			int le = line.Length;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(le);
			for (int iit = 0; iit < le; iit++)
			{
				char c = line[iit];
				if (c == '\\' && iit + 1 < le)
				{
					char c2 = line[++iit];
					if (c2 == 'u')
					{
						// Needs the four digits to fit, plus one more character. A shorter tail
						// just drops the 'u'.
						if (iit + 4 < le)
						{
							int v = System.Int32.Parse(line.Substring(++iit, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
							c = (char) v;
							iit += 3;
						}
					}
					else
					{
						c = c2;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
		
		// Lang - get a language string
		public System.String Lang(sbyte StringIndex)
		{
			// An index outside 0..99 returns this text instead of throwing. An index inside the
			// range can still return null if a file set it so.
			if (StringIndex < 0 || StringIndex > L_MAX)
			{
				return "Bad language call";
			}
			return LanguageStrings[StringIndex];
		}
		
		private static void  LoadAllLanguageStringNames()
		{
			// The names are shared by all instances and loaded only once.
			if (AllLanguageStringNamesLoaded)
			{
				return ;
			}
			try
			{
				System.IO.TextReader st = new System.IO.StringReader(AllLanguageStringNames);
				for (int i = 0; i <= L_MAX; i++)
				{
					System.String s;
					if ((s = st.ReadLine()) == null)
					{
						throw new System.IO.IOException("EOF reached");
					}
					LanguageStringNames[i] = s.ToLower();
				}
				if (st.ReadLine() != null)
				{
					throw new System.IO.IOException("EOF not reached");
				}
				st.Close();
				AllLanguageStringNamesLoaded = true;
			}
			catch (System.IO.IOException e)
			{
				System.Console.Error.WriteLine("Language: " + e);
				System.Environment.Exit(-1);
			}
		}
		
		/// <summary>
		/// StringName must be lower-case, since the stored names are lower-cased.
		/// </summary>
		public bool ChangeString(System.String StringName, System.String NewString)
		{
			for (int i = 0; i <= L_MAX; i++)
			{
				if (LanguageStringNames[i].Equals(StringName))
				{
					LanguageStrings[i] = NewString;
					return true;
				}
			}
			return false;
		}
		
		// begins with arabic THE symbols, which we due to the ambiguities
		// we have with default, we will miss.
		// we should put them more to beginning of font.
		public static bool StartsWithArabicThe(System.Text.StringBuilder word)
		{
			// True for alef, alef with hamza above or below, or alef with madda, followed by lam
			// (U+0644).
			if (word.Length < 2)
			{
				return false;
			}
			if (word[1] != 0x644)
			{ // always L
				return false;
			}
			char c = word[0];
			if (c == '\u0627' || c == '\u0623' || c == '\u0625' || c == '\u0622')
			{
				return true;
			}
			return false;
		}
	}
}
