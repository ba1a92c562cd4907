using System;
using System.IO;	/* for EndOfStreamException etc */
using System.Collections;
using com.belmerix.lang;
using System.Text;	/* For StringBuilder */

namespace com.belmerix.find
{

	/// <summary>
	/// Builds the search item tree for one query: each expression is an ArrayList of SearchItem,
	/// and brackets or phrases nest as child items whose expression list holds the inner words.
	/// </summary>
	public class BuildSearchWords
	{
		private Caller caller = null;
		private SearchDb db = null;
		private ArrayList currentExpression;
		private int currentDbFieldNo;
		private StringBuilder currentWord;
		private bool inDquotes;
		private bool inSoftDquotes;
		private bool inSquotes;
		private bool nextIsNOT;
		private SearchItem lastSearchItem = null;
		private ArrayList parents;

		private string ANDupper = "AND";
		private string ANDlower = "and";
		private string ORupper = "OR";
		private string ORlower = "or";
		private string NOTupper = "NOT";
		private string NOTlower = "not";

		/// <summary>
		/// Operator words come from the user's language and fall back to English when the text is
		/// missing. Matching uses the lower-case forms, and error messages use the text as given.
		/// </summary>
		private void StoreOperatorNames(com.belmerix.lang.Language language)
		{
			String s;
			s = language.Lang(Language.L_AND);
			if(s == null) s = "AND";
			ANDupper=s;
			ANDlower=CharSet.ToUnicodeLowerCase(s);
			s = language.Lang(Language.L_OR);
			if(s == null) s = "OR";
			ORupper=s;
			ORlower=CharSet.ToUnicodeLowerCase(s);
			s = language.Lang(Language.L_NOT);
			if(s == null) s = "NOT";
			NOTupper=s;
			NOTlower=CharSet.ToUnicodeLowerCase(s);
		}

		public bool BasicCheck(Caller caller, char[] SearchText, int SearchTextLen,
			ArrayList SearchFields) {
			int i;
			if(!BasicCheck(caller, SearchText, SearchTextLen)) return(false);
			if((SearchFields == null)) return true;	/* No search fields */
			int num = SearchFields.Count;
			for(i = 0; i < num; i++) {	/* For each search field */
				SearchField sf = (SearchField)SearchFields[i];
				if(!BasicCheck(caller, sf.SearchText, sf.SearchTextLen)) return false;
			}
			return(true);
		}

		/// <summary>
		/// Checks quotes and brackets before any parsing, so that doBuildSearchWords can assume
		/// balanced input.
		/// </summary>
		public bool BasicCheck(Caller caller, char[] SearchText, int SearchTextLen) {
			int i;
			SearchDb db = caller.getDb();
			int dquotes=0, brackets=0;
			for(i=0; i<SearchTextLen; i++) {
				char c = SearchText[i];
				if(c == '\"')
					dquotes++;
				else if(c == '(')
					brackets++;
				else if(c == ')') {
					// A closing bracket with no opening one drops the count to -100, so it stays
					// non-zero unless about a hundred more opening brackets follow.
					if((brackets = brackets-1) < 0)
						brackets = -100;
				}
			}
			if(((dquotes % 2)) == 1) {
				caller.ReportError(Language.L_2DQ_NEEDED);	/* Odd number of double quotes */
				return false;
			}
			if(brackets != 0) {
				caller.ReportError(Language.L_MISMATCHED_PARENTHESES);	/* Brackets do not match */
				return false;
			}
			// Phrase searches need word positions, so any double quote is refused when the
			// database has none.
			if(db != null && dquotes>0 && !db.databaseHasPositions) {
				caller.ReportError(Language.L_NO_CONTIG);	/* No word positions in database */
				return false;
			}
			return(true);
		}

		/* Called when SearchTextLen>0 */
		public void buildSearchWords(Caller _caller, char[] SearchText,
			int SearchTextLen, com.belmerix.lang.Language language) {
			buildSearchWords(_caller, SearchText, SearchTextLen, language, null);
		}

