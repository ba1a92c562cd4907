using System;
using System.Reflection;
using System.Web;
using System.IO;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using com.belmerix.find;

namespace com.belmerix.SeeSearchWords {
	public class SeeSearchWordsModule : IHttpModule {
		public static string Version = null;

		// Ruleset: an alternative to the search term on the URL.
		// It is read once from an embedded resource; if it cannot be
		// read then it stays null.
		public static RuleSet ruleset        =  null;
		/// <summary>
		/// Only one load attempt is made for the life of the process. After a failure the rule set
		/// stays null and is not read again.
		/// </summary>
		private static bool   TryGettingRuleset =  true;
		private static object RulesetLock = new object();

		public static bool OutputDebugInfoOnEndRequest = false;

		// Constructor: Initialisation.
		public void Init(HttpApplication app) {
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The version is shown in the banner's link title.
			Version = assembly.GetName().Version.ToString();
			// Setup our event handlers.
			app.PreRequestHandlerExecute += new EventHandler(this.OnPreRequestHandlerExecute);
			// The flag is read only here, so changing it later does not register or remove the
			// EndRequest handler.
			if (OutputDebugInfoOnEndRequest)
				app.EndRequest               += new EventHandler(this.OnEndRequest);
		}

		// Cleanup.
		public void Dispose() {
		}

		// When a web page is supplied, and before it is sent back to the client,
		// provide a special container that captures the result, then adds highlighting.
		public void OnPreRequestHandlerExecute(object o, EventArgs args) {
			HttpApplication app      =  (HttpApplication) o;
			HttpContext     context  =  app.Context;

			// Get Ruleset - an alternative to the search term on the URL.
			// One request reads the rules while the others wait; a rule set is put in use only
			// once it is read whole.
			lock (RulesetLock) {
				if (TryGettingRuleset && ruleset == null) {
					TryGettingRuleset =  false;
					try {
						Assembly a  =  Assembly.GetExecutingAssembly();
						System.IO.Stream m = a.GetManifestResourceStream("SeeSearchWords.rulesen.txt");
						RuleSet rules =  new RuleSet();
						// Ruleset could be null at this point.
						if (rules != null) {
							// ReadRules returning false leaves no partly loaded rule set in use.
							if (rules.ReadRules(null, null, m)) {
								ruleset =  rules;
							}
						}
					} catch(Exception) {
						ruleset = null;
					}
				}
			}

			// Note the different ways of getting at the url.
			string         srchStr  =  null;
			string         srcEngn  =  null;
			Uri            cURL     =  context.Request.Url;  // Addr asked for.

			// Use current querystring if exists.
			// Example:
			//    http://localhost/DotNetNuke_Community_04.05.01/
			//        Home/tabid/36/Default.aspx?search=management
			srchStr = context.Request.QueryString["Search"];
			bool URLincludesSearch = false;
			if (!Empty(srchStr)) {
				// The link in the banner adds _nossw. When that link is followed, no filter is
				// installed and the page is served plain.
				if (context.Request.QueryString["_nossw"] != null) {
					return;
				}
				srcEngn =  "DotNetNuke";
				URLincludesSearch = true;
			}
			// If no query string then look on referrer page.
			else {
				Uri rURL     =  context.Request.UrlReferrer;  // URL of referring page.
				if (rURL == null)
					return;
				string refUrl = rURL.ToString();
				string query  = rURL.Query;
				if (query == null) query = "";

				// If the query starts with a ? then skip over this character.
				if (query.StartsWith("?")) query = query.Substring(1);

				NameValueCollection querystring = DecodeQueryString(query);

				// Sample query strings for search engines.
				//  http://www.google.co.uk/search?hl=en&lr=&num=4&q=show+my+foot
				//  http://www.google.com/search?q=management+hello+ipod&ie=utf-8&oe=utf-8&aq=t&rls=org.mozilla:en-US:official&client=firefox-a
				//  http://www.google.de/search?q=show+my+-froot&ie=utf-8&oe=utf-8&aq=t&rls=org.mozilla:en-GB:official&client=firefox-a
				//
				// Bing:
				//  http://www.bing.com/search?q=hi&form=QBLH&filt=all
				//
				//  http://search.yahoo.com/search;_ylt=Ai9TKK0PcYs9DpDHI2FMJoKTDMsF?p=corporation&fr=yfp-t-501&toggle=1&cop=mss&ei=UTF-8&submit.x=45&submit.y=16
				//  http://search.yahoo.com/search;_ylt=Ai9TKK0PcYs9DpDHI2FMJoKTDMsF?p=corporat&b=31
				//  http://search.yahoo.com/search?ei=UTF-8&fr=crmas_sfp&p=just+apt
				//  http://ie.search.yahoo.com/search?p=mineral+deficiency+symptoms&fr=yie8
				//
				//  http://www.ask.com/web?q=far+east+threat&search=search&qsrc=1212
				//
				//  http://search.aol.com/aol/search?s_it=aoluserbutton1&q=alaska
				if (refUrl.StartsWith("http://www.google.co")) {
					srcEngn =  "Google";
					srchStr =  querystring["q"];
					// Fall back to the advanced-search fields: as_epq first, then as_q.
					if (srchStr == null || srchStr.Length == 0) {
						srchStr =  querystring["as_epq"];
						if (srchStr == null || srchStr.Length == 0) {
							srchStr =  querystring["as_q"];
						}
					}
				}
				else if (refUrl.StartsWith("http://www.bing.com")) {
					srcEngn = "Bing";
					srchStr = querystring["q"];
				}
				else if (refUrl.IndexOf("search.yahoo.com/search") != -1) {
					srcEngn  =  "Yahoo";
					srchStr  =  querystring["p"];
					if (srchStr == null || srchStr.Length == 0) {
						srchStr  =  querystring["vp"];
					}
				}
				else if (refUrl.IndexOf(".ask.com/") != -1) {
					srcEngn  =  "Ask";
					srchStr  =  querystring["q"];
				}
				else if (refUrl.IndexOf(".aol.com/") != -1) {
					srcEngn  =  "AOL";
					srchStr  =  querystring["q"];
				}
				else {
					//   http://localhost/DotNetNuke_Community_04.05.01/
					//      Home/tabid/36/Default.aspx?Search=management
					srcEngn  =  "DotNetNuke";
					srchStr  =  querystring["Search"];
					// Also support: http://www.site.example/SearchResults/Search/widgets/1
					// which is how DNN sometimes links to search results.
					if (srchStr == null && refUrl.IndexOf("/SearchResults/") != -1) {
						int index = refUrl.IndexOf("/Search/");
						if (index != -1) {
							index +=  "/Search/".Length;
							int end = refUrl.IndexOf('/',index);
							if (end != -1) {
								srchStr = HttpUtility.UrlDecode(refUrl.Substring(index,end-index));
							}
						}
					}
				}
			}
			// A referrer from any other site usually has no "Search" key, so nothing is filtered.
			if (Empty(srchStr))
				return;

			// Remove query specifiers.  For example, if the search is:
			//   {m420 p420}
			// then remove this text with all the spaces in from the
			// search string that is passed to the highlighting routine.
			RemoveSearchModifiers(ref srchStr);
			srchStr = srchStr.Trim();
			if (Empty(srchStr))
				return;

			// Caching is turned off before the handler runs, because this response may include a
			// banner tied to the search.
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			context.Response.Filter =  new HighlightStream(context.Request,
				context.Response,srcEngn,srchStr,URLincludesSearch);
		}

