/*
 * Highlights matched search words in an HTML string and threads numbered anchors and optional
 * back/next links through the result. DoHighlight resets per-call state, prepares the word tree
 * with SetWordRanges, then ScanForWords walks the input one character at a time, splitting tags
 * (ProcessTag) from text words (ProcessWord). Each word is tested by MatchesWord and passed to
 * HighlightWord, which holds one pending highlight span and writes it through
 * ActuallyHighlightWord only when a later, separate match arrives or the scan ends. Insertions
 * made during the scan go through InsertHTML, which advances outPos so that positions recorded
 * earlier can be shifted by the returned inserted length. The markup strings and the navigate flag
 * are static, so every instance shares them.
 */
using System;
using System.Text;
using System.Collections;
using com.belmerix.find;

namespace com.belmerix.SeeSearchWords
{
	public class Highlight
	{
		/// <summary>
		/// Pieces of the back/next links, which point to "#" followed by AnchorName and a highlight
		/// number.
		/// </summary>
		private string AnchorNavPreStart = "<A HREF=#";
		private string AnchorNavPreEnd   = ">";
		/// <summary>
		/// Pieces of the named target anchor placed before each numbered highlight.
		/// </summary>
		private string AnchorHerePreStart = "<A NAME='";
		private string AnchorHerePreEnd   = "'>";
		private string AnchorPost = "</A>";
		/// <summary>
		/// Static, like the markup below, so a value set by the constructor applies to every
		/// instance.
		/// </summary>
		public static string AnchorName = "sswanchor";
		public static string HilightPre = "<span style='background:yellow; color:red; font-weight:bold;'>";
		public static string HilightPost = "</span>";

		public static string NavBack = "<B>&lt;</B>";
		public static string NavNext = "<B>&gt;</B>";
        

		/// <summary>
		/// Where HTMLtoAddStart ends up. With Top it goes at index 0 once the scan is done. With
		/// AfterBody or AfterBodyForm it goes after that tag during the scan, but if no such tag is
		/// met it is still non-null and falls back to index 0.
		/// </summary>
		public enum StartPositions : int { Top, AfterBody, AfterBodyForm };
		public static StartPositions HTMLtoAddStartPosition = StartPositions.AfterBody;
		private int HilightPreLen;
		private int HilightPostLen;
		private ArrayList words;
		private string HTMLtoAddBASE;
		private string HTMLtoAddStart;
		private bool findBody;
		private bool findBodyForm;
		/// <summary>
		/// Text of the first matched word as it was scanned; null when nothing matched.
		/// </summary>
		private string RememberedFirstFoundWord;
		private bool foundBody;
		/// <summary>
		/// When true, every highlight gets a numbered anchor plus back/next links; when false, only
		/// the first highlight can get an anchor.
		/// </summary>
		public static bool navigate = false;

		/// <summary>
		/// Name of the first highlight's anchor (AnchorName followed by 0), or "" when nothing was
		/// highlighted; meaningful only after DoHighlight.
		/// </summary>
		public string highlightAnchor()
		{
			return RememberedFirstAnchorName;
		}

		public string highlightFirstWord()
		{
			return RememberedFirstFoundWord;
		}

		public Highlight(string HighlightStart,
		                 string HighlightStop,
		                 string HighlightNavBack,
		                 string HighlightNavNext,
						 string HighlightAnchorName)
		{
			if (HighlightStart != null)
				HilightPre = HighlightStart;
			// The lengths are cached here, and again by DoHighlight, as another instance may have
			// changed the markup since.
			HilightPreLen = HilightPre.Length;

			if (HighlightStop != null)
				HilightPost = HighlightStop;
			HilightPostLen = HilightPost.Length;
			if (HighlightNavBack != null)
				NavBack = HighlightNavBack;
			if (HighlightNavNext != null)
				NavNext = HighlightNavNext;
			if (HighlightAnchorName != null)
				AnchorName = HighlightAnchorName;
			return;
		}



