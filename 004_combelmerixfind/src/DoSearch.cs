using System;
using System.IO;
using System.Collections;
using com.belmerix.lang;

namespace com.belmerix.find {

  /**
   * Actually performs the main business of resolving a search string against
   * the word database.
   */

  public partial class DoSearch
  {
	/** The object requesting the search. */
	private Caller caller;

	/** The database being searched. */
	private SearchDb db;

	/** The number of the database being searched. */
	private int dbno;

	/** The words that could not be found, collected by SearchResultsPossible. */
	private ArrayList wordsNotFound;

	/// <summary>
	/// Size of the per-word priority array; a word with more entries than this makes
	/// LookupPriorities fail.
	/// </summary>
	private static int NUM_PRIORITIES = 4;

	internal static int TOTAL_PRIORITIES = 16;

	/** Whether the W.l1 rather than the W.l4 position file is in use. */
	private bool usingPosn1not4 = true;

	/** Whether word counts are being read during this search. */
	private bool gettingWordCounts = false;

	public DoSearch()
	{
	}

	public virtual ArrayList SearchResultsPossible(Caller _caller)
	{
		caller = _caller;
		db = caller.getDb();

		wordsNotFound = new ArrayList(10);
		// The constructor never returns null, so this branch does not run; shortage of memory
		// surfaces as an exception.
		if (wordsNotFound == null) {
			caller.ReportError(com.belmerix.find.Caller_Fields.NO_MEMORY);
			return null;
		}
		// Only checks that every plain word was found in the index; NOT and stopword items always
		// count as possible.
		bool rv = EvaluateExpressionPossibility(caller.getSearchWords());
		if (rv == false) {
			return wordsNotFound;
		}
		return null;
	}

	private bool EvaluateExpressionPossibility(ArrayList expr)
	{
		int numitems = expr.Count;
		if (numitems == 0) {
			return true;
		}
		SearchItem si = (SearchItem)expr[0];
		bool lrv = EvaluateItemPossibility(si);
		// The type bits of operation are the operator joining an item to the next; only OR is OR,
		// anything else is treated as AND here.
		bool dolastsi = (si.operation & SearchItem.OPERATION_TYPE_MASK) == SearchItem.OPERATION_OR;
		for(int i = 1; i < numitems; ++i) {
			si = (SearchItem)expr[i];
			bool rv = EvaluateItemPossibility(si);
			if(dolastsi) {
				// The operator comes from the previous item, so "a OR b c" evaluates as (a OR b)
				// AND c, strictly left to right.
				lrv = lrv || rv;
			}
			else {
				lrv = lrv && rv;
			}
			dolastsi = (si.operation & SearchItem.OPERATION_TYPE_MASK) == SearchItem.OPERATION_OR;
		}
		return lrv;
	}

	private bool EvaluateItemPossibility(SearchItem si)
	{
		bool should_not = (si.operation & SearchItem.OPERATION_NOT) != 0;
		bool lrv;
		if((si.operation & SearchItem.OPERATION_EXPRESSION) != 0) {
			lrv = EvaluateExpressionPossibility(si.expression);
			// A negated expression can always be satisfied, so only its not-found words are
			// collected and the result is ignored.
			if(should_not) return true;
			return lrv;
		}
		if(should_not) {
			return true;
		}
		if((si.operation & SearchItem.OPERATION_STOP_WORD) != 0) {
			return true;
		}
		int nw = si.words.Count;
		if(nw == 0) {
			string txt = si.OriginalText;
			// A field value of -1 means the word is not restricted to a field; otherwise the field
			// name is shown with the word.
			if(si.dbfieldno != - 1) {
				com.belmerix.find.DbField dbfield = (com.belmerix.find.DbField)caller.getDb().fields[si.dbfieldno];
				txt = " [" + dbfield.lcname + ":" + txt + "]";
			}
			wordsNotFound.Add(txt);
			return false;
		}
		return true;
	}

