/*
 * Loads a search index, runs one query against it and prints each page found, acting as the search
 * library's Caller. Main checks the arguments, then Load must run before Search: Load points the
 * shared SearchDb at the index files and reads them, and Search builds the query words, checks
 * that they can match, runs DoSearch and prints each result's URL, title and abstract. The library
 * reports back through the Caller methods, which write to the one output writer, and ReportError
 * sets a flag that Search checks after each stage.
 */
using System;
using System.Collections;
using System.IO;
using com.belmerix.lang;

namespace com.belmerix.find {

	/// <summary>
	/// The search program: it loads an index made by the indexer, searches it and prints each
	/// page found (URL, title, abstract) in the library's order, with the library's messages.
	/// Usage: Find index.his "query" [-rules rulesfile]
	/// </summary>
	public class FindProgram : Caller {
		private SearchDb db = new SearchDb();
		private RuleSet ruleset = null;
		private Language language = new Language(null);
		private ArrayList searchWords = null;
		/// <summary>
		/// Set by every ReportError overload and by ReportException, so Search returns 1 even when
		/// the library call that failed returns normally.
		/// </summary>
		private bool errorReported = false;
		private TextWriter output;

		public FindProgram(TextWriter output) {
			this.output = output;
		}

		public static int Main(string[] args) {
			// Accepts exactly two arguments, or four when the third is "-rules"; "-rules" in any
			// other position is a usage error.
			if (args.Length != 2 && !(args.Length == 4 && args[2] == "-rules")) {
				Console.Error.WriteLine("Usage: Find index.his \"query\" [-rules rulesfile]");
				return 1;
			}
			FindProgram find = new FindProgram(Console.Out);
			if (!find.Load(args[0], args.Length == 4 ? args[3] : null))
				return 1;
			return find.Search(args[1]);
		}

		/// <summary>Reads the index whose files share the path of the .his file, and the rules file if one is given.</summary>
		public bool Load(string hisPath, string rulesPath) {
			string path = Path.GetFullPath(hisPath);
			// Stripping a case-insensitive ".his" gives the common base, so "idx/site.his" becomes
			// "idx/site" and each file below is that base plus its extension; a path without
			// ".his" is used as the base unchanged.
			if (path.EndsWith(".his", StringComparison.OrdinalIgnoreCase))
				path = path.Substring(0, path.Length - 4);
			db.URLNoExt = path;
			db.SystemFileURL = IndexFile(path, ".his");
			db.WordHashURL = IndexFile(path, ".hih");
			db.BaseURLsURL = IndexFile(path, ".hib");
			db.PageNamesURL = IndexFile(path, ".hin");
			db.PagesURL = IndexFile(path, ".hip");
			db.AbstractsURL = IndexFile(path, ".hic");
			db.AnchorsURL = IndexFile(path, ".hia");
			db.WordListURL = IndexFile(path, ".hiw");
			db.PriorityListURL = IndexFile(path, ".hiq");
			db.PageListURL = IndexFile(path, ".him");
			db.AnchorNameURL = IndexFile(path, ".hiz");
			db.Posn1URL = IndexFile(path, ".hi1");
			db.Posn2URL = IndexFile(path, ".hi2");
			db.Posn4URL = IndexFile(path, ".hi4");
			// The optional files are named only where the indexer wrote them.
			db.StopWordsURL = File.Exists(path + ".hio") ? IndexFile(path, ".hio") : null;
			db.FieldsURL = File.Exists(path + ".hif") ? IndexFile(path, ".hif") : null;
			db.FieldsWordListURL = File.Exists(path + ".hig") ? IndexFile(path, ".hig") : null;
			db.PageTextURL = File.Exists(path + ".hix") ? IndexFile(path, ".hix") : null;
			if (rulesPath != null) {
				ruleset = new RuleSet();
				// Rules are read before the index, so a bad rules file prints its info() and stops
				// Load without reading the index.
				if (!ruleset.ReadRules(new Uri(Path.GetFullPath(rulesPath)), rulesPath)) {
					output.WriteLine(ruleset.info());
					return false;
				}
			}
			if (!db.DoReadIndexDb(this)) {
				output.WriteLine(Lang(Language.L_HELP_UNREADABLE));
				return false;
			}
			return true;
		}