		public string DoHighlight(string bodyinnerhtml,
		                          ArrayList _words,
		                          string _HTMLtoAddBASE,
		                          string _HTMLtoAddStart,
		                          string HTMLtoAddEnd,
		                          bool _findBody,
		                          bool _includeFirstAnchor)
		{
			// All per-call state is reset here because one instance can be reused for several
			// pages.
			RememberedFirstAnchorName = "";
			RememberedFirstFoundWord = null;
			HilightPreLen = HilightPre.Length;
			HilightPostLen = HilightPost.Length;
			words = _words;
			HTMLtoAddBASE = _HTMLtoAddBASE;
			HTMLtoAddStart = _HTMLtoAddStart;
			findBody = _findBody;
			includeFirstAnchor = _includeFirstAnchor;
            
			// Both body-based positions also make ProcessWord skip every word until the body tag
			// is seen.
			if (HTMLtoAddStartPosition == StartPositions.AfterBody)
				findBody = true;
			if (HTMLtoAddStartPosition == StartPositions.AfterBodyForm) {
				findBody = true;
				findBodyForm = true;
			}
			try {
				if (bodyinnerhtml == null || siWords == null)
					return "";

				// The word list is wrapped as a nested item (OPERATION_EXPRESSION), so
				// SetWordRanges and MatchesWord recurse into it.
				siWords.expression = words;
				siWords.operation = SearchItem.OPERATION_EXPRESSION;
				// After this call, wordLenMin on the root is 0 only when no item contributed a
				// word length.
				SetWordRanges(siWords);
				if (siWords.wordLenMin == 0)
					// no words to match
					return "";
				htmlInLen = bodyinnerhtml.Length;
				htmlIn = bodyinnerhtml.ToCharArray();
				htmlInLen = htmlIn.Length;
				// Example: a 1000-character body reserves 2000 characters, so most pages need no
				// regrowth during inserts.
				outMaxLen = htmlInLen << 1; // allow for doubling of size
				// htmlOut starts as an exact copy, so outPos equals the input index until the
				// first insert; from then on it runs ahead by the total inserted length.
				htmlOut = new StringBuilder(bodyinnerhtml, outMaxLen);
				outLen = htmlOut.Length;
				bodyinnerhtml = null;

				IgnoreText = false;
				adjAnchorPos = -1;
				adjStartPos = adjEndPos = 0;
				adjWordNo = 0;
				adjParentExpr = null;
				hiliteAnchorPos = -1;
				hiliteStartPos = hiliteEndPos = 0;
				outPos = 0;
				wordStartPos = 0;
				wordEndPos = 0;
				tagStartPos = -1;
				tagAStartPos = -1;
				wordStartTagAStartPos = -1;
				currentWord.Length = 0;
				highlightedCount = 0;
				FoundNonMatcher = false;
				FoundFirstHighlight = false;
				// ScanForWords returns false only for a BASE tag while HTMLtoAddBASE is set; the
				// page is then returned as "".
				if (!ScanForWords()) {
					// found a BASE tag in the html
					htmlIn = null;
					return "";
				}
				if (!FoundFirstHighlight)
					// For a nested query, may not have found all parts of query 
					// to highlight - so don't insert WWW page
					return "";
				if (FoundFirstHighlight) {
					// ship out last previous found string
					ActuallyHighlightWord(hiliteAnchorPos, hiliteStartPos, hiliteEndPos, false);
				}
				// Both strings go in at index 0, so HTMLtoAddStart ends up in front of
				// HTMLtoAddBASE. HTMLtoAddStart is already null here if ProcessTag placed it after
				// the body or form tag.
				if (HTMLtoAddBASE != null)
					htmlOut.Insert(0, HTMLtoAddBASE);
				if (HTMLtoAddStart != null)
					htmlOut.Insert(0, HTMLtoAddStart);
				if (HTMLtoAddEnd != null)
					htmlOut.Append(HTMLtoAddEnd);
			} catch (Exception) {
				// A failure leaves the page as it was.
				htmlIn = null;
				return "";
			}
			htmlIn = null;
			return htmlOut.ToString();
		}