	/** The method where the searching is actually performed. */
	public ArrayList Search(Caller _caller)
	{
		caller = _caller;
		db = caller.getDb();
		dbno = caller.getDbNo();
		ArrayList rv = null;
		gettingWordCounts = caller.ReadWordCounts();
		//
		// If we're actually going to read the complete word position file,
		// open it now. Only open and close it at one remove as it's more
		// efficient.
		//
		// We use the fact that when reading word counts, no sort is done,
		// and we have to read the word position file to get the word count.
		// Otherwise, the word position file is only read when we're doing
		// a focussed search.
		//
		try {
			// Position files are kept open over the whole search only when word counts are read,
			// since every page list then reads positions.
			if(gettingWordCounts) {
				db.Posn1.startUsing();
				db.Posn2.startUsing();
				usingPosn1not4 = true;
			}
			rv = EvaluateExpression(caller.getSearchWords());
			if(rv != null) rv = NormalisePageList(rv);
			if(gettingWordCounts) {
				db.Posn2.stopUsing();
				// ReadPositions may have switched from W.l1 to W.l4, so whichever one is open at
				// the end is the one closed.
				if(usingPosn1not4)
					db.Posn1.stopUsing();
				else
					db.Posn4.stopUsing();
			}
		}
		catch(IOException) {
			rv = null;
		}
		return rv;
	}

	/** Evaluates an expression. */
	private ArrayList EvaluateExpression(ArrayList expr)
	{
		ArrayList rv = new ArrayList(10);
		int numitems = expr.Count;
		if(numitems == 0) {
			return rv;
		}
		SearchItem si = (SearchItem)expr[0];
		int lastop = si.operation & SearchItem.OPERATION_TYPE_MASK;
		// An ADJACENT operator on the first item makes the whole expression a phrase, handled
		// separately.
		if(lastop == SearchItem.OPERATION_ADJACENT && numitems > 1) {
			return EvaluateAdjacentExpression(expr);
		}
		// OPERATION_STOP_WORD marks a stopword item: it adds no pages, and AND or OR with it leave
		// the other side unchanged.
		bool lasttosee = (si.operation & SearchItem.OPERATION_STOP_WORD) != 0;
		bool lastdoit = (si.operation & SearchItem.OPERATION_NOT) != 0;
		if(lasttosee) {
			rv = new ArrayList(10);
		}
		else {
			rv = EvaluateItem(si, false);
		}
		if(rv == null) return null;
		// pagePosInPpl maps page number to row in rv, -1 when absent; the AND and OR operations
		// keep it in step with rv.
		int[] pagePosInPpl = MakePagePos(rv);
		if(pagePosInPpl == null) return null;
		if(lastdoit && !lasttosee) {
			OperationNOT(rv, pagePosInPpl);
		}
		for(int i = 1; i < numitems; ++i) {
			si = (SearchItem)expr[i];
			ArrayList rv2;
			bool thistosee = (si.operation & SearchItem.OPERATION_STOP_WORD) != 0;
			bool thisdoit = (si.operation & SearchItem.OPERATION_NOT) != 0;
			if(thistosee) {
				rv2 = new ArrayList(10);
			}
			else {
				rv2 = EvaluateItem(si, false);
			}
			if(rv2 == null) {
				return null;
			}
			int[] pagePosInPpl2 = MakePagePos(rv2);
			if(pagePosInPpl2 == null) {
				return null;
			}
			if(thisdoit && !thistosee) {
				OperationNOT(rv2, pagePosInPpl2);
			}
			switch(lastop)
			{
				case SearchItem.OPERATION_NONE:
				case SearchItem.OPERATION_AND:
					// No operator means AND too.
					OperationAND(rv, pagePosInPpl, lasttosee, rv2, pagePosInPpl2, thistosee);
					break;
				case SearchItem.OPERATION_OR:
					OperationOR(rv, pagePosInPpl, lasttosee, rv2, pagePosInPpl2, thistosee);
					break;
				case SearchItem.OPERATION_ADJACENT:
					caller.ReportError("Bad SearchItem.OPERATION_ADJACENT");
					return null;
				default:
					caller.ReportError("Unrecognised operation " + lastop);
					return null;
			}
			lastop = si.operation & SearchItem.OPERATION_TYPE_MASK;
			// The combined result stays a stopword only while every item so far has been one.
			lasttosee = lasttosee&&thistosee;
		}
		return rv;
	}

