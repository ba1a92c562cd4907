/*
 * Fetches pages of the running example site over HTTP and checks the markup SeeSearchWords adds to
 * them: the highlight span, the anchor before the first hit, the banner naming the search, and the
 * link that turns highlighting off. The search words come either from the page's own Search
 * parameter or from the Referer header of a search engine results page, which Get sets when it is
 * given one.
 */
using System.IO;
using System.Net;
using Xunit;

// Pages of the example site, started by site/start.sh, as SeeSearchWords serves them.
public class SiteTests
{
	/// <summary>
	/// This is the exact opening tag each highlighted hit is wrapped in, and the tests match it
	/// character for character.
	/// </summary>
	const string Span = "<span style='background:yellow; color:red; font-weight:bold;'>";

	static string Get(string path, string referer = null)
	{
		using (WebClient client = new WebClient()) {
			if (referer != null)
				client.Headers[HttpRequestHeader.Referer] = referer;
			// The site is expected on this fixed port, and a request to it throws a WebException
			// if nothing is listening there.
			return client.DownloadString("http://127.0.0.1:8090/" + path);
		}
	}

	[Fact]
	public void HighlightsTheSearchWordsOfAPage()
	{
		string page = Get("otters.html?Search=big+dog");
		// When the words come from the Search parameter, the banner names DotNetNuke and shows the
		// query in bold.
		Assert.Contains("has highlighted your DotNetNuke search: <b>big dog</b>", page);
		// The plain-page link repeats the query with _nossw=true added, and its ampersand is
		// HTML-escaped inside the href.
		Assert.Contains("<a href='http://127.0.0.1:8090/otters.html?Search=big+dog&amp;_nossw=true'>Show page without highlighting</a>", page);
		// Only the first hit gets the sswanchor0 anchor, and the two adjacent words share one
		// span.
		Assert.Contains("than a <A NAME='sswanchor0'></A>" + Span + "big dog</span>.", page);
		// A page with a <base> tag; the rules add the plural.
		page = Get("herons.aspx?Search=heron");
		Assert.Contains("The grey <A NAME='sswanchor0'></A>" + Span + "heron</span> waits", page);
		Assert.Contains(Span + "Herons</span> eat", page);
		// A wildcard word, which finds nothing here, leaves the other words highlighted.
		Assert.Contains(Span + "dog</span>", Get("index.html?Search=dog+wal*"));
	}

	[Fact]
	public void HighlightsTheQueryOfASearchEnginesResultsPage()
	{
		// The page has no Search parameter, so the words are taken from the q parameter of the
		// Google referrer, and the banner names Google.
		string page = Get("otters.html", "http://www.google.com/search?q=playful+otter");
		Assert.Contains("has highlighted your Google search: <b>playful otter</b>", page);
		Assert.Contains(Span + "playful otter</span>", page);
	}

	[Fact]
	public void LeavesOtherPagesUntouched()
	{
		Assert.DoesNotContain(Span, Get("otters.html?Search=otter&_nossw=true"));
		// A page for zebra, which matches nothing, carries no SeeSearchWords markup. Neither does
		// a page for %7B, which decodes to a lone brace.
		Assert.DoesNotContain("SeeSearchWords", Get("otters.html?Search=zebra"));
		Assert.DoesNotContain("SeeSearchWords", Get("otters.html?Search=%7B"));
		// A plain text file comes back exactly as stored, line ends included.
		Assert.Equal("Field log\nSaw two otters and a heron near the old mill.\nThe cat stayed at home.\n", Get("log.txt?Search=otters"));
	}
}
