/*
 * Builds a search index with the Findex program, run as a child process on a written instruction
 * file, then reads it back through FindProgram. The tests check page counts, titles, the pages a
 * query finds and the messages printed. Index writes the instructions, and optionally a stop word
 * file, into a new temporary folder. Search loads the index with an optional rules file and
 * returns all that FindProgram wrote, and Pages reduces that to the sorted file names of the
 * result lines. One test serves a small site on a free loopback port to exercise credentials and a
 * redirect loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.belmerix.find;
using Xunit;

// The example site's pages indexed by the Findex program, then searched through the search
// program's Caller.
public class IndexSearchTests
{
	/// <summary>
	/// The test assembly's folder; the site folder and rulesen.txt are expected beside it.
	/// </summary>
	static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
	/// <summary>
	/// These elements index the whole example site folder into HIS; tests append further elements
	/// to this string.
	/// </summary>
	const string Folder = "<SaveAsPathname>HIS</SaveAsPathname><ScanType>dir</ScanType><ScanDirectory>SITE/</ScanDirectory><ParseTXT>true</ParseTXT>";

	/// <summary>Runs Findex on instructions made of the given elements, in a new folder; returns its exit code.</summary>
	static int Index(string elements, out string his, out string output, string stopWords = null)
	{
		// Each call gets its own folder, so no two tests share an index or a stop word file.
		string dir = Path.Combine(Path.GetTempPath(), "findex-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		if (stopWords != null)
			File.WriteAllText(Path.Combine(dir, "stop.txt"), stopWords, new UTF8Encoding(false));
		his = Path.Combine(dir, "site.his");
		string xml = Path.Combine(dir, "index.xml");
		// Plain string replacement turns each HIS, SITE and DIR into the index file, the site
		// folder and the new folder. The result is then wrapped in the spy and indexing elements.
		File.WriteAllText(xml, "<spy><indexing>" + elements.Replace("HIS", his).Replace("SITE", Path.Combine(Base, "site")).Replace("DIR", dir) + "</indexing></spy>");
		int exit;
		// The exit code is handed back for the caller to check; IndexSite requires 0.
		output = ExtractTests.Run("Findex.exe", "\"" + xml + "\" -quiet 1", out exit);
		return exit;
	}

	static string IndexSite(string elements, string stopWords = null)
	{
		string his, output;
		// Any nonzero exit fails the test here, so callers only ever get an index that Findex
		// finished.
		Assert.Equal(0, Index(elements, out his, out output, stopWords));
		return his;
	}

	static string Search(string his, string query, string rules = null)
	{
		StringWriter output = new StringWriter();
		FindProgram find = new FindProgram(output);
		// A failed load fails the test, with all that FindProgram wrote as the message.
		Assert.True(find.Load(his, rules), output.ToString());
		find.Search(query);
		return output.ToString();
	}

	/// <summary>The names of the pages found, in name order.</summary>
	static string Pages(string results)
	{
		// Only lines containing ?Search= are result lines. The text before the ? is cut to its
		// file name, so a line starting .../otters.html?Search=playful gives otters.html.
		return string.Join(" ", results.Split('\n').Where(l => l.Contains("?Search=")).Select(l => l.Substring(0, l.IndexOf('?'))).Select(Path.GetFileName).OrderBy(n => n));
	}

	[Fact]
	public void IndexesAFolderThatTheSearchReadsBack()
	{
		string his = IndexSite(Folder);
		StringWriter output = new StringWriter();
		FindProgram find = new FindProgram(output);
		Assert.True(find.Load(his, null), output.ToString());
		SearchDb db = find.getDb();
		Assert.Equal(4, db.PageCount);
		// File names are sorted before comparing, so the order pages are stored in does not
		// matter.
		Assert.Equal("herons.aspx index.html log.txt otters.html", string.Join(" ", db.pages.Select(p => Path.GetFileName(p.Name)).OrderBy(n => n)));
		Assert.Equal("Riverside Wildlife", db.pages.Single(p => p.Name.EndsWith("index.html")).Title);
		Assert.Equal("otters.html", Pages(Search(his, "playful")));
	}

	/// <summary>
	/// Expected pages are sorted file names joined by single spaces, as Pages builds them.
	/// </summary>
	[Theory]
	[InlineData("otters", "index.html log.txt otters.html")]
	[InlineData("big dog", "index.html otters.html")]
	[InlineData("big OR cat", "herons.aspx index.html log.txt otters.html")]
	[InlineData("heron NOT dog", "herons.aspx log.txt")]
	[InlineData("\"big dog\"", "index.html otters.html")]
	[InlineData("ott*", "index.html log.txt otters.html")]
	public void FindsThePagesOfAQuery(string query, string pages)
	{
		Assert.Equal(pages, Pages(Search(IndexSite(Folder), query)));
	}

	[Fact]
	public void ReportsWhatTheLibraryReports()
	{
		string his = IndexSite(Folder);
		// When all the words of a phrase occur but not side by side, the message lists them in the
		// order given.
		Assert.Contains("These words were found, but not in this order:  dog big", Search(his, "\"dog big\""));
		Assert.Contains("These words were not found in any pages: zebra", Search(his, "zebra"));
		// An empty query gets a message rather than results.
		Assert.Contains("Nothing to search for", Search(his, ""));
		Assert.Contains("AND in incorrect place", Search(his, "and cat"));
	}

	[Fact]
	public void LeavesOutTheStopWordsOfTheListIncludingNonAscii()
	{
		// The stop list holds the and café, and with StoreStopWords false neither is indexed. A
		// query then reports them as ignored and searches on the remaining words.
		string his = IndexSite(Folder + "<StoreStopWords>false</StoreStopWords><StopWordFile>DIR/stop.txt</StopWordFile>", "the\ncafé\n");
		Assert.Contains("Ignored common words: café", Search(his, "café"));
		Assert.Contains("Ignored common words: the", Search(his, "the heron"));
		// The heron query with the stop word finds the same pages that heron would.
		Assert.Equal("herons.aspx log.txt", Pages(Search(his, "the heron")));
	}

	[Fact]
	public void ExpandsAWordThroughTheRulesInAnyCase()
	{
		// The rules file is read from beside the test assembly and passed to FindProgram.Load.
		string his = IndexSite(Folder), rules = Path.Combine(Base, "rulesen.txt");
		// "watched" is on no page; its stem "watch" is.
		Assert.Equal("index.html", Pages(Search(his, "watched", rules)));
		// RUNNING in capitals is still expanded by the rules and finds the page holding a form of
		// run.
		Assert.Equal("otters.html", Pages(Search(his, "RUNNING", rules)));
	}

	[Fact]
	public void IndexesAFileWithTheLinkedPagesAndAgainFromTheIndex()
	{
		// index.html links to log.txt with a target, which the search must read back.
		string his = IndexSite("<SaveAsPathname>HIS</SaveAsPathname><ScanType>file</ScanType><ScanPathname>SITE/index.html</ScanPathname><ParseTXT>true</ParseTXT>");
		// Scanning a single file still follows its links, so the pages index.html links to are
		// indexed.
		Assert.Equal("herons.aspx log.txt", Pages(Search(his, "heron")));
		int exit;
		// Findex is then run on the index file itself, and the same search must give the same
		// pages afterwards.
		ExtractTests.Run("Findex.exe", "\"" + his + "\" -quiet 1", out exit);
		Assert.Equal(0, exit);
		Assert.Equal("herons.aspx log.txt", Pages(Search(his, "heron")));
	}

	[Fact]
	public void IndexesAgainFromAnIndexNamedInTheCurrentFolder()
	{
		string pages = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(pages);
		File.WriteAllText(Path.Combine(pages, "oak.txt"), "oak wood");
		string his = IndexSite("<SaveAsPathname>HIS</SaveAsPathname><ScanType>dir</ScanType><ScanDirectory>" + pages + "/</ScanDirectory><ParseTXT>true</ParseTXT>");
		// willow.txt is added only after the first index exists, so finding it shows the folder
		// was scanned again.
		File.WriteAllText(Path.Combine(pages, "willow.txt"), "willow wood");
		int exit;
		// The index is named by a bare file name and Findex runs in the index's folder, so the
		// index must be found through the working directory.
		ExtractTests.Run("Findex.exe", "site.his -quiet 1", out exit, Path.GetDirectoryName(his));
		Assert.Equal(0, exit);
		Assert.Equal("willow.txt", Pages(Search(his, "willow")));
	}

	[Fact]
	public void APhraseSkipsAPageWhereAWordHasNoPositions()
	{
		// "big" stands between stop words and lone words keep no position, so that page has none for it.
		string pages = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(pages);
		File.WriteAllText(Path.Combine(pages, "lone.txt"), "the big the dog runs");
		File.WriteAllText(Path.Combine(pages, "pair.txt"), "a big dog runs");
		// The stop list holds the and a, and neither stop words nor lone words are stored.
		string his = IndexSite("<SaveAsPathname>HIS</SaveAsPathname><ScanType>dir</ScanType><ScanDirectory>" + pages + "/</ScanDirectory><ParseTXT>true</ParseTXT><StoreLoneWords>false</StoreLoneWords><StoreStopWords>false</StoreStopWords><StopWordFile>DIR/stop.txt</StopWordFile>", "the\na\n");
		// The phrase finds only pair.txt; lone.txt, with no positions for big, is passed over
		// without failing the search.
		Assert.Equal("pair.txt", Pages(Search(his, "\"big dog\"")));
	}

	[Fact]
	public void ReadsAnIndexWithoutPositions()
	{
		string his = IndexSite(Folder + "<StorePositions>false</StorePositions>");
		// An index built without positions still answers single-word queries.
		Assert.Equal("herons.aspx log.txt", Pages(Search(his, "heron")));
		// A phrase against that index gets this message instead of results.
		Assert.Contains("Sorry, adjacent word searches are not supported by this search database", Search(his, "\"big dog\""));
	}

	[Fact]
	public void ScansASiteFromItsRootWithCredentialsAndStopsARedirectLoop()
	{
		// A site whose root asks for a login, and whose other page redirects to itself.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		HttpListener server = new HttpListener();
		// HttpListener requires a prefix ending in a slash, as site does.
		server.Prefixes.Add(site);
		server.Start();
		// The thread answers one request at a time. The root gets 401 with a Basic challenge until
		// an Authorization header arrives, then a page linking loop.html; loop.html redirects to
		// itself, and any other path gets 404.
		new Thread(() => {
			try {
				while (true) {
					HttpListenerContext context = server.GetContext();
					HttpListenerResponse response = context.Response;
					string path = context.Request.Url.AbsolutePath;
					if (path == "/" && context.Request.Headers["Authorization"] == null) {
						response.StatusCode = 401;
						response.AddHeader("WWW-Authenticate", "Basic realm=\"site\"");
					} else if (path == "/") {
						byte[] page = Encoding.UTF8.GetBytes("<html><body><a href=\"loop.html\">kingfishers</a></body></html>");
						response.ContentType = "text/html";
						response.OutputStream.Write(page, 0, page.Length);
					} else if (path == "/loop.html") {
						response.StatusCode = 302;
						response.AddHeader("Location", "loop.html");
					} else {
						response.StatusCode = 404;
					}
					// Closing the response sends it to the client.
					response.Close();
				}
			} catch (Exception) {
				// the server was stopped
			}
		}) { IsBackground = true }.Start();
		try {
			string his, output;
			// The exit code of this run is not checked: the loop is reported in the output while
			// the root page still reaches the index.
			Index("<SaveAsPathname>HIS</SaveAsPathname><ScanType>url</ScanType><ScanURL>" + site + "</ScanURL><Credentials>ann,secret</Credentials>", out his, out output);
			Assert.Contains("Server redirected too many times", output);
			// The result line is the root URL itself with the query appended.
			Assert.Contains(site + "?Search=kingfishers", Search(his, "kingfishers"));
		} finally {
			// Stopping the listener makes GetContext throw, which ends the background thread
			// through its catch.
			server.Stop();
		}
	}

	/// <summary>
	/// Each row pairs faulty instructions with the code Findex must exit with. The first row has no
	/// SaveAsPathname, the second has ScanType web and nothing to scan, and the third names a
	/// folder that does not exist.
	/// </summary>
	[Theory]
	[InlineData("<ScanType>dir</ScanType><ScanDirectory>SITE/</ScanDirectory>", 12)]
	[InlineData("<SaveAsPathname>HIS</SaveAsPathname><ScanType>web</ScanType>", 203)]
	[InlineData("<SaveAsPathname>HIS</SaveAsPathname><ScanType>dir</ScanType><ScanDirectory>SITE/missing/</ScanDirectory>", 11)]
	public void RefusesFaultyInstructions(string elements, int error)
	{
		string his, output;
		// Index does not assert success, so the nonzero code comes back here to be compared.
		Assert.Equal(error, Index(elements, out his, out output));
		// The same code must also appear in the printed output as (error N).
		Assert.Contains("(error " + error + ")", output);
	}
}