	/** Evaluates a single search item, either a nested expression or a
	 * list of words looked up in the priority list.
	 *
	 * @param si the SearchItem to evaluate
	 * @param dontNormalise should the results not be normalised on exit
	 * @return the page list, or null on failure
	 */
	private ArrayList EvaluateItem(SearchItem si, bool dontNormalise)
	{
		if(caller.isAborting()) {
			return null;
		}
		ArrayList rv = new ArrayList(10);
		if(rv == null) {
			return null;
		}
		if((si.operation & SearchItem.OPERATION_EXPRESSION) != 0) {
			rv = EvaluateExpression(si.expression);
		}
		else {
			if(!LookupPriorities(rv, si)) {
				return null;
			}
			if(!dontNormalise) {
				rv = NormalisePageList(rv);
			}
		}
		return rv;
	}

	/** Looks up the priorities in the priority list, one for each word, and
	 * using these to lookup the page list.
	 *
	 * @param rv An empty ArrayList to accept the PrioritisedPageList objects
	 * @param si the SearchItem to resolve
	 * @return success
	 */
	private bool LookupPriorities(ArrayList rv, SearchItem si)
	{
		try {
			db.PriorityList.startUsing();
			int numsearchwords = si.words.Count;
			//
			// For each word, read the stemmed list of priorities into
			// an array
			// (replicated for each field if priority list was requested)
			//
			for(int i = 0; i < numsearchwords; i++) {
				SearchWord sw = (SearchWord)(si.words[i]);
				int plpptr = sw.priorityNo_plePtr;
				int ip = 0;
				sw.priorityEntries = new int[NUM_PRIORITIES];
				if(sw.priorityEntries == null) {
					return false;
				}
				if(si.dbfieldno == - 1) {
					// Each priority entry is plpsize bytes, so entry 5 with plpsize 3 starts at
					// byte 15.
					int inpos = plpptr*db.plpsize;
					bool terminate = false;
					while(terminate == false) {
						if(ip == NUM_PRIORITIES) {
							db.PriorityList.stopUsing();
							return false;
						}
						db.PriorityList.moveTo(inpos);
						SignedInt sint = new SignedInt(db.plpsize, db.PriorityList);
						sw.priorityEntries[ip++] = sint.value;
						terminate = sint.atend;
						inpos += db.plpsize;
					}
					// A -1 marks the end of the list; when all four slots are filled the loop
					// below stops on the count instead.
					if(ip != NUM_PRIORITIES) {
						sw.priorityEntries[ip] = - 1;
					}
				}
				else {
					// A field search uses the pointer directly, packed as page list pointer
					// shifted left by 2 with priority 0 in the low bits.
					sw.priorityEntries[ip++] = (plpptr << 2);
					sw.priorityEntries[ip] = - 1;
				}
				//
				// Find out if we're aborting, if yes, stop with current results
				//
				if(caller.isAborting()) {
					break;
				}
			}
			db.PriorityList.stopUsing();
			//
			// Now we have all the lists of priorities for each word (not each
			// field)
			//
			for(int i = 0; i < numsearchwords; i++) {
				SearchWord _sw = (SearchWord)(si.words[i]);
				for(int ip = 0; ip < NUM_PRIORITIES; ++ip) {
					int prioritysearched = _sw.priorityEntries[ip];
					if(prioritysearched == - 1) {
						break;
					}
					// Each entry packs the priority in bits 0-1 and the page list pointer above
					// them, for example 13 gives priority 1, pointer 3.
					int priority = prioritysearched&3;
					int PageListPtr = prioritysearched>>2;
					if(!LookupPageList(rv, priority, PageListPtr, _sw.ListMatchCaseFirst)) {
						return false;
					}
				}
			}
		}
		catch(Exception exc) {
			db.PriorityList.stopUsing();
			caller.ReportException(exc);
			return false;
		}
		return true;
	}