		/// <summary>
		/// Lowercases words in place when matchCase is off, and stores min/max word lengths for
		/// each item and for the whole expression. Example: "cat" and "horse" give min 3 and max 5.
		/// An item with operation OPERATION_NOT and no words is left out of the parent's range.
		/// </summary>
		private void SetWordRanges(SearchItem siexpr)
		{
			int wordLenMinExpr = 0, wordLenMaxExpr = 0;
			
			// Nested expressions are walked first, so their ranges are set before they are folded
			// into this item's range.
			int n = siexpr.expression.Count;
			for (int i = 0; i < n; i++) {
				SearchItem si = (SearchItem) siexpr.expression[i];
				if ((si.operation & SearchItem.OPERATION_EXPRESSION) != 0)
					SetWordRanges(si);
				else {
					si.wordLenMin = si.wordLenMax = 0;
					int m =si.words.Count;
					// Such an item keeps range 0/0 and is then skipped by the wordLenMax check
					// below.
					if (si.operation == SearchItem.OPERATION_NOT && m == 0)
						continue; 
					for (int j = 0; j < m; j++) {
						SearchWord sw = (SearchWord) si.words[j];
						string w = sw.word;
						if (!si.matchCase) {
							sw.word = CharSet.ToUnicodeLowerCase(w);
							w = sw.word;
						}
						int wordLen = w.Length;
						if (wordLen > si.wordLenMax)
							si.wordLenMax = wordLen;
						if (si.wordLenMin == 0 ||  wordLen < si.wordLenMin)
							si.wordLenMin = wordLen;
					}
				}
				// An item with no words (a wildcard, which has no index here) sets no range.
				if (si.wordLenMax == 0)
					continue;
				if (si.wordLenMax > wordLenMaxExpr)
					wordLenMaxExpr = si.wordLenMax;
				if (wordLenMinExpr == 0 || si.wordLenMin < wordLenMinExpr)
					wordLenMinExpr = si.wordLenMin;
			}
			siexpr.wordLenMin = wordLenMinExpr;
			siexpr.wordLenMax = wordLenMaxExpr;
		}




		/// <summary>
		/// htmlIn is scanned read-only, while htmlOut receives every insertion. outPos is the index
		/// in htmlOut of the character now being scanned. wordEndPos is one past a word's last
		/// character.
		/// </summary>
		private char[] htmlIn;
		private int htmlInLen;
		private StringBuilder htmlOut;
		private int outLen;
		private int outMaxLen;
		private int outPos;
		private int wordStartPos;
		private int wordEndPos;

		// all words (with same wordno) whose operation is
		// AND will be highlighted
		private int adjStartPos;
		/// <summary>
		/// Span and anchor of the adjacent-word phrase currently being collected; adjWordNo is the
		/// wordno expected next.
		/// </summary>
		private int adjEndPos;
		private int adjWordNo;
		private ArrayList adjParentExpr;
		/// <summary>
		/// The pending highlight that has not yet been written to htmlOut; later matches may still
		/// extend it.
		/// </summary>
		private int hiliteStartPos;
		private int hiliteEndPos;
		
		/// <summary>
		/// Number of highlights already written; it gives each anchor its number.
		/// </summary>
		private int highlightedCount;
		private bool FoundFirstHighlight;
		private string RememberedFirstAnchorName = "";