		private static Uri IndexFile(string path, string extension) {
			return new Uri(path + extension);
		}

		/// <summary>Searches and prints the results; 0 when pages are found, 2 when none, 1 on an error.</summary>
		public int Search(string query) {
			char[] text = query.ToCharArray();
			BuildSearchWords build = new BuildSearchWords();
			// A blank query counts as nothing found (2), not as an error, and is caught before
			// BasicCheck sees it.
			if (query.Trim().Length == 0) {
				output.WriteLine(Lang(Language.L_NO_SEARCH));
				return 2;
			}
			if (!build.BasicCheck(this, text, text.Length))
				return 1;
			build.buildSearchWords(this, text, text.Length, language);
			if (errorReported)
				return 1;
			ArrayList notFound = new DoSearch().SearchResultsPossible(this);
			// A non-null list holds the query words with no match; they are printed and the search
			// is not run.
			if (notFound != null) {
				output.WriteLine(Lang(Language.L_WORDS_NOT_FOUND) + " " + string.Join(" ", (string[])notFound.ToArray(typeof(string))));
				return 2;
			}
			ArrayList results = new DoSearch().Search(this);
			if (results == null || errorReported)
				return 1;
			output.WriteLine(results.Count + (results.Count == 1 ? Lang(Language.L_PAGE) : Lang(Language.L_PAGES)) + Lang(Language.L_FOUND));
			foreach (PrioritisedPageList ppl in results) {
				Page page = db.pages[ppl.pageno];
				// BaseUrlNo is one-based, and 0 means the page has no base URL: with BaseUrlNo 2
				// the URL is BaseUrls[1] followed by the page name.
				string url = (page.BaseUrlNo > 0 ? db.BaseUrls[page.BaseUrlNo - 1] : "") + page.Name;
				output.WriteLine(url + "?Search=" + Uri.EscapeDataString(query));
				output.WriteLine("  " + page.Title);
				if (page.Abstract != null && page.Abstract.Length > 0)
					output.WriteLine("  " + page.Abstract.Replace("<BR>", " "));
			}
			// An empty result list also gives 2, the same code as words not found.
			return results.Count > 0 ? 0 : 2;
		}

		public int getDbNo() {
			return 0;
		}

		public SearchDb getDb() {
			return db;
		}

		public RuleSet getRuleSet() {
			return ruleset;
		}

		public bool isAborting() {
			return false;
		}

		public void setSearchWords(ArrayList _searchWords) {
			searchWords = _searchWords;
		}

		public ArrayList getSearchWords() {
			return searchWords;
		}

		public int ReportResult(string Msg) {
			output.WriteLine(Msg);
			return 0;
		}

		public void ReportNotFound(string Msg) {
			// Removes the HTML non-breaking spaces and bold tags from the library's message for
			// plain-text output.
			output.WriteLine(Msg.Replace("&nbsp;", " ").Replace("<B>", "").Replace("</B>", ""));
		}

		public int ReportError(string error) {
			errorReported = true;
			output.WriteLine(error);
			return 0;
		}

		public int ReportError(sbyte LangStringIndex) {
			return ReportError(Lang(LangStringIndex));
		}

		public bool ErrorReported() {
			return errorReported;
		}

		public string Lang(sbyte StringIndex) {
			return language.Lang(StringIndex);
		}

		public void ReportException(Exception ex) {
			ReportError(ex.Message);
		}

		public DbFile MakeDbFile() {
			// Hands out in-memory files, matching DbsAreInMemory returning true.
			return new MemoryDbFile(this);
		}

		public bool DbsAreInMemory() {
			return true;
		}

		/// <summary>
		/// The progress and load-factor callbacks do nothing, as this program shows no progress.
		/// </summary>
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
			output.WriteLine(Lang(Language.L_STOP_WORDS) + word);
		}
	}
}