	/** Looks up the Page List given the pointer if the PriorityList.
	 *
	 * @param rv The ArrayList to accept PrioritisedPageList objects
	 * @param priority The priority for the page list being read
	 * @param PageListPtr The pointer to the Page List
	 * @param ListMatchCaseFirst If the list contains pages with words that
	 * match the case of the query, only these should be returned
	 */
	private bool LookupPageList(ArrayList rv, int priority, int PageListPtr, bool ListMatchCaseFirst)
	{
		bool end;
		try {
			db.PageList.startUsing();
			db.PageList.moveTo(PageListPtr);
			end = false;
			while(!end) {
				int pageno = db.PageList.ReadUnsignedInt(db.PageNoBytes);
				int pg = db.PageList.readeof();
				// The top bit of the flag byte marks the last page in the list.
				if((pg&128) != 0) {
					end = true;
					pg &= 127;
				}
				sbyte anchorno = (sbyte)(pg&31);
				// Bits 5-6 give the positions file: 0 is W.l1, 1 is W.l2, 3 is W.l4, and 2 leaves
				// pos 0 and pos field 3 meaning no positions.
				int vari = pg>>5;
				int pos = 0;
				switch(vari)
				{
					case 0:
						pos = db.PageList.ReadUnsignedInt(db.posn1size);
						break;
					case 1:
						pos = db.PageList.ReadUnsignedInt(db.posn2size);
						break;
					case 3:
						pos = db.PageList.ReadUnsignedInt(db.posn4size);
						break;
				}
				PrioritisedPageList ppl = new PrioritisedPageList();
				ppl.dbno = dbno;
				// Priority 0 sets bit 3 and priority 3 sets bit 0, so PriorityBits of several
				// words can be OR-ed into one 4-bit mask.
				ppl.PriorityBits = 1 << ((3 - priority));
				ppl.pageno = pageno;
				ppl.pos = (sbyte)(vari + 1);
				ppl.anchorno = anchorno;
				ppl.position = pos;
				ppl.wordcount = 0;
				ppl.ListMatchCaseFirst = ListMatchCaseFirst;
				ppl.displayHTMLwords = null;
				rv.Add(ppl);
				if(gettingWordCounts) {
					ReadPositions(ppl);
				}
				//
				// Find out if we're aborting, if yes, stop with current results
				//
				if(caller.isAborting()) {
					break;
				}
			}
			db.PageList.stopUsing();
		}
		catch(Exception ioe) {
			db.PageList.stopUsing();
			caller.ReportException(ioe);
			return false;
		}
		return true;
	}

	/** Makes an array we can access according to a page number
	 *
	 * @param rv The page list
	 * @return The array
	 */
	private int[] MakePagePos(ArrayList rv)
	{
		// Page numbers must be below PageCount or the index into this array throws.
		int[] rva = new int[db.PageCount];
		if(rva == null) {
			return null;
		}
		for(int i = 0; i < db.PageCount; ++i) {
			rva[i] = - 1;
		}
		for(int n = rv.Count, i = 0; i < n; ++i) {
			PrioritisedPageList ppl = (PrioritisedPageList)rv[i];
			// A page listed twice keeps only the row of its last occurrence.
			rva[ppl.pageno] = i;
		}
		return rva;
	}

	/** Performs the NOT operation on a page list
	 *
	 * @param rv The page list
	 * @param pagePosInPpl Given the page number, determines whether a given
	 * page is on the list, and if so its position in it
	 */
	private void OperationNOT(ArrayList rv, int[] PagePosInPpl)
	{
		//
		// We have to remove all the pages in ppl and add all the pages not
		// in ppl, to ppl.
		//
		rv.Clear();
		// The complement pages get fresh rows, and the map is rewritten in the same pass so it
		// matches the new list.
		int newi = 0;
		for(int i = 0; i < db.PageCount; ++i) {
			if(PagePosInPpl[i] == - 1) {
				PrioritisedPageList ppl = new PrioritisedPageList();
				ppl.dbno = dbno;
				ppl.PriorityBits = 0;
				ppl.pageno = i;
				// pos 3 means no positions list, so phrase matching skips these pages.
				ppl.pos = 3;
				ppl.anchorno = 0;
				ppl.position = 0;
				ppl.ListMatchCaseFirst = false;
				ppl.wordcount = 0;
				ppl.displayHTMLwords = null;
				rv.Add(ppl);
				PagePosInPpl[i] = newi++;
			}
			else {
				PagePosInPpl[i] = - 1;
			}
		}
	}