		private bool ScanForWords()
		{
			foundBody = false;

			StringBuilder TagName = new StringBuilder();
			if (TagName == null) return false;
			ArrayList TagAttribs = new ArrayList(10);
			if (TagAttribs == null) return false;

			bool InATag = false;
			bool InATagQuote = false;
			bool InATagName = false;
			bool InATagAttribname = false;
			bool AttribQuoteClosed = false;
			bool InATagAttribvalue = false;

			StringBuilder CurrentTagAttribName = new StringBuilder();
			if (CurrentTagAttribName == null) return false;

			char ch;
			// A small state machine: inside a tag it collects the lowercased tag name and
			// space-separated attributes, and outside a tag it builds words from characters.
			for (int i = 0; i < htmlInLen; i++) {
				ch = htmlIn[i];
				ch = CharSet.MapUnicodeChar(ch);
				if (InATag) {
					bool finished = false;
					// Inside a quoted attribute value every character is kept, including spaces
					// and '>', until the closing quote. The attribute is stored with its quotes,
					// e.g. href="x".
					if (InATagQuote && InATagAttribvalue) {
							CurrentTagAttribName.Append(ch);
							finished = true;
							if (ch == '"') {
								InATagQuote = false;
								InATagAttribvalue = false;
								AttribQuoteClosed = true;
								if (CurrentTagAttribName.Length > 0) {
									TagAttribs.Add(CurrentTagAttribName.ToString());
									CurrentTagAttribName.Length = 0;
								}
							}
					}
					if (!finished) {
						if (ch == '"' && InATagAttribvalue) {
							InATagQuote = true;
							CurrentTagAttribName.Append(ch);
						} else if (ch == ' ' && InATagName) {
							if (CurrentTagAttribName.Length > 0) {
								TagAttribs.Add(CurrentTagAttribName.ToString());
								CurrentTagAttribName.Length = 0;
							}
							AttribQuoteClosed = false;
							InATagAttribname = true;
						} else if (ch == '>') {
							if (CurrentTagAttribName.Length > 0)
								TagAttribs.Add(CurrentTagAttribName.ToString());
							// ProcessTag may insert text at outPos + 1, which also advances
							// outPos.
							if (!ProcessTag(TagName.ToString(), TagAttribs))
								return false; // BASE tag found in html
							InATag = false;
							// A tag with no word in progress means the next word starts just after
							// '>'.
							if (currentWord.Length == 0) {
								wordStartPos = outPos + 1;
								wordStartTagAStartPos = tagAStartPos;
							}
						} else {
							if (!InATagAttribname) {
								if (ch != ' ') {
									TagName.Append(CharSet.ToUnicodeLowerCaseCh(ch));
									InATagName = true;
								}
							} else {
								if (!AttribQuoteClosed) {
									CurrentTagAttribName.Append(ch);
									InATagAttribvalue = true;
								}
							}
						}
					}
				} else { // not in a tag
					if (ch == '<') {
						// we're in a tag too now
						InATag = true;
						// Recorded so that an <a href> tag can later serve as the anchor position
						// for words inside it.
						tagStartPos = outPos;
						InATagQuote = false;
						InATagAttribvalue = false;
						InATagName = false;
						InATagAttribname = false;
						AttribQuoteClosed = false;
						CurrentTagAttribName.Length = 0;
						TagAttribs.Clear();
						TagName.Length = 0;
					} else if (ch == '&' &&
						i + 5 < htmlInLen &&
						htmlIn[i + 1] == 'n' &&
						htmlIn[i + 2] == 'b' &&
						htmlIn[i + 3] == 's' &&
						htmlIn[i + 4] == 'p' &&
						htmlIn[i + 5] == ';') {
						// treat 6 characters "&nbsp;" as delim
						ProcessWord(false);
						// The loop adds one more, so outPos moves 6 in all. ProcessWord set
						// wordStartPos to the character after '&', so adding 5 moves it just past
						// ';'.
						i += 5;
						outPos += 5;
						wordStartPos += 5;
					} else {
						if (CharSet.IsUnicodeSeparator(ch)) {
							ProcessWord(false);
						} else {
							// Each non-Latin character is its own word. Example: in "ab中", "ab" is
							// flushed, wordStartPos is pulled back from outPos + 1 to the
							// character itself, and that single character is matched.
							if (!CharSet.IsUnicodeCharLatin(ch)) {
								ProcessWord(false);
								wordStartPos--;
								currentWord.Append(ch);
								wordEndPos = outPos + 1;
	 							ProcessWord(false);
								} else {
								currentWord.Append(ch);
								wordEndPos = outPos + 1;
							}
						}
					}
				}
				outPos++;
			}
			// Flushes a word that runs to the very end of the input.
			ProcessWord(false);
			return true;
		}