		public void buildSearchWords(Caller _caller, char[] SearchText,
			int SearchTextLen, com.belmerix.lang.Language language, ArrayList SearchFields) {
			int i;
			caller = _caller;
			db = caller.getDb();
			StoreOperatorNames(language);
			currentExpression = new ArrayList(10);
			// Every word, phrase and bracket built from here on lands below this top-level list,
			// which the caller already holds.
			if(currentExpression == null) return;
			caller.setSearchWords(currentExpression);
			// -1 means any field; FindDbFieldNo and LookupWords use the same value.
			currentDbFieldNo = -1;	/* Any field */
			doBuildSearchWords(SearchText, SearchTextLen);
			if(caller.ErrorReported()) return; /* Errors found - no point in searching */
			if(SearchFields == null) return;	/* No search fields */
			int numSearchFields = SearchFields.Count;
			for(i = 0; i < numSearchFields; i++) {	/* For each search field */
				SearchField sf = (SearchField)SearchFields[i];
				currentDbFieldNo = FindDbFieldNo(sf);
				if(currentDbFieldNo == -1) {		/* Field name does not match */
					// An unknown field whose search is "*" is just skipped. Any other unknown
					// field empties the whole query, so nothing is searched.
					if(sf.Search != "*") {
						currentExpression.Clear();	/* If only this search item specified */
						return;					/* don't search */
					}
				} else {
					doBuildSearchWords(sf.SearchText, sf.SearchTextLen);
					if(caller.ErrorReported()) return; /* Errors found - no point in searching */
				}
			}
		}
		
		/// <summary>
		/// The early break assumes db.fields is sorted by lcname in ascending order. A field past
		/// the first larger name is never found.
		/// </summary>
		private int FindDbFieldNo(SearchField sfield) {
			int i, num;
			DbField dbfield;
			int dif;
			if(db == null || db.fields == null) return -1;
			num = db.fields.Count;
			for(i = 0; i < num; i++) {
				dbfield = (DbField)db.fields[i];
				dif = sfield.lcname.CompareTo(dbfield.lcname);
				if(dif == 0) return i;
				if(dif < 0) break;
			}
			return -1;
		}