	/** Performs the AND operation on two page lists
	 *
	 * @param rv1 the first page list
	 * @param pp1 the page positions for the first page list
	 * @param stopword1 whether the first item is a stopword
	 * @param rv2 the second page list
	 * @param pp2 the page positions for the second page list
	 * @param stopword2 whether the second item is a stopword
	 */
	private void OperationAND(ArrayList rv1, int[] pp1, bool stopword1, ArrayList rv2, int[] pp2, bool stopword2)
	{
		if(stopword1 || stopword2) {
			// Two stopwords leave rv1, itself an empty list, unchanged.
			if(stopword1) {
				if(stopword2) {
					return ;
				}
			}
			if(stopword1) {
				int n = rv2.Count;
				rv1.Clear();
				for(int i = 0; i < n; ++i) {
					rv1.Add(rv2[i]);
				}
				// Both maps are PageCount long, so the whole map of the non-stopword side is
				// copied.
				Array.Copy(pp2, 0, pp1, 0, pp2.Length);
			}
			return ;
		}
		for(int n = rv1.Count, i = 0; i < n; ++i) {
			PrioritisedPageList ppl1 = (PrioritisedPageList)rv1[i];
			int row2 = pp2[ppl1.pageno];
			if(row2 == - 1) {
				pp1[ppl1.pageno] = - 1;
				rv1.RemoveAt(i);
				// Stepping back after RemoveAt keeps the next element from being skipped, and rows
				// after it shift down by one.
				--i;
				--n;
			}
			else {
				// Rows are rewritten because earlier removals have shifted them.
				pp1[ppl1.pageno] = i;
				PrioritisedPageList ppl2 = (PrioritisedPageList)rv2[row2];
				if(ppl2.anchorno < ppl1.anchorno) {
					// Keeps the lowest anchor of either side as the page's first anchor.
					ppl1.anchorno = ppl2.anchorno;
				}
				ppl1.PriorityBits |= ppl2.PriorityBits;
				ppl1.wordcount += ppl2.wordcount;
			}
		}
	}

	/** Performs the OR operation on two page lists
	 *
	 * @param rv1 the first page list
	 * @param pp1 the page positions for the first page list
	 * @param stopword1 whether the first item is a stopword
	 * @param rv2 the second page list
	 * @param pp2 the page positions for the second page list
	 * @param stopword2 whether the second item is a stopword
	 */
	private void OperationOR(ArrayList rv1, int[] pp1, bool stopword1, ArrayList rv2, int[] pp2, bool stopword2)
	{
		if(stopword1 || stopword2) {
			if(stopword1) {
				if(stopword2) {
					return ;
				}
			}
			if(stopword1) {
				int n = rv2.Count;
				rv1.Clear();
				for(int i = 0; i < n; ++i) {
					rv1.Add(rv2[i]);
				}
				Array.Copy(pp2, 0, pp1, 0, pp2.Length);
			}
			return ;
		}
		for(int n = rv2.Count, i = 0; i < n; ++i) {
			PrioritisedPageList ppl2 = (PrioritisedPageList)rv2[i];
			int row1 = pp1[ppl2.pageno];
			if(row1 == - 1) {
				// Appended pages take the new last row, so the map stays valid without rebuilding.
				rv1.Add(ppl2);
				pp1[ppl2.pageno] = rv1.Count - 1;
			}
			else {
				PrioritisedPageList ppl1 = (PrioritisedPageList)rv1[row1];
				if(ppl2.anchorno < ppl1.anchorno) {
					ppl1.anchorno = ppl2.anchorno;
				}
				ppl1.PriorityBits |= ppl2.PriorityBits;
				ppl1.wordcount += ppl2.wordcount;
			}
		}
	}