		/// <summary>
		/// Anchor start in effect for the word in progress, so a highlight inside a link can place
		/// its target anchor before the link's '&lt;'.
		/// </summary>
		private int wordStartTagAStartPos = -1;
		
		private bool ProcessTag(string TagName, ArrayList Attributes)
		{
			int n = Attributes.Count;
			if (TagName.Equals("a")) {
				for (int i=0; i<n; i++) {
					string attrib = (string)Attributes[i];
					attrib = CharSet.ToUnicodeLowerCase(attrib);
					// Attributes were lowercased just above, so HREF= also matches; an <a> without
					// href= leaves tagAStartPos unchanged.
					if (attrib.StartsWith("href=")) {
						tagAStartPos = tagStartPos;
						if (currentWord.Length > 0) { // start of word inside an anchor
							wordStartTagAStartPos = wordStartPos;
						}
					}
				}
				tagStartPos = -1;
			} else if (TagName.Equals("/a")) {
				tagAStartPos = -1;
				tagStartPos = -1;
			} else { // ignore all other tags except those listed
				// tagStartPos is cleared after each tag, so only an <a href> uses it.
				tagStartPos = -1;
				/* Words delimited by these tags */
				if (TagName.Equals("br")
					|| TagName.Equals("p")
					|| TagName.Equals("hr")
					|| TagName.Equals("wbr")
					|| TagName.Equals("li")
					|| TagName.Equals("dl")
					|| TagName.Equals("dt")
					|| TagName.Equals("dd"))
					ProcessWord(false);
				else if (TagName.Equals("td")
			             || TagName.Equals("/td")
			             || TagName.Equals("th")
			             || TagName.Equals("/th")
			             || TagName.Equals("h1")
			             || TagName.Equals("h2")
			             || TagName.Equals("h3")
			             || TagName.Equals("h4")
			             || TagName.Equals("h5")
			             || TagName.Equals("h6")
			             || TagName.Equals("/h1")
			             || TagName.Equals("/h2")
			             || TagName.Equals("/h3")
			             || TagName.Equals("/h4")
			             || TagName.Equals("/h5")
			             || TagName.Equals("/h6"))
					ProcessWord(true);
		        else if (TagName.Equals("div")) {
			        // Text is ignored after a div whose unquoted attribute is exactly class=nospy,
			        // and again after applet, script or style, until one of the closing tags
			        // below.
			        for (int i = 0; i < n; i++) {
				        string attrib = (string)Attributes[i];
				        attrib = CharSet.ToUnicodeLowerCase(attrib);
				        if (attrib.Equals("class=nospy"))
						    IgnoreText = true;
			        }
				} else if (TagName.Equals("applet") || TagName.Equals("script") || TagName.Equals("style"))
					IgnoreText = true;
				else if (TagName.Equals("/div") || TagName.Equals("/applet") || TagName.Equals("/script") || TagName.Equals("/style"))
					IgnoreText = false;
                

				else if (findBody && TagName.Equals("body")) {
					foundBody = true;
					if (HTMLtoAddStartPosition == StartPositions.AfterBody && HTMLtoAddStart != null) {
						// outPos is on the tag's '>', so outPos + 1 is the first character after
						// the tag. HTMLtoAddStart is nulled so DoHighlight won't insert it again.
						InsertHTML(outPos + 1, HTMLtoAddStart, HTMLtoAddStart.Length);
						HTMLtoAddStart = null;
					}
                }
				else if (findBodyForm && foundBody && TagName.Equals("form")) {
					if (HTMLtoAddStartPosition == StartPositions.AfterBodyForm && HTMLtoAddStart != null) {
						InsertHTML(outPos + 1, HTMLtoAddStart, HTMLtoAddStart.Length);
						HTMLtoAddStart = null;
					}
                }
				else if (HTMLtoAddBASE != null && TagName.Equals("base"))
					return false;
			}
			return true;
		}

