/*
 * Turns an input stream, chosen by URLtoParse.Type, into plain text, a sorted list of distinct
 * lowercase words and a table of named fields. Parse stores the caller's output targets in fields,
 * picks a parser by type and hands it this object as its ParseHandler, whose callbacks Tag,
 * Attribute, TagEnd, TaggedText and PlainText feed those outputs. SplitIntoWords cuts text into
 * words and carries a word split across two callbacks in m_bufEndWord. PreProcessWord holds each
 * word back by one and passes the one before it to StoreWord, so Parse must flush both once the
 * parser returns.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using com.belmerix.find;
using com.belmerix.lang;

namespace com.belmerix.findex {
	/// <summary>
	/// Summary description for TextExtractor.
	/// </summary>
	public class TextExtractor : ParseHandler {
		/// <summary>
		/// The cap on plain text that PlainText accepts is one twentieth of the FileSystemWatcher
		/// buffer size; with that buffer's default of 8192 bytes the cap is 409 characters.
		/// </summary>
		private static int bufsize = new System.IO.FileSystemWatcher().InternalBufferSize;
		/// <summary>
		/// Static and never reset, so the running total in PlainText is shared by every instance
		/// and every Parse call. Once it passes bufsize / 20, each later PlainText call returns 1
		/// and its text is neither written nor split into words.
		/// </summary>
		private static int EscapeCount = 0;

		public event FindexWordFoundEventHandler WordFound;

		/// <summary>
		/// StoreWord raises this only for a lowercase word not already in the list, so each
		/// distinct word fires once per list.
		/// </summary>
		private void FireWordFoundEvent(string word) {
			if (WordFound != null) {
				// Invokes the delegates.
				WordFound(this, new FindexWordFoundEventArgs(word));
			}
		}

		public event FindexErrorEventHandler Error;

		/// <summary>
		/// The count rises before the subscriber check, so an error with no handler still makes
		/// Parse return -3. Parse never resets the count, so it covers all calls on this instance.
		/// </summary>
		private void FireErrorEvent(string msg) {
			ErrorsReported++;
			if (Error != null) {
				// Invokes the delegates.
				Error(this, new FindexErrorEventArgs(msg));
			}
		}

		public int ErrorsReported = 0;

		/// <summary>
		/// Set from Parse's arguments. All but FieldWords may be null, which turns that output off;
		/// ProcessField indexes FieldWords directly, so it must be set once any field is found.
		/// </summary>
		private TextWriter OutputWriter = null;
		private StringBuilder AllText = null;
		private ArrayList alIndividualWords = null;
		private StringBuilder sbIndividualWords = null;
		private Hashtable FieldWords = null;
		private fisParserInfo parserinfo = null;
		private fisParser parser = null;

		public TextExtractor() {
		}

		/// <summary>
		/// Parse text or html stream to produce either a stream of text or an ArrayList of words.
		/// </summary>
		public int Parse(URLtoParse.Type type, Stream InputStream, TextWriter _OutputWriter, StringBuilder _AllText, ArrayList _alIndividualWords, StringBuilder _sbIndividualWords, Hashtable _FieldWords) {
			// Returns -1 for a null stream, -2 for a type with no parser (BAD or Free), -3 once
			// any error has been reported, otherwise the parser's own result.
			int result = 0;
			if (InputStream == null) {
				FireErrorEvent("InputStream null");
				return -1;
			}

			OutputWriter = _OutputWriter;
			AllText = _AllText;
			alIndividualWords = _alIndividualWords;
			sbIndividualWords = _sbIndividualWords;
			FieldWords = _FieldWords;
			// WordFound and sbIndividualWords both need a word list, so one is made here; with no
			// list, SplitIntoWords returns at once and no words are kept.
			if (alIndividualWords == null) {
				if ((WordFound != null) || (sbIndividualWords != null)) {
					alIndividualWords = new ArrayList();
				}
			}
			parserinfo = new fisParserInfo();
			parserinfo.FileType = type;
			parserinfo.addpage = true;
			// Only the HTML case turns escape translation on; Attribute, TaggedText and PlainText
			// check this flag.
			parserinfo.TranslateEscapeSequences = false;

			switch (type) {
				case URLtoParse.Type.HTML: {
						ParseHTML parserHTML = new ParseHTML();
						parser = parserHTML;
						parserinfo.TranslateEscapeSequences = true;
						result = parserHTML.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.TXT: {
						ParseTXT parserTXT = new ParseTXT();
						parser = parserTXT;
						result = parserTXT.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.PDF: {
						com.belmerix.findex.pdf.ParsePDF parserPDF = new com.belmerix.findex.pdf.ParsePDF();
						parser = parserPDF;
						result = parserPDF.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.DOC: {
						ParseDOC parserDOC = new ParseDOC();
						parser = parserDOC;
						result = parserDOC.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.XLS: {
						ParseXLS parserXLS = new ParseXLS();
						parser = parserXLS;
						result = parserXLS.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.PPT: {
						ParsePPT parserPPT = new ParsePPT();
						parser = parserPPT;
						result = parserPPT.parse(InputStream, this, parserinfo);
						break;
					}

				case URLtoParse.Type.Image: {
						ParseImage parserImage = new ParseImage();
						parser = parserImage;
						result = parserImage.parse(InputStream, this, parserinfo, null);
						break;
					}

				case URLtoParse.Type.PUB: {
						ParsePUB parserPub = new ParsePUB();
						parser = parserPub;
						result = parserPub.parse(InputStream, this, parserinfo);
						break;
					}

				default: {
						FireErrorEvent("Unrecognised file type");
						if ((type == URLtoParse.Type.Free) && (alIndividualWords != null)) {
							alIndividualWords.Add("test101");
						}
						return -2;
					}
			}

			// A word still held from the last callback is passed on first. A sentinel word then
			// makes PreProcessWord store the last real word, which it would otherwise keep back,
			// and the sentinel itself is never stored.
			if (m_EndWordNotComplete) {
				PreProcessWord(m_EndWordPriority, m_bufEndWord);
			}
			// need to flush out last word 
			PreProcessWord(m_EndWordPriority, new StringBuilder(" xxyyz"));

			if (sbIndividualWords != null) {
				foreach (string s in alIndividualWords) {
					sbIndividualWords.Append(s);
					sbIndividualWords.Append(' ');
				}
			}
			if (ErrorsReported > 0) {
				return -3;
			} else {
				return result;
			}
		}

		public void SetPage(String URL, String target) {
		}

		public void ShowProgress() {
		}

		public Boolean AbortNow() {
			return (false);
		}

		public void ReportError(string Msg) {
			FireErrorEvent(Msg);
		}


		private int m_TagState = 0;

		public int Tag(String tag) {
			tag = tag.ToLower();

			// Any new tag clears the TAG_META state left by a meta tag; a meta tag sets it again
			// below.
			if (m_TagState < 0)
				m_TagState = 0;


			if (tag.Equals("title")) {
				return 1;
			}

			if (tag.Equals("/title")) {
				return 0;
			}


			// The three values are cleared so a meta tag that lacks one does not reuse the last
			// tag's value; TagEnd files them.
			if (tag.Equals("meta")) {
				m_TagState = TAG_META;
				m_AttMetaHttpEquiv = EmptyString;
				m_AttMetaName = EmptyString;
				m_AttMetaContents = EmptyString;
				return 0;
			}


			// These tags break text. A space at priority 3 ends any word held from earlier text,
			// so "one<br>two" gives two words and not "onetwo".
			if (tag.Equals("br") || tag.Equals("p") || tag.Equals("hr") || tag.Equals("wbr") || tag.Equals("td") || tag.Equals("th") || tag.Equals("li") || tag.Equals("dl") || tag.Equals("dt") || tag.Equals("dd")) {

				SplitIntoWords(3, " ");

			}



			return 0;
		}

		public void TagEnd() {
			if (m_TagState == TAG_META) {
				ProcessMetaTagEnd();
				m_TagState = 0;
			}
		}

		internal const string EmptyString = "";

		private const int TAG_META = -4;
		private string m_AttMetaName;
		private string m_AttMetaContents;
		private string m_AttMetaHttpEquiv;


		/// <summary>
		/// Values are trimmed and, for HTML, unescaped, and empty ones are dropped. Inside a meta
		/// tag, content, name and http-equiv are kept and 1 is returned; all other attributes
		/// return 0.
		/// </summary>
		public int Attribute(string name, string text) {
			string nameLower = name.ToLower();
			text = text.Trim();

			if (parserinfo.TranslateEscapeSequences) {
				text = CharEscSeq.TranslateEscapeSequences(text);
			}

			if (text.Length == 0)
				return 0;

			switch (m_TagState) {
				case TAG_META: {
						if (nameLower.Equals("content")) {
							m_AttMetaContents = text;
						} else {
							string textLower = text.ToLower();
							if (nameLower.Equals("name")) {
								m_AttMetaName = textLower;
							} else if (nameLower.Equals("http-equiv")) {
								m_AttMetaHttpEquiv = textLower;
							}
						}
						return 1;
					}
				default: {
						return (0);
					}
			}

		}

		/// <summary>
		/// Canonicalised text is filed as a value of the title field; several calls add several
		/// values.
		/// </summary>
		public int TaggedText(String text) {
			if (parserinfo.TranslateEscapeSequences) {
				text = CharEscSeq.TranslateEscapeSequences(text);
			}
			text = CharCanon.CanonicaliseText(text);

			ProcessField("title", text);

			return 0;

		}


		/// <summary>
		/// Runs at the meta tag's end, once all its attributes are in. A missing name attribute
		/// leaves an empty string, which ProcessField drops.
		/// </summary>
		private void ProcessMetaTagEnd() {
			ProcessField(m_AttMetaName, m_AttMetaContents);

			if (m_AttMetaHttpEquiv.Equals("content-language")) {
				ProcessField("lang", m_AttMetaContents);
			}

			if (m_AttMetaHttpEquiv.Equals("content-type")) {
				Int32 charset = ScanCharset.GetHTMLCharSet(m_AttMetaContents);
				// An unknown charset is reported, so Parse returns -3 although the scan goes on; a
				// known one is set on the running parser.
				if (charset == ScanCharset.NO_CHARSET) {
					ReportError("The character set for this page is not recognised.\r\n  It is '" + m_AttMetaContents + "'.  Scan of page continuing.");
				} else {
					parser.SetCharset(charset);
				}
			}
		}




		/// <summary>
		/// Each piece goes to OutputWriter and AllText as canonical text, then into words at
		/// priority 3, so a word cut between two calls is rejoined.
		/// </summary>
		public int PlainText(String text) {
			if (parserinfo.TranslateEscapeSequences) {
				text = CharEscSeq.TranslateEscapeSequences(text);
			}
			if ((EscapeCount += text.Length) > (bufsize / 20)) {
				return (1);
			}
			text = CharCanon.CanonicaliseText(text);

			if (OutputWriter != null) {
				OutputWriter.Write(text);
			}

			if (AllText != null) {
				AllText.Append(text);
			}
			SplitIntoWords(3, text);

			return 0;
		}

		public void Comment(String text) {
			return;
		}

		/// <summary>
		/// Adds one value to the named field's list and drops null or blank names and values.
		/// Repeated values stay, in arrival order. Names are normalised, so "DC.Title" becomes
		/// "dc:title".
		/// </summary>
		internal void ProcessField(String FieldName, String FieldValue) {
			if (FieldName == null || FieldValue == null)
				return;
			FieldName = FieldName.Trim();
			FieldValue = FieldValue.Trim();
			if (FieldName.Length == 0 || FieldValue.Length == 0)
				return;
			FieldName = FieldName.Replace('.', ':');
			FieldName = CharSet.ToUnicodeLowerCase(FieldName);

			StringCollection vec = (StringCollection)FieldWords[FieldName];
			if (vec == null) {
				vec = new StringCollection();
				vec.Add(FieldValue);
				FieldWords[FieldName] = vec;
			} else {
				vec.Add(FieldValue);
			}
		}

		internal void SplitIntoWords(sbyte priority, String Line) {
			SplitIntoWords(priority, Line, false);
		}

		/// <summary>
		/// Words are runs of Latin, non-separator characters; any other non-separator character
		/// becomes a one-character word, and a NUL counts as a space. Priority 1 or less appends a
		/// space so the line ends its last word. Above 1, a trailing run is held and joined to the
		/// next call, so "inter" then "national " gives "international". ForceEndSeparators makes
		/// both ends of the line act as breaks.
		/// </summary>
		internal void SplitIntoWords(sbyte priority, String Line, Boolean ForceEndSeparators) {

			if (alIndividualWords == null) {
				return;
			}

			Boolean NoDefaultWordBreak = priority > 1;
			if (!NoDefaultWordBreak) {
				Line += ' ';
			}

			int LineLength = Line.Length;

			if (LineLength == 0) {
				return;
			}


			Char first;
			Boolean first_is_latin;
			// A held word ends here if the line starts with a break or a non-Latin character;
			// otherwise it runs on into the line's first run.
			if (m_EndWordNotComplete) {
				first = Line[0];
				first_is_latin = CharSet.IsUnicodeCharLatin(first);

				if (ForceEndSeparators || CharSet.IsUnicodeSeparator(first) || !first_is_latin) {
					PreProcessWord(m_EndWordPriority, m_bufEndWord);
					m_EndWordNotComplete = false;
				}
			}


			// decide whether last word may be incomplete (as no separator)

			Boolean LastWordNotComplete = false;
			Char last = Line[LineLength - 1];

			Boolean last_is_latin = CharSet.IsUnicodeCharLatin(last);
			if (last_is_latin && !ForceEndSeparators && !CharSet.IsUnicodeSeparator(last)) {
				// need to store split word and begin storing it again
				LastWordNotComplete = true;
			}

			// The held text is copied because m_bufEndWord is cleared and refilled at the end,
			// while m_bufSplitWord receives the rest of the word.
			if (m_EndWordNotComplete) {
				m_bufSplitWord = new StringBuilder(m_bufEndWord.ToString());
			}


			StringBuilder SubBufWord = null;

			for (int k = 0; k < LineLength; k++) {
				Char ch = Line[k];
				if (ch == 0)
					ch = ' ';		// ole word gives 0 at end
				Boolean c = true;
				Boolean separator = CharSet.IsUnicodeSeparator(ch);
				if (!separator) {
					c = CharSet.IsUnicodeCharLatin(ch);
				}

				// At a break, the run so far, joined to any held word, is passed on; a non-Latin
				// character is then passed as a word by itself.
				if (!c || separator) {
					// processing word 

					if (SubBufWord != null) {
						if (m_EndWordNotComplete) {
							m_bufSplitWord.Append(SubBufWord.ToString());
							m_EndWordNotComplete = false;
						} else {
							m_bufSplitWord = SubBufWord;
						}
						PreProcessWord(priority, m_bufSplitWord);
						SubBufWord = null;
					} else {
						if (m_EndWordNotComplete) {
							PreProcessWord(priority, m_bufSplitWord);
							m_EndWordNotComplete = false;
						}
					}

					if (!c) {
						if (m_bufSplitWord == null) {
							m_bufSplitWord = new StringBuilder();
						} else
							m_bufSplitWord.Length = 0;
						m_bufSplitWord.Append(ch);
						PreProcessWord(priority, m_bufSplitWord);
					}

				} else {
					// normal word inside line
					if (SubBufWord == null) {
						SubBufWord = new StringBuilder();
					}
				}

				if (SubBufWord != null)
					SubBufWord.Append(ch);
			}

			// normal process end of word - not  special char
			if (!LastWordNotComplete) {
				// we have not been accumulating the last word, so output now.
				if ((SubBufWord != null) || m_EndWordNotComplete) {

					if (SubBufWord != null) {
						if (m_EndWordNotComplete) {
							m_bufSplitWord.Append(SubBufWord.ToString());
							m_EndWordNotComplete = false;
						} else {
							m_bufSplitWord = SubBufWord;
						}
					}
					PreProcessWord(priority, m_bufSplitWord);
				}
			}

			// A run left open at the end is saved. If a held word was still open, as for a line of
			// letters only, the run is appended, so a word can span three or more calls.
			// SubBufWord is non-null at 542 because the last character was Latin.
			if (m_EndWordNotComplete || LastWordNotComplete) {
				if (!m_EndWordNotComplete) {		// have nothing from previous line
					m_bufEndWord.Length = 0;
				}

				if (LastWordNotComplete) {			// save away final word
					m_bufEndWord.Append(SubBufWord.ToString());
				}

				m_EndWordPriority = priority;
				m_EndWordNotComplete = true;
			}
		}


		/// <summary>
		/// Starts at -1 so the first word is 0; each number reaches StoreWord one call later, along
		/// with its word.
		/// </summary>
		internal int m_WordNo = -1;

		private Boolean m_isFirstWord = true;

		/// <summary>
		/// Keeps each word back by one call: the previous word is stored and this one takes its
		/// place.
		/// </summary>
		internal void PreProcessWord(sbyte priority, StringBuilder bufPreprocessWord) {
			// Two leading characters are removed when StartsWithArabicThe matches; a word left
			// empty is dropped and the held word stays.
			if (Language.StartsWithArabicThe(bufPreprocessWord)) {
				bufPreprocessWord.Remove(0, 2);
				if (bufPreprocessWord.Length == 0)
					return;
			}

			String Word = bufPreprocessWord.ToString();
			String WordLC = CharSet.ToUnicodeLowerCase(Word);

			if (m_isFirstWord) {
				m_isFirstWord = false;
			} else {
				StoreWord(m_LastWordPriority, m_LastWord, m_LastWordLC, false, true, m_WordNo, 0);
			}

			m_WordNo++;

			m_LastWord = Word;
			m_LastWordLC = WordLC;
			m_LastWordPriority = priority;
		}


		// Store a word in the sorted word list if it is not already there
		internal void StoreWord(sbyte priority, String StoreWord, String StoreWordLC, Boolean isStopWord, Boolean StorePosition, int WordNo, short AnchorNo) {

			// Keeps alIndividualWords sorted and free of duplicates by binary search on the
			// lowercase form; ~res is the insertion point, so res -3 inserts at index 2.
			int res = alIndividualWords.BinarySearch(StoreWordLC);
			if (res >= 0) {
				return;
			}

			int ins = ~res;

			alIndividualWords.Insert(ins, StoreWordLC);

			FireWordFoundEvent(StoreWordLC);
		}


		private string m_LastWord = EmptyString;
		private string m_LastWordLC = EmptyString;
		private sbyte m_LastWordPriority;

		private Boolean m_EndWordNotComplete = false;
		private StringBuilder m_bufSplitWord;
		private sbyte m_EndWordPriority = 3;
		private StringBuilder m_bufEndWord = new StringBuilder();

	}
}