		public void doBuildSearchWords(char[] SearchText,
			int SearchTextLen) {

			int i;
			// State is reset for each text, so the main text and each field text are parsed on
			// their own but append to the same top-level list.
			currentWord = new StringBuilder(SearchTextLen);
			if(currentWord == null) return;
			currentWord.Length = 0;
			parents = new ArrayList(10);
			if(parents == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			inDquotes = false;
			inSoftDquotes = false;
			inSquotes = false;
			nextIsNOT = false;
			lastSearchItem = null;
			// Characters are mapped in place, which changes the caller's array.
			for(i=0; i<SearchTextLen; i++)
				SearchText[i] = CharSet.MapUnicodeChar(SearchText[i]);
			for(i=0; i<SearchTextLen; i++) {	/* For each character in the search specification */
				/* Check for a user abort once per character*/
				if(caller.isAborting()) {
					return;
				}
				char SearchChar;
				SearchChar = SearchText[i];
				if(SearchChar == '\"') {
					/* We have found a Double Quote mark - toggle the state */
					StoreSearchWord();
					// A double quote first closes any soft phrase; only when none is open does it
					// toggle a real phrase.
					if(inSoftDquotes) {
						inSoftDquotes = false;
					} else {
						inDquotes = !inDquotes;
						if(inDquotes)
							StartExpression();
						else {
							if(lastSearchItem != null)
								lastSearchItem.lastword = true;
							StopExpression();
						}
					}
					continue;
				} else if(SearchChar == '\'') {
					/* We have found a Single Quote (or Apostrophe) - toggle the quote state */
					bool atEnd = (i == SearchTextLen-1) ? true : false;
					bool emptyWord = (currentWord.Length == 0) ? true : false;
					bool nonEmptyWord = !emptyWord;
					// An opening quote with no closing quote later in the text counts as an
					// apostrophe, so inSquotes is not set.
					if(emptyWord && !atEnd && Array.IndexOf(SearchText, '\'', i+1) == -1) {
						/* Hack - quotes are empty, and there is no closing quote, assume this is an apostrophe */
						emptyWord = false;
					}
					bool apostrophe = false;
					// A quote inside a word, such as the one in "don't", splits it into a soft
					// phrase of two words instead of ending case-sensitive mode.
					if(nonEmptyWord && !atEnd && CharSet.IsUnicodeSpace(SearchText[i+1]) == false) {
						/* Non-space after word, this is an apostrophe */
						apostrophe = true;
						nonEmptyWord = false;
					}
					if(emptyWord) inSquotes = true;
					if(apostrophe && !inDquotes) {
						inDquotes = true;
						inSoftDquotes = true;
						StartExpression();
					}
					StoreSearchWord();
					if(nonEmptyWord) {
						inSquotes = false;
					}
					continue;
				}
				else if(SearchChar == '(') {
					// A bracket cannot nest inside a phrase, because the phrase's StopExpression
					// would then close the bracket's list.
					if(inDquotes) {
						caller.ReportError(Language.L_BAD_BRACKETS);	/* Bracket inside quotes */
						return;
					}
					StoreSearchWord();
					StartExpression();
				} else if(SearchChar == ')') {
					StoreSearchWord();
					StopExpression();
				} else if(CharSet.IsUnicodeSpace(SearchChar) &&
					SearchChar != '*' && SearchChar != '?') {
					StoreSearchWord();
					if(inSoftDquotes) {
						inSoftDquotes = false;
						inDquotes = false;
						if(lastSearchItem != null)
							lastSearchItem.lastword = true;
						StopExpression();
					}
				} else if(CharSet.IsUnicodeSeparator(SearchChar) && SearchChar != '*' &&
					SearchChar != '?') {
					if(inDquotes == false) {
						inDquotes = true;
						inSoftDquotes = true;
						StartExpression();
					}
					StoreSearchWord();
				} else if(!CharSet.IsUnicodeCharLatin(SearchChar)) {
					/* Non-Latin character is always treated like a separator */
					StoreSearchWord();
				if(inDquotes == false) {
					inDquotes = true;
					inSoftDquotes = true;
					StartExpression();
				}
				currentWord.Append(SearchChar);
				StoreSearchWord();
				} else {
					currentWord.Append(SearchChar);
				}
			} /* Next character in search specification */
			/* The string has finished - store the last word */
			StoreSearchWord();
			/* Check that the string does not end with NOT */
			if(nextIsNOT) {
				caller.ReportError(NOTupper+caller.Lang(Language.L_INCORRECT_PLACE));
				return;
			}
			// A soft phrase still open at the end of the text is closed here; a real phrase cannot
			// be, since BasicCheck requires even quotes.
			if(inSoftDquotes) {
				if(lastSearchItem != null)
					lastSearchItem.lastword = true;
				StopExpression();
			}
		}	/* End of doBuildSearchWords() */

		private void StartExpression()
		{
			SearchItem si;
			// A null word marks the item as an expression; OPERATION_EXPRESSION flags it, and
			// OPERATION_NOT carries a pending NOT onto the whole group.
			si = new SearchItem(null, currentDbFieldNo);
			/* NULL means Search item is an expression */
			if(si == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			si.expression = new ArrayList(10);
			if(si.expression == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			si.operation = SearchItem.OPERATION_EXPRESSION;
			if(nextIsNOT) {
				si.operation |= SearchItem.OPERATION_NOT;
			}
			currentExpression.Add(si);
			// The parent list is pushed before descending; StopExpression pops it.
			parents.Add(currentExpression);
			currentExpression = si.expression;
			lastSearchItem = null;
			nextIsNOT = false;
		}

		private void StopExpression()
		{
			if(nextIsNOT) {
				caller.ReportError(NOTupper+caller.Lang(Language.L_INCORRECT_PLACE));
				return;
			}
			ArrayList childExpression = currentExpression;
			currentExpression = (ArrayList)parents[parents.Count-1];
			bool allowRemoval = false;
			// A group holding only one stop word passes OPERATION_STOP_WORD up to its own item in
			// the parent list.
			if(childExpression.Count == 1 &&
				(lastSearchItem.operation & SearchItem.OPERATION_STOP_WORD) != 0) {
				allowRemoval = true;
			}
			parents.Remove(currentExpression);
			int numItems = currentExpression.Count;
			// With no last item the group is empty, so its expression item is dropped from the
			// parent.
			if(lastSearchItem == null) {	/* Empty expression ? */
				currentExpression.RemoveAt(--numItems);
			}
			lastSearchItem = null;
			if(numItems > 0) {
				lastSearchItem = (SearchItem)currentExpression[currentExpression.Count-1];
				if(allowRemoval)
					lastSearchItem.operation |= SearchItem.OPERATION_STOP_WORD;
			}
		}

		private void StoreSearchWord() { /* Store Current Word in expression list */
			// A leading Arabic article of two characters is stripped before the word is stored.
			if(com.belmerix.lang.Language.StartsWithArabicThe(currentWord)) {
				currentWord.Remove(0, 2);
			}
			if(currentWord.Length == 0) return;		/* Empty word - nothing to do */
			string currentWordString = currentWord.ToString();
			string currentWordLC = CharSet.ToUnicodeLowerCase(currentWordString);
			if(inSoftDquotes) {
				// In a soft phrase an operator word closes the phrase, so it is then handled as a
				// normal operator below.
				if(currentWordLC.Equals(ANDlower) ||
					currentWordLC.Equals(ORlower) ||
					currentWordLC.Equals(NOTlower)) {
					inSoftDquotes = false;
					inDquotes = false;
					if(lastSearchItem != null)
						lastSearchItem.lastword = true;
					StopExpression();
				}
			}
			if(inDquotes == false) {
				if(currentWordLC.Equals(ANDlower)) {
					// AND and OR need a preceding item that has no connector yet; the type bits
					// hold the connector, and OPERATION_ADJACENT marks a phrase link.
					if(lastSearchItem == null ||
						(lastSearchItem.operation & SearchItem.OPERATION_TYPE_MASK) != 0) {
						caller.ReportError(ANDupper+caller.Lang(Language.L_INCORRECT_PLACE));
						currentWord.Length = 0;
						return;
					}
					if(nextIsNOT) {
						caller.ReportError(NOTupper+caller.Lang(Language.L_INCORRECT_PLACE));
						currentWord.Length = 0;
						return;
					}
					// The mask keeps the modifier bits and replaces only the connector.
					lastSearchItem.operation = (lastSearchItem.operation & SearchItem.OPERATION_MODIFIER_MASK)
							+ SearchItem.OPERATION_AND;
					currentWord.Length = 0;
					return;
				} else if(currentWordLC.Equals(ORlower)) {
					if(lastSearchItem == null ||
						(lastSearchItem.operation & SearchItem.OPERATION_TYPE_MASK) != 0) {
						caller.ReportError(ORupper+caller.Lang(Language.L_INCORRECT_PLACE));
						currentWord.Length = 0;
						return;
					}
					if(nextIsNOT) {
						caller.ReportError(NOTupper+caller.Lang(Language.L_INCORRECT_PLACE));
						currentWord.Length = 0;
						return;
					}
					lastSearchItem.operation = (lastSearchItem.operation & SearchItem.OPERATION_MODIFIER_MASK)
							+ SearchItem.OPERATION_OR;
					currentWord.Length = 0;
					return;
				} else if(currentWordLC.Equals(NOTlower)) {
					/* Toggle, so that a double NOT NOT cancels out */
					nextIsNOT = !nextIsNOT;
					currentWord.Length = 0;
					return;
				}
			}
			// Stop words are still stored as items, with OPERATION_STOP_WORD set, but are never
			// looked up.
			bool inStopWordList = false;
			if(db != null && db.StopWords != null && db.StopWords.ContainsKey(currentWordLC)) {
				inStopWordList = true;
				caller.ReportStopWord(currentWordString);
			}
			/* Check for wildcards in quotes */
			if(inSquotes) {
				if(currentWordString.IndexOf('*') != -1 ||
					currentWordString.IndexOf('?') != -1) {
					caller.ReportError(Language.L_BAD_WILD);	/* Wildcard inside quotes */
					return;
				}
			}
			// "*" on its own inside a soft phrase ends that phrase and clears the connectors it
			// had set.
			if(inDquotes && currentWordString.Equals("*")) {
				if(!inSoftDquotes) {
					caller.ReportError(Language.L_BAD_ASTERISK_DQ);	/* Wildcard on its own */
					return;
				}
				inSoftDquotes = false;
				inDquotes = false;
				for(int i = 0, max = currentExpression.Count; i < max; i++)
				{
					((SearchItem)currentExpression[i]).operation &= SearchItem.OPERATION_MODIFIER_MASK;	/* Delete any leading AND etc */
				}
				StopExpression();
			}
			SearchItem newSi = new SearchItem(currentWordString, currentDbFieldNo);
			if(newSi == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			newSi.words = new ArrayList(10);
			if(newSi.words == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			newSi.matchCase = inSquotes;
			// wordno counts positions within the current list, starting from 0 after each
			// StartExpression or StopExpression reset.
			newSi.wordno = (lastSearchItem == null) ? 0 : lastSearchItem.wordno+1;
			newSi.lastword = false;
			newSi.parentexpr = currentExpression;
			newSi.ListMatchCaseFirst = false;
			newSi.operation = inStopWordList ? SearchItem.OPERATION_STOP_WORD : SearchItem.OPERATION_NONE;
			// Both type bits together mark a word inside a phrase.
			if(inDquotes) newSi.operation |= SearchItem.OPERATION_ADJACENT;
			if(nextIsNOT) newSi.operation |= SearchItem.OPERATION_NOT;
			SearchWord sw = new SearchWord(currentWordString);
			if(sw == null) {
				caller.ReportError(Caller_Fields.NO_MEMORY);
				return;
			}
			newSi.words.Add(sw);
			bool wordFound = false;
			if(!inSquotes) {
				if(currentWordString.Equals("*")) {
					newSi.words.Clear();
					// A bare "*" matches all words: the word list is emptied and the NOT bit is
					// flipped.
					newSi.operation ^= SearchItem.OPERATION_NOT;	/* Change to positive: all words */
					wordFound = true;
				} else {
					wordFound = AddWildCardsStemsAndSynonyms(newSi, currentWordString);
				}
			}
			if(!wordFound && !inStopWordList) {
				LookupWords(newSi, inSquotes);
			}
			currentExpression.Add(newSi);
			lastSearchItem = newSi;
			currentWord.Length = 0;
			nextIsNOT = false;
		}

		private bool AddWildCardsStemsAndSynonyms(SearchItem si, String cw)
		{
			if(cw.IndexOf('?') != -1 || cw.IndexOf('*') != -1) {
				WildCardSearch(si.words, cw);
				return(true);	/* No more processing please */
			}
			// A word with capitals has exact-case matches listed first; see addSearchWord.
			si.ListMatchCaseFirst = CharSet.WordHasSomeCapitals(cw);
			// A single non-Latin character skips the stemming and synonym rules.
			bool ignore = ((cw.Length == 1) && !CharSet.IsUnicodeCharLatin(cw[0]));
			if(!ignore) {
				RuleSet ruleset = caller.getRuleSet();
				if(ruleset != null) {
					ruleset.ProcessRulesForSearchItem(si, cw);
				}
			}
			return(false)	/* Word not found as yet */;
		}

		internal ArrayList outWords = null;
		internal int MatchCaseInsertPos = 0;
		internal bool AnyCaseMatchersFound = false;

		/* Looks up each of the search item's words in the database and
		   replaces the search item's word list with the words found */
		private void LookupWords(SearchItem si, bool matchCase)
		{
			int numWords;
			numWords = si.words.Count;
			// outWords, MatchCaseInsertPos and AnyCaseMatchersFound are fields so that
			// addSearchWord can fill them during one LookupWords call.
			outWords = new ArrayList(10);
			if(outWords == null) return;
			MatchCaseInsertPos = 0;
			AnyCaseMatchersFound = false;
			try {
				for(int i=0; i < numWords; i++) {
					if(caller.isAborting()) break;
					SearchWord _entry = (SearchWord)si.words[i];
					string word = _entry.word;
					string lcword = CharSet.ToUnicodeLowerCase(word);
					if(si.dbfieldno != -1) {
						LookupFieldWord(si, word, lcword, matchCase);
					} else {
						LookupDbWord(si, word, lcword, matchCase);
					}
				}	/* Next search word */
			} catch(Exception ee) {
				caller.ReportException(ee);
			}
			si.words = outWords;
			if(!AnyCaseMatchersFound) si.ListMatchCaseFirst = false;
		}	/* End of LookupWords() */

		private void LookupFieldWord(SearchItem si, string word, string lcword, bool matchCase) {
			DbField field = (DbField)db.fields[si.dbfieldno];
			VirtualDbFile f = db.FieldsWordListFile;
			f.moveTo(field.fwlptr);
			// The field word list is read in sorted order from the field's offset. It ends at an
			// empty string or at the first word that sorts after the search word.
			for(;;) {
				string testword;
				testword = f.ReadString(false);	/* First the field name */
				if(testword.Length == 0) break;	/* Field not found */
				int priorityno = f.ReadDword();
				String OldCapitalised = word;
				String lctestword = CharSet.ToUnicodeLowerCase(testword);
				int cmp = lcword.CompareTo(lctestword);
				if(cmp == 0) {
					bool foundmatch = true;
					if(matchCase == true && OldCapitalised.Equals(testword) == false) foundmatch = false;
					if(foundmatch) {
						addSearchWord(testword, priorityno, si, word);
						if(matchCase==true) break;
					}
				}
				if(cmp < 0) break;
			}
		}

		private void LookupDbWord(SearchItem si, string word, string lcword, bool matchCase) {
			if(db == null) {
				addSearchWord(word, 0, si, word);
				return;
			}
			// The hash table uses open addressing with linear probing. A zero slot ends the chain,
			// and probing wraps to slot 0 at the end.
			int idx = SearchDb.stringHashCode(lcword) % db.hashtableentries;
			int i = 0;
			bool foundmatch = false;	/* used when matchCase==true */
			for(;;) {
				int hashtableval;
				if(db.WordHashTableIsShort)
					hashtableval = db.ShortWordHashTable[idx];
				else
					hashtableval = db.IntWordHashTable[idx];
				if(hashtableval == 0) return;	/* No more records */
				int testptr = hashtableval;
				/* Found an index record - check it out */
				db.WordList.moveTo(testptr);
				SignedInt szc = new SignedInt(db.prionosize, db.WordList);
				int priorityno = szc.value;
				bool atend = szc.atend;
				string testword = db.WordList.ReadString();
				if(CharSet.ToUnicodeLowerCase(testword).Equals(lcword)) {
					foundmatch = true;
					if(matchCase && !testword.Equals(word)) foundmatch = false;
					if(foundmatch)
						addSearchWord(testword, priorityno, si, word);
					/* If matching case and we've found a match, we can stop now */
					if(matchCase && foundmatch) return;
					/* Otherwise look at the following words with different capitalisation */
					while(!atend) {
						szc = new SignedInt(db.prionosize, db.WordList);
						priorityno = szc.value;
						atend = szc.atend;
						testword = db.WordList.ReadString();
						if(matchCase && testword.Equals(word)) foundmatch = true;
						if(foundmatch) {
							addSearchWord(testword, priorityno, si, word);
							if(matchCase) return;
						}
					}
					return;
				}
				if(++idx == db.hashtableentries) idx = 0;	/* Hash entry found - try next one */
				i++;
			}	/* end of hash chain reading loop */
		}	/* End of LookupDbWord() */

		private void addSearchWord(String foundword, int PriorityNo, SearchItem si, String word)
		{
			SearchWord _new = new SearchWord(foundword, PriorityNo);
			if(_new == null) return;
			// Exact-case matches are inserted in order at the front, and other matches are added
			// after them. With results "Word", "word", "WORD" searched as "Word", "Word" comes
			// first.
			if(si.ListMatchCaseFirst && foundword.Equals(word)) {
				outWords.Insert(MatchCaseInsertPos++, _new);
				_new.ListMatchCaseFirst = true;
				AnyCaseMatchersFound = true;
			} else {
				outWords.Add(_new);
			}
			return;
		}

		private void WildCardSearch(ArrayList words, String wildtext)
		{
			int pos;
			words.Clear();
			while(true) {
				// Runs of asterisks collapse to one, so "a***b" becomes "a*b" and the matcher does
				// not repeat work.
				pos = wildtext.IndexOf("**");
				if(pos == -1) break;
				wildtext = wildtext.Substring(0, pos) + wildtext.Substring(pos+1);
			}
			wildtext = CharSet.ToUnicodeLowerCase(wildtext);
			ArrayList SearchItems = GetWildSearchItems(wildtext);
			int numSearchItems = SearchItems.Count;
			WildSearchItem First = (WildSearchItem)SearchItems[0];
			WildSearchItem Last = (WildSearchItem)SearchItems[numSearchItems-1];
			try {
				// This scans the whole word list from offset 1 until the stream ends;
				// EndOfStreamException is the normal exit.
				db.WordList.moveTo(1);
				for(;;) {
					if(caller.isAborting())
						break;
					SignedInt szc = new SignedInt(db.prionosize, db.WordList);
					int priorityno = szc.value;
					string testword = db.WordList.ReadString();
					if(WildCardMatch(CharSet.ToUnicodeLowerCase(testword), SearchItems, First, Last)) {
						SearchWord _new = new SearchWord(testword, priorityno);
						if(_new == null) {
							caller.ReportError(Caller_Fields.NO_MEMORY);
							return;
						}
						words.Add(_new);
					}
				}
			} catch(EndOfStreamException) {
			} catch(Exception ee) {
				caller.ReportException(ee);
			}
			SearchItems.Clear();
			SearchItems = null;
		}

		private bool WildCardMatch(string testwordLC, ArrayList SearchItems,
			WildSearchItem First, WildSearchItem Last) {
			int len = testwordLC.Length;
			int numSearchItems = SearchItems.Count;
			/* Check trivial or short cases */
			bool firstIsString = (First.str != null) ? true : false;
			bool lastIsString = ((WildSearchItem)SearchItems[numSearchItems-1]).str != null ? true : false;
			if(numSearchItems == 1) {
				// Trivial - only one search item
				if(First.asterisk) return true;	/* Eg Wordtext = * */
				if(len == 1) return true;	/* Eg Wordtext = a (matches word '?') */
				return false;			/* Eg: XXXX = ? */
			}
			/* Check Normal cases */
			int i = 0;
			int j = numSearchItems-1;
			// The fixed prefix and suffix are removed first. For "ab*c" against "abxc", the text
			// "x" is left for the single "*" item, which matches.
			if(firstIsString) {
				if(!testwordLC.StartsWith(First.str)) return false;
				testwordLC = testwordLC.Substring(First.strlen);
				len -= First.strlen;
				i++;
			}
			if(lastIsString) {
				if(!testwordLC.EndsWith(Last.str)) return false;
				testwordLC = testwordLC.Substring(0, len-Last.strlen);
				len -= Last.strlen;
				j--;
			}
			if(i == j) {
				WildSearchItem wsi = (WildSearchItem)SearchItems[i];
				if(wsi.asterisk) return true;	/* Eg XXXXXXX'*'    */
				if(len == 1) return true;	/* Eg XXXXXXX'?' = a only char left*/
				return false;		/* Eg XXX'?' - more than one char left */
			}
			return SearchItemMatch(testwordLC, SearchItems, i, j);
		}

		private bool SearchItemMatch(string test, ArrayList SearchItems,
			int FirstSearchItem, int LastSearchItem)
		{
			if(FirstSearchItem > LastSearchItem) return true;
			WildSearchItem wsi = (WildSearchItem)SearchItems[FirstSearchItem];
			if(wsi.str != null) {
				if(!test.StartsWith(wsi.str)) return false;
				test = test.Substring(wsi.strlen);
				return SearchItemMatch(test, SearchItems, FirstSearchItem+1, LastSearchItem);
			}
			int lentest = test.Length;
			if(wsi.asterisk) {
				if(FirstSearchItem == LastSearchItem) return true;	/* End of search string */
				if(SearchItemMatch(test, SearchItems, FirstSearchItem+1, LastSearchItem)) return true;
				// The asterisk takes 0 to lentest-1 characters, and then the remaining items must
				// match the rest.
				for(int i=1; i<lentest; i++) {
					string newtest = test.Substring(i);
					if(SearchItemMatch(newtest, SearchItems, FirstSearchItem+1, LastSearchItem))
						return true;
				}
				return false;
			}
			if(wsi.onechar) {
				if(lentest == 0) return false;
				test = test.Substring(1);
				if(FirstSearchItem == LastSearchItem) {	/* End of search string */
					if(lentest != 1) return false;	/* But more characters in test? */
					return true;	/* End of search string */
				}
				return SearchItemMatch(test, SearchItems, FirstSearchItem+1, LastSearchItem);
			}
			return false;	/* Not asterisk or ? !!! */
		}

		/// <summary>
		/// Splits a pattern into literal, "*" and "?" items. For example, "ab?c*" gives "ab", ?,
		/// "c", *.
		/// </summary>
		private ArrayList GetWildSearchItems(string wildtext) {
			int i;
			ArrayList SearchItems = new ArrayList(10);
			int len = wildtext.Length;
			string word = null;
			for(i=0; i<len; i++) {
				char c = wildtext[i];
				bool IsWild = ((c == '*') ? true : false);
				bool oneChar = ((c == '?') ? true : false);
				if(IsWild || oneChar) {
					if(word != null) {
						WildSearchItem wsi1 = new WildSearchItem(false, false, word);
						SearchItems.Add(wsi1);
						word = null;
					}
				}
				if(IsWild) {
					WildSearchItem wsi2 = new WildSearchItem(true, false, null);
					SearchItems.Add(wsi2);
				} else if(oneChar) {
					WildSearchItem wsi2 = new WildSearchItem(false, true, null);
					SearchItems.Add(wsi2);
				} else {
					if(word == null) word = "";
					word = word + c;
				}
			}
			if(word != null) {
				WildSearchItem wsi3 = new WildSearchItem(false, false, word);
				SearchItems.Add(wsi3);
			}
			return SearchItems;
		}
	}
}