	/** Evaluates an ADJACENT expression. */
	private ArrayList EvaluateAdjacentExpression(ArrayList expr)
	{
		ArrayList itemRvs = new ArrayList(10);
		if(itemRvs == null) {
			return null;
		}
		int numitems = expr.Count;
		SearchItem si = null;
		int firstitem = 0;
		// Leading stopwords take a null slot in itemRvs so slot indexes still equal word distances
		// in the phrase.
		for(; firstitem < numitems; ++firstitem) {
			SearchItem item = (SearchItem)expr[firstitem];
			if((item.operation & SearchItem.OPERATION_STOP_WORD) == 0) {
				si = item;
				break;
			}
			else {
				itemRvs.Add(null);
			}
		}
		if(si == null) {
			return null;
		}
		// Results are left unnormalised so the same page can keep several entries, one per
		// priority, for the position checks.
		ArrayList rv = EvaluateItem(si, true);
		if(rv == null) {
			return null;
		}
		int[] pagePosInPpl = MakePagePos(rv);
		if(pagePosInPpl == null) {
			return null;
		}
		if(rv.Count == 0) {
			return rv;
		}
		itemRvs.Add(rv);
		String LastWord = si.OriginalText;
		for(int i = firstitem + 1; i < numitems; ++i) {
			si = (SearchItem)expr[i];
			// Every item after the first must itself be joined by ADJACENT; a mixed operator fails
			// the whole phrase.
			if((si.operation & SearchItem.OPERATION_TYPE_MASK) != SearchItem.OPERATION_ADJACENT) {
				return null;
			}
			else {
				ArrayList rv2 = null;
				if((si.operation & SearchItem.OPERATION_STOP_WORD) == 0) {
					rv2 = EvaluateItem(si, true);
					if(rv2 == null) {
						return null;
					}
					if(rv2.Count == 0) {
						return rv2;
					}
					// Drops pages of rv2 not in the running intersection; the returned map marks
					// present pages with 0, not a row.
					pagePosInPpl = DoAdjacentAND(pagePosInPpl, rv2);
					// An empty intersection means the phrase cannot occur anywhere, so the search
					// stops early.
					if(rv2.Count == 0) {
						return rv2;
					}
				}
				itemRvs.Add(rv2);
				LastWord += " " + si.OriginalText;
			}
		}
		ArrayList arv = FindContiguousWords(itemRvs);
		if(arv != null && arv.Count == 0) {
			caller.ReportNotFound(caller.Lang(Language.L_FOUND_UNORDERED) + " <B>" + LastWord + "</B>");
		}
		return arv;
	}

	/** Prepares for an AND operation.
	 *
	 * @param oldpp
	 * @param rv
	 * @return a new page position array marking the pages remaining in rv
	 */
	private int[] DoAdjacentAND(int[] oldpp, ArrayList rv)
	{
		int[] newpp = new int[db.PageCount];
		if(newpp == null) {
			return null;
		}
		for(int i = 0; i < db.PageCount; ++i) {
			newpp[i] = - 1;
		}
		for(int n = rv.Count, i = 0; i < n; ++i) {
			PrioritisedPageList ppl = (PrioritisedPageList)rv[i];
			int ipageno = ppl.pageno;
			if(oldpp[ipageno] == - 1) {
				rv.RemoveAt(i);
				--i;
				--n;
			}
			else {
				newpp[ipageno] = 0;
			}
		}
		return newpp;
	}

	/** For this function, itemRvs should just contain the intersection of pages
	 * found so far in the ADJACENT operation, and therefore should be fairly
	 * manageable in size.
	 */
	private ArrayList FindContiguousWords(ArrayList itemRvs)
	{
		ArrayList rv = null;
		try {
			// When word counts are read the position files are already open from Search, and must
			// not be reopened or closed here.
			if(!gettingWordCounts) {
				db.Posn1.startUsing();
				db.Posn2.startUsing();
				usingPosn1not4 = true;
			}
			int i = 0;
			int numitems = itemRvs.Count;
			ArrayList lastWordPplList = null;
			// The scan starts from the last non-stopword, whose positions are compared backwards
			// against the earlier words.
			for(i = numitems - 1; i >= 0; --i) {
				lastWordPplList = (ArrayList)itemRvs[i];
				if(lastWordPplList != null) {
					break;
				}
			}
			if(lastWordPplList == null) {
				return null;
			}
			rv = LookupPositions(itemRvs, lastWordPplList, i);
			if(!gettingWordCounts) {
				db.Posn2.stopUsing();
				if(usingPosn1not4)
					db.Posn1.stopUsing();
				else
					db.Posn4.stopUsing();
			}
		}
		catch(Exception exc) {
			rv = null;
			caller.ReportException(exc);
		}
		return rv;
	}