		// Display the URLs obtained for ssw debugging.
		public void OnEndRequest(object o, EventArgs args) {
			HttpApplication app      =  (HttpApplication) o;
			HttpContext     context  =  app.Context;
			if (context.Response.ContentType != "text/html")
				return;
			context.Response.Write("<p>SeeSearchWords: this URL: " + context.Request.Url);
			Uri refURL = context.Request.UrlReferrer;
			string URLstr = "null";
			if (refURL != null)
				URLstr = refURL.ToString();
			context.Response.Write("<br>SeeSearchWords: referrer: " + URLstr);
		}

		// Support for DecodeQueryString.
		private static NameValueCollection DecodeQueryString(string query) {
			NameValueCollection coll = new NameValueCollection();
			// Only the first '=' splits a pair: "a=b=c" gives name "a" and value "b=c". Pairs with
			// no '=', or with an empty name or value, are dropped.
			int n = query.Length;
			for (int i = 0; i < n; i++) {
				int start = i;
				int equalAt = -1;
				while(i < n) {
					if (query[i] == '=') {
						if (equalAt < 0)
							equalAt = i;
					}
					else if (query[i] == '&') {
						break;
					}
					i++;
				}
				string name = null;
				string value = null;
				if (equalAt >= 0) {
					name = query.Substring(start, equalAt - start);
					value= query.Substring(equalAt + 1, i - equalAt - 1);
				} else {
					value = query.Substring(start, i - start);
				}
				if (!Empty(value) && !Empty(name))
					coll.Add(HttpUtility.UrlDecode(name),HttpUtility.UrlDecode(value));
			}
			return coll;
		}

		// If null or zero length
		private static bool Empty(string s) {
			return (s == null || s.Length == 0);
		}

		// Remove query specifiers, such as word: and {}.
		private void RemoveSearchModifiers(ref string SearchString) {
			while(true) {
				// Each pass removes one whole space-delimited token that contains a colon, for
				// example "site:x". The loop ends when no colon is left.
				int colonAt = SearchString.IndexOf(':');
				if (colonAt == -1)
					break;
				int wordStart = colonAt-1;
				while(wordStart >= 0) {
					if (SearchString[wordStart] == ' ') {
						wordStart++;
						break;
					}
					wordStart--;
				}
				if (wordStart < 0)
					wordStart = 0;
				int wordEnd = colonAt+1;
				while(wordEnd < SearchString.Length) {
					if (SearchString[wordEnd] == ' ')
						break;
					wordEnd++;
				}
				SearchString = SearchString.Substring(0,wordStart) + SearchString.Substring(wordEnd);
			}
			int start = 0;
			while(true) {
				int braceAt = SearchString.IndexOf('{',start);
				if (braceAt == -1)
					break;
				// A brace at the start is treated as if a space came before it, so braceAt-1 below
				// is 0.
				if (braceAt == 0)
					braceAt++;
				else if (SearchString[braceAt-1] != ' ') {
					start = braceAt+1;
					continue;
				}
				int end = braceAt+1;
				// a lone "{" leaves nothing to look at
				if (end > SearchString.Length)
					break;
				while(end < SearchString.Length) {
					if (SearchString[end] == ' ') {
						break;
					}
					end++;
				}
				// Only a token that ends in '}' is removed. "{m420" on its own is skipped, because
				// the scan stops at the first space.
				if (SearchString[end-1] != '}') {
					start = braceAt+1;
					continue;
				}
				// The removal starts at the space before the brace, so "foo {m420}" becomes "foo".
				SearchString = SearchString.Substring(0,braceAt-1) + SearchString.Substring(end);
			}
		}
	}
}
