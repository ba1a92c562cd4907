/*
 * Turns a search string into a word list by acting as the find library's caller object. Its
 * callbacks are fixed stubs, except the shared rule set getter and the search-word setter and
 * getter. BuildSearchWords uses a fresh caller for each call and returns null on a failed check or
 * any exception; DoHighlight then writes the page unchanged.
 */
using System;
using System.Collections;
using com.belmerix.find;

namespace com.belmerix.SeeSearchWords {
	public class sswDb : com.belmerix.find.Caller {
		/// <summary>
		/// The library hands the parsed words back through setSearchWords. BuildSearchWords then
		/// returns them from this field of its own caller, so requests don't share them.
		/// </summary>
		public ArrayList SearchWords = null;

		public int getDbNo() {
			return 0;
		}

		public SearchDb getDb() {
			return null;
		}

		/// <summary>
		/// Null when the embedded rule set could not be read or has not been loaded yet.
		/// </summary>
		public RuleSet getRuleSet() {
			return SeeSearchWordsModule.ruleset;
		}

		public bool isAborting() {
			return false;
		}

		public void setSearchWords(ArrayList searchWords) {
			SearchWords = searchWords;
		}

		public ArrayList getSearchWords() {
			return SearchWords;
		}

		public int ReportResult(string Msg) {
			return 0;
		}

		public void ReportNotFound(string Msg) {
		}

		public int ReportError(string error) {
			return 0;
		}

		public int ReportError(sbyte LangStringIndex) {
			return 0;
		}

		public bool ErrorReported() {
			return false;
		}

		public string Lang(sbyte StringIndex) {
			return null;
		}

		public void ReportException(System.Exception ex) {
		}

		public DbFile MakeDbFile() {
			return null;
		}

		public bool DbsAreInMemory() {
			return false;
		}

		public void SetTotalFactors(int TotalFactors) {
		}

		public void AddFactor(int factor) {
		}

		public void SetFactorForDbFileLoad(int factor, int totalBytes) {
		}

		public void ReportTotalBytesReceived(int totalSoFar) {
		}

		public bool ReadWordCounts() {
			return false;
		}

		public void ReportStopWord(string word) {
		}

		public static ArrayList BuildSearchWords(string SearchString) {
			try {
				sswDb                              caller = new sswDb();
				com.belmerix.find.BuildSearchWords    s      = new com.belmerix.find.BuildSearchWords();
				if (s == null) {
					return null;
				}

				// The library takes a char array with an explicit length, so the string is copied
				// out first.
				char[] input = new char[SearchString.Length];
				SearchString.CopyTo(0,input,0,SearchString.Length);
				bool b = s.BasicCheck(caller,input,SearchString.Length,null);
				if (!b) {
					return null;
				}
				// Runs only after BasicCheck has accepted the same array and length.
				s.buildSearchWords(caller,input,SearchString.Length,
				        new com.belmerix.lang.Language(null),null);
				// See "SearchWords" above.
				return caller.SearchWords;
			} catch (System.Exception) {
				// Any exception gives null, including the one from a null SearchString.
				return null;
			}
		}
	}
}