        /// <summary>
        /// Output position of the '&lt;' of the tag being read, or -1.
        /// </summary>
        private int tagStartPos = -1;
		/// <summary>
		/// Output position of the open &lt;a href&gt; tag's '&lt;', or -1 outside a link.
		/// </summary>
		private int tagAStartPos = -1;
		private bool IgnoreText;
        private int adjAnchorPos = -1;
		private int hiliteAnchorPos = -1;
		private StringBuilder currentWord = new StringBuilder();
		/// <summary>
		/// Root item whose expression is set to the caller's word list on each DoHighlight call.
		/// </summary>
		private SearchItem siWords = new SearchItem(null, -1);
		/// <summary>
		/// Set when a non-matching word or a cell or heading boundary has come since the last
		/// match; it stops consecutive matches from merging and breaks an unfinished phrase.
		/// </summary>
		bool FoundNonMatcher;
		bool includeFirstAnchor = true;

		private void ProcessWord(bool completeNow)
		{
			if (IgnoreText) {
				currentWord.Length = 0;
				wordStartPos = outPos + 1;
				return;
			}
			int currentWordLen = currentWord.Length;
			if (currentWordLen > 0) {
				// With a body-based start position, words before the body tag are dropped without
				// being matched.
				if (!findBody || foundBody) {
					string cw = currentWord.ToString();
					SearchItem siMatched = MatchesWord(cw, null, siWords);
					if (siMatched != null) {
						if (RememberedFirstFoundWord == null)
							RememberedFirstFoundWord = currentWord.ToString();
						HighlightWord(siMatched, wordStartTagAStartPos, wordStartPos, wordEndPos);
					} else
						FoundNonMatcher = true;
				}
				currentWord.Length = 0;
			}
			if (completeNow) {
				FoundNonMatcher = true;
			}
			// The next word starts after the current character, and it takes the anchor context
			// that is open now.
			wordStartPos = outPos + 1;
			wordStartTagAStartPos = tagAStartPos;
		}

		/// <summary>
		/// Returns the first leaf item, in list order, that holds cw. lccw is lowercased once on
		/// the first call and then passed down the recursion. The length checks skip whole
		/// subtrees, e.g. with a range of 3..5 a 7-letter word is rejected without a compare.
		/// </summary>
		private SearchItem MatchesWord(string cw, string lccw, SearchItem siexpr)
		{
			int cwlen = cw.Length;
			if (cwlen < siexpr.wordLenMin || cwlen > siexpr.wordLenMax)
				return null;
			if (lccw == null)
				lccw = CharSet.ToUnicodeLowerCase(cw);
			int n = siexpr.expression.Count;
			for (int i = 0; i < n; i++) {
				SearchItem si = (SearchItem) siexpr.expression[i];
				if ((si.operation & SearchItem.OPERATION_EXPRESSION) != 0) {
					SearchItem siMatched = MatchesWord(cw, lccw, si);
					if (siMatched != null)
						return siMatched;
				} else if (cwlen >= si.wordLenMin && cwlen <= si.wordLenMax) {
					int m =si.words.Count;
					for (int j = 0; j < m; j++) {
						SearchWord sw = (SearchWord) si.words[j];
						if (si.matchCase) {
							if (sw.word.Equals(cw))
								return si;
						} else {
							// Stored words were lowercased by SetWordRanges, so they are compared
							// with the lowercased form.
							if (sw.word.Equals(lccw))
								return si;
						}
					}
				}
			}
			return null;
		}