	/** This function is where most of the time is spent in displaying
	 * the word positions.
	 *
	 * @param itemRvs list of lists of documents in the intersecton of words
	 * @param lastWordPplList the list of documents in the intersection
	 * containing the first word of the ADJACENT pair. At the termination
	 * of the loop rv contains the looked-up values for this word, which we'll
	 * need later in the function.
	 * @param lastWordPplListNo the list number of the last word, and index
	 * into itemRvs
	 * @return rv the list of intersections of documents in which the words are
	 * adjacent.
	 */
	private ArrayList LookupPositions(ArrayList itemRvs, ArrayList lastWordPplList, int lastWordPplListNo)
	{
		int n = lastWordPplList.Count;
		if(n == 0) {
			return null;
		}
		ArrayList rv = new ArrayList(10);
		for(int i = 0; i < n; i++) {
			PrioritisedPageList ppl = (PrioritisedPageList)lastWordPplList[i];
			// Pages without a positions list cannot be checked for adjacency and are dropped.
			if(ppl.pos != 3) {
				int[] positions = ReadPositions(ppl);
				if(LookupContiguousPositions(itemRvs, positions, ppl, lastWordPplListNo)) {
					rv.Add(ppl);
				}
			}
			//
			// Find out if we're aborting, if yes, stop with current results
			//
			if(caller.isAborting()) {
				break;
			}
		}
		return rv;
	}

	private bool LookupContiguousPositions(ArrayList itemRvs, int[] positions, PrioritisedPageList ppl, int lastWordPplListNo)
	{
		int numitems = itemRvs.Count;
		if(numitems == 1) {
			// A single word list is no phrase, so nothing matches.
			return false;
		}
		int[] ThisPositions = positions;
		// 32 lies outside the 5-bit anchor range 0-31, so it means no anchor was found.
		sbyte OldAnchor = 32;
		int pageno = ppl.pageno;
		int priority = ppl.PriorityBits;
		for(int i = lastWordPplListNo - 1; i >= 0; --i) {
			ArrayList thisWordPplList = (ArrayList)itemRvs[i];
			if(thisWordPplList == null) {
				continue;
			}
			// Stopword slots count in the distance, so a stopword between two words requires a gap
			// of two positions.
			int WordDifference = lastWordPplListNo - i;
			int n = thisWordPplList.Count;
			ArrayList proximalPositions = new ArrayList(10);
			for(int j = 0; j < n; j++) {
				PrioritisedPageList pplj = (PrioritisedPageList)thisWordPplList[j];
				if(pplj.pageno == pageno) {
					//
					// If the current page also occurred one below
					// in the list, we need to do further checks
					//
					if(pplj.PriorityBits == priority) {
						//
						// The current page also appears in previous list
						//
						// Read the positions
						//
						// A page entry without a positions list can hold no phrase.
						int[] positionsj = ReadPositions(pplj);
						int[] newPositions = positionsj == null ? null : LookforContiguity(ThisPositions, positionsj, WordDifference);
						if(newPositions != null) {
							proximalPositions.Add(newPositions);
							if(pplj.anchorno < OldAnchor) {
								OldAnchor = pplj.anchorno;
							}
						}
					}
				}
			}
			if(proximalPositions.Count == 0) {
				return false;
			}
			ThisPositions = mergeContiguousPositions(proximalPositions, ThisPositions.Length);
			// Later comparisons measure distance from this word, whose positions now stand for the
			// matches.
			lastWordPplListNo = i;
		}
		//
		// We must set these values, because if we're only counting words, as
		// opposed to finding the positions of those words, then they will not
		// have been set elsewhere
		//
		ppl.wordcount = ThisPositions.Length;
		if(OldAnchor != 32 && OldAnchor < ppl.anchorno) {
			ppl.anchorno = OldAnchor;
		}
		return true;
	}

