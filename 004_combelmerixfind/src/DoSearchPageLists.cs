using System;
using System.Collections;
using System.Collections.Generic;

namespace com.belmerix.find {

  public partial class DoSearch
  {
	/** Merges the rows of each page into one, as MakePagePos and the AND and OR operations
	 * expect: the priority bits are OR-ed, the word counts added and the lowest anchor kept.
	 * Unless word counts are being read, the pages are then ordered with those whose words
	 * match the case of the query first, and within them by priority, highest first.
	 *
	 * @param rv the page list, in which a page may appear more than once
	 * @return the page list with one row per page
	 */
	private ArrayList NormalisePageList(ArrayList rv)
	{
		int[] rowOfPage = MakePagePos(new ArrayList(0));
		ArrayList merged = new ArrayList(rv.Count);
		foreach(PrioritisedPageList ppl in rv) {
			int row = rowOfPage[ppl.pageno];
			if(row == - 1) {
				rowOfPage[ppl.pageno] = merged.Count;
				merged.Add(ppl);
				continue;
			}
			PrioritisedPageList first = (PrioritisedPageList)merged[row];
			if(ppl.anchorno < first.anchorno) {
				first.anchorno = ppl.anchorno;
			}
			first.PriorityBits |= ppl.PriorityBits;
			first.wordcount += ppl.wordcount;
			first.ListMatchCaseFirst |= ppl.ListMatchCaseFirst;
		}
		if(gettingWordCounts) {
			return merged;
		}
		// A bucket sort on the 4-bit priority, with the case matches in the upper half, keeps
		// pages of equal rank in the order they were found.
		ArrayList sorted = new ArrayList(merged.Count);
		for(int rank = 2*TOTAL_PRIORITIES - 1; rank >= 0; --rank) {
			foreach(PrioritisedPageList ppl in merged) {
				if((ppl.ListMatchCaseFirst ? TOTAL_PRIORITIES : 0) + ppl.PriorityBits == rank) {
					sorted.Add(ppl);
				}
			}
		}
		return sorted;
	}

	/** Joins the ascending position lists of the matches of one word on a page into one
	 * ascending list without repeats, which the next round of LookforContiguity scans forward.
	 *
	 * @param proximalPositions an ArrayList of int[], one per matching entry
	 * @param capacity the length of the previous position list; unused, as a set needs no size
	 */
	private int[] mergeContiguousPositions(ArrayList proximalPositions, int capacity)
	{
		SortedSet<int> merged = new SortedSet<int>();
		foreach(int[] positions in proximalPositions) {
			merged.UnionWith(positions);
		}
		int[] rv = new int[merged.Count];
		merged.CopyTo(rv);
		return rv;
	}
  }
}