		private void HighlightWord(SearchItem si, int anchorPos, int startPos, int endPos)
		{
			// Since all words (with the same wordno) whose operation is
			// AND will be highlighted, we keep track until a non-matching word found
			// OR if this match is the last of these consecutive matches.
			if ((si.operation & SearchItem.OPERATION_TYPE_MASK) == SearchItem.OPERATION_ADJACENT) {
				if (FoundNonMatcher)
					adjWordNo = 0; // forget last adjacent-word possibility
				// A word that is out of sequence or from another phrase breaks the current one. It
				// is dropped unless it can start a new phrase (wordno 0).
				if (adjWordNo != si.wordno || !System.Object.ReferenceEquals(adjParentExpr, si.parentexpr)) {
					adjWordNo = 0;
					if (si.wordno != 0)
						return;
				}
				if (adjWordNo == 0) {
					adjAnchorPos = anchorPos;
					adjStartPos = startPos;
					adjEndPos = endPos;
				} else {
					adjEndPos = endPos;
				}
				// Example: the phrase "big cat" with wordno 0 and 1. "big" records the start and
				// sets adjWordNo to 1, then "cat" (lastword) sets the end, writes out the older
				// pending span, and makes "big cat" the new pending span.
				if (si.lastword) {
					int insertedLen = 0;
					if (FoundFirstHighlight) {
						insertedLen = ActuallyHighlightWord(hiliteAnchorPos,hiliteStartPos, hiliteEndPos, true);
					}
					// The flush inserted text before these recorded positions, so each is moved by
					// insertedLen. An anchor equal to the one just flushed is left unmoved. When
					// the flushed span had no anchor, the open link's start is moved too.
					int copyOfOldHiliteAnchorPos = hiliteAnchorPos;
					hiliteAnchorPos = adjAnchorPos;
					if (adjAnchorPos != -1 &&
						copyOfOldHiliteAnchorPos != adjAnchorPos)
							hiliteAnchorPos += insertedLen;
					// don't have previous anchor pos to insert first one
					if (copyOfOldHiliteAnchorPos == -1 &&
						tagAStartPos != -1)
						tagAStartPos += insertedLen;
					hiliteStartPos = adjStartPos + insertedLen;
					hiliteEndPos = adjEndPos + insertedLen;
					FoundFirstHighlight = true;
					adjWordNo = 0;
					FoundNonMatcher = true;
				} else {
					adjWordNo++;
					adjParentExpr = si.parentexpr;
					FoundNonMatcher = false;
				}
			} else {
				// not ANDed: needs immediate actioning
				if (!FoundFirstHighlight) {
					hiliteAnchorPos = anchorPos;
					hiliteStartPos = startPos;
					hiliteEndPos = endPos;
					FoundFirstHighlight = true;
				} else if (adjWordNo != 0) {
					int insertedLen = ActuallyHighlightWord(hiliteAnchorPos, hiliteStartPos, hiliteEndPos, true);
					int copyOfOldHiliteAnchorPos = hiliteAnchorPos;
					hiliteAnchorPos = anchorPos;
					if (anchorPos != -1 &&
						copyOfOldHiliteAnchorPos != anchorPos)
							hiliteAnchorPos += insertedLen;
					// don't have previous anchor pos to insert first one
					if (copyOfOldHiliteAnchorPos == -1 &&
						tagAStartPos != -1)
						tagAStartPos += insertedLen;
					hiliteStartPos = startPos + insertedLen;
					hiliteEndPos = endPos + insertedLen;
					adjWordNo = 0;
				} else if (!FoundNonMatcher) {
					hiliteEndPos = endPos;
				} else {
					int insertedLen = ActuallyHighlightWord(hiliteAnchorPos, hiliteStartPos, hiliteEndPos, true);
					int copyOfOldHiliteAnchorPos = hiliteAnchorPos;
					hiliteAnchorPos = anchorPos;
					if (anchorPos != -1 &&
						copyOfOldHiliteAnchorPos != anchorPos)
							hiliteAnchorPos += insertedLen;
					// don't have previous anchor pos to insert first one
					if (copyOfOldHiliteAnchorPos == -1 &&
						tagAStartPos != -1)
						tagAStartPos += insertedLen;
					hiliteStartPos = startPos + insertedLen;
					hiliteEndPos = endPos + insertedLen;
				}
				FoundNonMatcher = false;
				adjWordNo = 0; // No left over adjacent-match possibility
			}
		}