	/** Given the contiguous positions we've already found, and the positions
	 * of this level of adjacent instances of the word, see if this word is
	 * itself adjacent to the preceding list. If it is, add the position in
	 * this list to the new list, otherwise discard it. The resulting positions
	 * can either be null or of a length less than or equal to the length of
	 * thisPositions.
	 */
	private int[] LookforContiguity(int[] contiguousPositions, int[] thisPositions, int WordDifference)
	{
		int nci = contiguousPositions.Length;
		int ntp = thisPositions.Length;
		if(nci == 0 || ntp == 0) {
			return null;
		}
		int[] newPositions = new int[nci];
		int nnp = 0;
		int jp = 0;
		for(int i = 0; i < nci; ++i) {
			int ncip = contiguousPositions[i];
			bool exhausted = false;
			while(true) {
				// Both lists are assumed ascending, so one forward pass over thisPositions is
				// enough.
				if(jp == ntp) {
					exhausted = true;
					break;
				}
				int tpjp = thisPositions[jp++];
				// A match means this word sits WordDifference positions before the later word, for
				// example 7 against 10 with difference 3.
				if(ncip == tpjp + WordDifference) {
					newPositions[nnp++] = tpjp;
					++jp;
					break;
				}
				if(tpjp >= ncip) {
					break;
				}
			}
			if(exhausted) {
				break;
			}
			// Steps back so the position that ended the inner scan is compared again with the next
			// contiguous position.
			--jp;
		}
		if(nnp == 0) {
			return null;
		}
		if(nnp == nci) {
			return newPositions;
		}
		else {
			int[] newnewPositions = new int[nnp];
			Array.Copy(newPositions, 0, newnewPositions, 0, nnp);
			return newnewPositions;
		}
	}

	/** Reads a position list into an array of integers from a given
	 * PrioritisedPageList object.
	 *
	 * <p>The page list allows access into three files: W.l1, W.l2, and W.l4.
	 * The file to read from can be located based on the value of the pos
	 * field of the ppl, since pos has values 1, 2, or 4, and a
	 * no-positions value of 3.
	 *
	 * @param ppl the object to read
	 */
	private int[] ReadPositions(PrioritisedPageList ppl)
	{
		//
		// Opening rv.Count + 1 files would be too inefficient, we need to check
		// what file type we're reading and only open if (a) it's not open, and
		// (b) it's not the same file type as we're accessing now.
		//
		if(ppl.pos == 1 && !usingPosn1not4) {
			db.Posn4.stopUsing();
			db.Posn1.startUsing();
			usingPosn1not4 = true;
		}
		if(ppl.pos == 4 && usingPosn1not4) {
			db.Posn1.stopUsing();
			db.Posn4.startUsing();
			usingPosn1not4 = false;
		}
		switch(ppl.pos)
		{
			case 1:
				db.Posn1.moveTo(ppl.position);
				break;
			case 2:
				// W.l2 entries are 2 bytes, so position 6 is byte 12; W.l4 entries are 4 bytes, so
				// position 6 is byte 24.
				db.Posn2.moveTo(ppl.position<<1);
				break;
			case 4:
				db.Posn4.moveTo(ppl.position<<2);
				break;
			default:
				return null;
		}
		int nrpos = 10;
		int[] rvpos = new int[nrpos];
		//
		// Count of number of positions in rvpos
		//
		int nrv = 0;
		bool atendpos = false;
		while(!atendpos) {
			SignedInt si;
			switch(ppl.pos)
			{
				case 1:
					si = new SignedInt(1, db.Posn1);
					break;
				case 2:
					si = new SignedInt(2, db.Posn2);
					break;
				case 4:
					si = new SignedInt(4, db.Posn4);
					break;
				default:
					return null;
			}
			atendpos = si.atend;
			if(nrv >= nrpos) {
				// Doubling the capacity keeps the copying linear, for example 10, 20, 40 slots.
				int nnrpos = nrpos<<1;
				int[] nrvpos = new int[nnrpos];
				Array.Copy(rvpos, 0, nrvpos, 0, nrpos);
				nrpos = nnrpos;
				rvpos = nrvpos;
			}
			rvpos[nrv++] = si.value;
		}
		//
		// Save this count so we don't have to keep recomputing it
		//
		ppl.wordcount = nrv;
		// The array is trimmed to an exact length because callers use Length as the position
		// count.
		if(nrv == nrpos) {
			return rvpos;
		}
		int[] newrvpos = new int[nrv];
		Array.Copy(rvpos, 0, newrvpos, 0, nrv);
		return newrvpos;
	}
  }
}
