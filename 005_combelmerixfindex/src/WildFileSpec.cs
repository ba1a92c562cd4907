/*
 * Queues files for scanning by walking folder trees, and turns wildcard specs into item lists that
 * names are matched against. All methods read settings and report errors through the static
 * thisFullTextScanner, which must be set first. FindAllDirScanFiles recurses through subfolders
 * down to ScanDirLevels and, for each spec in turn, has FindDirScanFiles add the chosen files to
 * m_PagesToParse as URLtoParse items. GetWildFileSpecItems builds the item lists, and
 * MatchesThisFileSpec strips a leading and trailing literal before SearchItemMatch matches the
 * middle by recursion.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using com.belmerix.util;

namespace com.belmerix.findex {
	public sealed class WildFileSpec {
		public static FullTextScanner thisFullTextScanner;

		/// <summary>
		/// Returns the number of files queued in this folder and below; a path containing '#' is
		/// reported and refused.
		/// </summary>
		public static int FindAllDirScanFiles(
			String FullDir,
			string RelDir,
			int level,
			ArrayList FileSpecs,
			URLtoParse.Type FileType) {

			if (FullDir.IndexOf('#') != -1) {
				thisFullTextScanner.ReportError("This directory cannot be scanned because it contains a # character:  " + FullDir);
				return 0;
			}

			int Found = 0;

			int FileSpecsCount = FileSpecs.Count;
			for (int i = 0; i < FileSpecsCount; i++) {
				// Each spec scans the whole directory again; a file that an earlier spec took is
				// left out.
				Found += FindDirScanFiles(FullDir, RelDir, (string)FileSpecs[i], FileType, i);
			}

			// if this level exceeds the maxdepth then do not scan it
			// if a negative ScanDirLevels is supplied then the scan is infinite
			if (thisFullTextScanner.ii.ScanDirLevels >= 0 && level >= thisFullTextScanner.ii.ScanDirLevels)
				return (Found);

			// With ScanDirLevels 1, a call at level 0 queues its files and recurses to level 1,
			// where files are queued and the call returns; 0 scans this folder only.
			FileInfo callingDirFileObj = new FileInfo(FullDir);


			// A folder that can't be read gives no list, and is skipped.
			string[] fileNameSearch;
			try {
				fileNameSearch = Directory.GetFileSystemEntries(callingDirFileObj.FullName);
			} catch (Exception) {
				fileNameSearch = null;
			}

			if (fileNameSearch == null) {
				return 0;
			} else {
				int count = fileNameSearch.Length;
				for (int i = 0; i < count; i++) {
					string dirname = fileNameSearch[i];
					FileInfo file = new FileInfo(dirname);
					if (file == null) continue;
					string name = file.Name;
					bool isSubDir = Directory.Exists(dirname);	// this is how to test for a directory...
					file = null;	// saves memory hopefully
					// The name is joined directly to FullDir and RelDir, and the added '/' keeps
					// the next level's joins apart.
					if (isSubDir) {
						// its a subdirectory
						name += "/";
						Found += FindAllDirScanFiles(FullDir + name, RelDir + name, level + 1, FileSpecs, FileType);
					}
				}
			}
			return (Found);
		}


		/// <summary>
		/// Queues the files in one folder taken by spec ExtNo and by none of specs 0 to ExtNo-1,
		/// and returns their count; subfolders are passed over.
		/// </summary>
		private static int FindDirScanFiles(
			String FullDir,
			string RelDir,
			string Extension,
			URLtoParse.Type FileType,
			int ExtNo) {

			int Found = 0;

			FileInfo callingDirFileObj = new FileInfo(FullDir);


			// A folder that can't be read gives no list, and is skipped.
			string[] fileNameSearch;
			try {
				fileNameSearch = Directory.GetFileSystemEntries(callingDirFileObj.FullName);
			} catch (Exception) {
				fileNameSearch = null;
			}

			if (fileNameSearch == null) {
				return 0;
			} else {
				int count = fileNameSearch.Length;
				for (int i = 0; i < count; i++) {
					string dirname = fileNameSearch[i];
					FileInfo file = new FileInfo(dirname);
					if (file == null) continue;
					string name = file.Name;
					bool isSubDir = Directory.Exists(dirname);	// this is how to test for a directory...
					file = null;	// saves memory hopefully

					if (!isSubDir) {
						// just says this is a file.  You need to check next whether it is openable.

						// filter here by extension
						bool takenBefore = false;
						for (int j = 0; j < ExtNo && !takenBefore; j++)
							takenBefore = thisFullTextScanner.CheckFileType(name, FileType, j);
						if (!takenBefore && thisFullTextScanner.CheckFileType(name, FileType, ExtNo)) {

							URLtoParse item;
							// The file is reported and skipped, and it is not counted.
							if (name.IndexOf('#') != -1) {
								thisFullTextScanner.ReportError("This file cannot be scanned because it contains a # character:  " + name);
								continue;
							}

							// The URL is RelDir plus the name, the parent is the full folder path,
							// and the constructor copies the URL into Source.
							item = new URLtoParse(RelDir + name, FullDir, "", FileType, null);
							if (item == null) {
								break;
							}

							thisFullTextScanner.m_PagesToParse.Add(item);
							Found++;
						}
					}
				}
			}
			return (Found);
		}


		/// <summary>
		/// Each token goes into SpecArray, and its wildcard items go into WildItemArray at the same
		/// index. Always returns false.
		/// </summary>
		internal static bool AddDirExtensions(ArrayList SpecArray, ArrayList WildItemArray, String filespec) {

			// Names are compared lower-case unless case matters, and always when scanning a folder;
			// MatchesFileSpec must apply the same rule.
			if (!thisFullTextScanner.ii.CaseSignificant || thisFullTextScanner.ii.ScanType == fisScanType.directory) {
				filespec = filespec.ToLower();
			}

			PHDStringTokenizer tokenizer = new PHDStringTokenizer(filespec, ", ", true);
			while (tokenizer.hasMoreTokens()) {
				string str = tokenizer.nextToken();
				SpecArray.Add(str);
				ArrayList array = new ArrayList(10);
				GetWildFileSpecItems(str, array);
				WildItemArray.Add(array);
			}
			return false;
		}

		internal static bool MatchesFileSpec(ArrayList WildItemArray, string FileName) {
			if (!thisFullTextScanner.ii.CaseSignificant || thisFullTextScanner.ii.ScanType == fisScanType.directory) {
				FileName = FileName.ToLower();
			}
			int count = WildItemArray.Count;
			for (int i = 0; i < count; i++) {
				ArrayList SearchItems = (ArrayList)WildItemArray[i];
				if (MatchesThisFileSpec(SearchItems, FileName)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty list never matches; a single item matches by kind: '*' anything, '?' one
		/// character, a literal only an equal name.
		/// </summary>
		internal static bool MatchesThisFileSpec(ArrayList FileSpecWildItems, string FileName) {
			int count = FileSpecWildItems.Count;
			if (count == 0) {
				return false;
			}
			WildFileSpecItem first = (WildFileSpecItem)FileSpecWildItems[0];
			WildFileSpecItem last = (WildFileSpecItem)FileSpecWildItems[count - 1];
			int testlengthtotal = FileName.Length;
			Boolean BeginLit = (first.strlen) > 0;
			Boolean EndLit = (last.strlen) > 0;

			if (count == 1) {
				// only a single character ? *
				if (first.asterisk) {
					return true;
				} else if (first.onechar) {
					return (testlengthtotal == 1);
				}
				return (first.str.Equals(FileName));
			}

			int lowrange = 0;
			int highrange = count - 1;

			// With spec "a*.htm?" and name "about.html", "a" is cut off, leaving "bout.html" and
			// items 1 to 3.
			if (BeginLit) {
				if (!FileName.StartsWith(first.str)) {
					return false;
				}
				FileName = FileName.Substring(first.strlen);
				testlengthtotal -= (first.strlen);
				lowrange++;
			}

			if (EndLit) {
				string FileName2 = FileName;
				int nextFrom = FileName2.Length - last.strlen;
				// A name too short for the suffix fails here: "ab*ba" on "aba" leaves "a" after
				// the prefix, shorter than "ba".
				if (nextFrom < 0) {
					return false;
				}
				FileName2 = FileName2.Substring(nextFrom);
				if (!FileName2.StartsWith(last.str)) {
					return false;
				}
				FileName = FileName.Substring(0, (testlengthtotal - last.strlen));
				testlengthtotal -= (last.strlen);
				highrange--;
			}

			// Adjacent literals are always merged, so a lone remaining item is '*' or '?', and '?'
			// needs exactly one character left.
			if (lowrange == highrange) {
				WildFileSpecItem lasttest = (WildFileSpecItem)FileSpecWildItems[lowrange];
				if (lasttest.asterisk) {
					return true;
				} else if (testlengthtotal == 1) {
					return true;
				} else {
					return false;
				}
			}

			return SearchItemMatch(FileName, FileSpecWildItems, lowrange, highrange);
		}

		/// <summary>
		/// Recursively matches test against items FirstSearchItem to LastSearchItem; a literal must
		/// be a prefix and is consumed.
		/// </summary>
		internal static bool SearchItemMatch(string test, ArrayList SearchItems, int FirstSearchItem, int LastSearchItem) {
			if (FirstSearchItem > LastSearchItem) {
				return true;
			}
			WildFileSpecItem firstone = (WildFileSpecItem)SearchItems[FirstSearchItem];
			if (firstone.strlen > 0) {
				if (!test.StartsWith(firstone.str)) {
					return false;
				} else {
					test = test.Substring(firstone.strlen);
					return SearchItemMatch(test, SearchItems, FirstSearchItem + 1, LastSearchItem);
				}
			}


			int testlength = test.Length;

			if (firstone.asterisk) {
				if (FirstSearchItem == LastSearchItem) {
					// an asterisk is the last item, so match is OK
					return true;
				}
				// '*' first tries to take nothing, then drops 1, 2 and more characters;
				// "bout.html" meets ".htm" after 4 are dropped, leaving "l" for '?'.
				if (SearchItemMatch(test, SearchItems, FirstSearchItem + 1, LastSearchItem)) {
					// next match is to try to match past the asterisk.
					// if any comparison from this level onward matches, we return on the highest level
					return true;
				} else {

					// j stops one short of the length, so the items after '*' always get at least
					// one character.
					for (int j = 1; j < testlength; j++) {
						String testsub = test.Substring(j);

						if (SearchItemMatch(testsub, SearchItems, FirstSearchItem + 1, LastSearchItem)) {
							return true;
						}
					}
					return false;
				}
			} else if (firstone.onechar) {
				if (testlength == 0)
					return false;

				// ? takes one character and never more
				test = test.Substring(1);

				if (FirstSearchItem == LastSearchItem) {
					if (testlength != 1) {
						return false;
					}
					return true;
				} else {
					return SearchItemMatch(test, SearchItems, FirstSearchItem + 1, LastSearchItem);
				}
			}

			return false;
		}


		/// <summary>
		/// Clears SearchItems and fills it with literal runs and '*' and '?' items in spec order,
		/// so "a*.htm?" gives "a", '*', ".htm", '?'. Wildcard items come from the emptied buffer,
		/// so their strlen is 0, which MatchesThisFileSpec uses to tell them from literals.
		/// </summary>
		internal static void GetWildFileSpecItems(string WildFileSpec, ArrayList SearchItems) {
			ArrayList thisSearchItems = SearchItems;
			thisSearchItems.RemoveRange(0, SearchItems.Count);
			int specsizelessone = WildFileSpec.Length;
			StringBuilder buf = new StringBuilder();
			int bufcount = 0;
			for (int i = 0; i < specsizelessone; i++) {
				char thischar = WildFileSpec[i];
				bool asterisk = thischar == '*';
				bool skip = thischar == '?';
				if (asterisk || skip) {
					if (bufcount > 0) {
						WildFileSpecItem item = new WildFileSpecItem(false, false, buf);
						SearchItems.Add(item);
						buf.Length = 0;	// empty out buf
						bufcount = 0;
					}
				}
				if (asterisk) {
					WildFileSpecItem item = new WildFileSpecItem(true, false, buf);
					SearchItems.Add(item);
				} else if (skip) {
					WildFileSpecItem item = new WildFileSpecItem(false, true, buf);
					SearchItems.Add(item);
				} else {
					buf.Append(thischar);
					bufcount++;
				}
			}
			if (bufcount > 0) {
				WildFileSpecItem item = new WildFileSpecItem(false, false, buf);
				SearchItems.Add(item);
			}
		}

	}

	/// <summary>
	/// A literal when neither flag is set; the buffer's text and length are copied at construction,
	/// and the parameterless constructor leaves str null.
	/// </summary>
	public sealed class WildFileSpecItem {
		public bool asterisk;
		public bool onechar;
		public string str;
		public int strlen;

		public WildFileSpecItem() {
			asterisk = onechar = false;
			strlen = 0;
		}

		internal WildFileSpecItem(bool _asterisk, bool _onechar, StringBuilder bufStr) {
			asterisk = _asterisk;
			onechar = _onechar;
			str = bufStr.ToString();
			strlen = bufStr.Length;
		}
	}
}