		private int ActuallyHighlightWord(int anchorPos, int startPos, int endPos, bool navNextOK)
		{
			// True when the word is not inside a link. The target anchor then goes right at the
			// word, and back/next links are added only in that case.
			bool lastAnchorPos = (anchorPos == -1);
			if (anchorPos == -1)
				anchorPos = startPos;
			int insertedLen = 0;
			if (navigate || highlightedCount == 0) {
				if (highlightedCount > 0) {
					if (lastAnchorPos) {
						int y = highlightedCount - 1;
						string navinnerhtml = AnchorNavPreStart + AnchorName + y + AnchorNavPreEnd + NavBack + AnchorPost;
						int navinnerlen = navinnerhtml.Length;
						// Example: with AnchorName "sswanchor" and highlightedCount 2, this links
						// back to #sswanchor1. The target anchor below goes in at the old start,
						// ahead of this link.
						InsertHTML(startPos, navinnerhtml, navinnerlen);

						startPos += navinnerlen;
						endPos += navinnerlen;
						insertedLen += navinnerlen;
					}
				}
				if (highlightedCount == 0)
					RememberedFirstAnchorName = AnchorName + highlightedCount;
				if (includeFirstAnchor) {
					// Inserted at anchorPos, which is never after startPos, so startPos and endPos
					// both move by its length.
					string hereinnerhtml = AnchorHerePreStart + AnchorName + highlightedCount + AnchorHerePreEnd + AnchorPost;
					int hereinnerlen = hereinnerhtml.Length;
					InsertHTML(anchorPos, hereinnerhtml, hereinnerlen);


					startPos += hereinnerlen;
					endPos += hereinnerlen;
					insertedLen += hereinnerlen;
				}
			}
			InsertHTML(startPos, HilightPre, HilightPreLen);
			endPos += HilightPreLen;
			insertedLen += HilightPreLen;
			// endPos was moved past HilightPre, so the closing tag lands just after the word.
			InsertHTML(endPos, HilightPost, HilightPostLen);
			insertedLen += HilightPostLen;

			if (navigate) {
				if (navNextOK) {
					if (lastAnchorPos) {
						endPos += HilightPostLen;
						// The next highlight's number, e.g. #sswanchor3 after highlight 2.
						int y = highlightedCount + 1;
						string navinnerhtml = AnchorNavPreStart + AnchorName + y + AnchorNavPreEnd + NavNext + AnchorPost;
						int navinnerlen = navinnerhtml.Length;
						InsertHTML(endPos, navinnerhtml, navinnerlen);

						insertedLen += navinnerlen;
					}
				}
			}
			highlightedCount++;
			// The caller adds this to any position it recorded after startPos.
			return insertedLen;
		}

		public void InsertHTML(int pos, string newHtml, int newHtmlLen)
		{
			// Capacity grows to double outLen, or to outLen plus the insert if that is larger.
			if (outLen + newHtmlLen > outMaxLen) {
				outMaxLen = outLen << 1;
				if (outLen + newHtmlLen > outMaxLen)
					outMaxLen = outLen + newHtmlLen;
				htmlOut.EnsureCapacity(outMaxLen);
			}
			htmlOut.Insert(pos, newHtml);
			// Inserts land at or before the next character to be scanned, so outPos must move by
			// the same length to stay on that character.
			outPos += newHtmlLen;
		}
	}
}
