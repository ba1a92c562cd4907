using System;
using System.IO;

namespace com.belmerix.findex {
	/// <summary>
	/// The indexer program. It reads index instructions, from an XML file (element spy/indexing)
	/// or from the header of an index made before (a .his file, to index again), runs a
	/// FullTextScanner over the pages they name and writes the index files beside SaveAsPathname.
	/// Usage: Findex instructions.xml|index.his [-quiet 0|1|2] [-timelimit minutes] [-filelimit pages] [-caller url]
	/// </summary>
	public class Findex {
		/// <summary>Whether file names differ by case alone: true on Unix, false on Windows.</summary>
		public static bool OperatingSystemCaseSignificant = Path.DirectorySeparatorChar == '/';

		/// <summary>0 shows progress and information, 1 only errors, 2 or more nothing.</summary>
		public int QuietMode = 0;
		public TextWriter ErrStream = Console.Error;
		public TextWriter OutStream = Console.Out;

		public static int Main(string[] args) {
			Findex findex = new Findex();
			string pathname = null;
			string callerURL = null;
			int timeLimit = 0, fileLimit = 0;
			try {
				for (int i = 0; i < args.Length; i++) {
					switch (args[i]) {
						case "-quiet": findex.QuietMode = int.Parse(args[++i]); break;
						case "-timelimit": timeLimit = int.Parse(args[++i]); break;
						case "-filelimit": fileLimit = int.Parse(args[++i]); break;
						case "-caller": callerURL = args[++i]; break;
						default: pathname = args[i]; break;
					}
				}
			} catch (Exception) {
				pathname = null;
			}
			if (pathname == null) {
				findex.ErrStream.WriteLine("Usage: Findex instructions.xml|index.his [-quiet 0|1|2] [-timelimit minutes] [-filelimit pages] [-caller url]");
				return 1;
			}
			return findex.Run(pathname, callerURL, timeLimit, fileLimit);
		}

		/// <summary>Indexes as the instructions say; returns 0, or the status code as an exit code.</summary>
		public int Run(string pathname, string callerURL, int timeLimit, int fileLimit) {
			IndexInstructions ii = new IndexInstructions();
			int rc = pathname.EndsWith(".his", StringComparison.OrdinalIgnoreCase)
				? ii.ReadIndexingInstructionsFromExistingDb(pathname, QuietMode, ErrStream)
				: ii.ReadIndexInstructionsFromPropertiesFile(pathname, QuietMode, ErrStream);
			if (rc != FileNamesAndData.FNDStrings.OK) {
				if (QuietMode < 2)
					ErrStream.WriteLine("Could not read index instructions from " + pathname + " (error " + rc + ")");
				return rc;
			}
			FullTextScanner fts = new FullTextScanner(this, ii, callerURL);
			fts.TimeLimit = timeLimit;
			fts.FileLimit = fileLimit;
			int status = fts.DoScanPages();
			if (QuietMode < 2) {
				if (status > 0) {
					ErrStream.WriteLine("Indexing failed (error " + status + ")");
				} else {
					OutStream.WriteLine();
					OutStream.WriteLine(fts.m_PageCount + " pages indexed into " + ii.SaveAsPath + ".his");
					// Negative: the index was written, with that many errors (already shown as they came).
					if (status < 0)
						OutStream.WriteLine(-status + " errors");
				}
			}
			return status < 0 ? 1 : status;
		}
	}
}
