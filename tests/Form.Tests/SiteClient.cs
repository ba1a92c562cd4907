using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

// The tests share the site and its modules, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A browser on the example site (started by site/start.sh): keeps its session cookie, posts pages back.</summary>
class SiteClient
{
	public const string Site = "http://127.0.0.1:8090";

	HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

	public HttpResponseMessage Response(string path)
	{
		return client.GetAsync(Site + path).Result;
	}

	public string Get(string path)
	{
		return client.GetStringAsync(Site + path).Result;
	}

	public void SignIn(int userId)
	{
		Response("/Login.aspx?UserId=" + userId);
	}

	/// <summary>Posts a page back to its address with its hidden fields and the given fields, as a browser would.</summary>
	public HttpResponseMessage Post(string path, string page, Dictionary<string, string> fields, HttpContent upload = null, string uploadField = null)
	{
		MultipartFormDataContent content = new MultipartFormDataContent();
		foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" (?:name=\"([^\"]+)\" id=\"[^\"]*\"|id=\"[^\"]*\" name=\"([^\"]+)\") value=\"([^\"]*)\""))
		{
			string name = hidden.Groups[1].Value + hidden.Groups[2].Value;
			if (!fields.ContainsKey(name))
				content.Add(new StringContent(WebUtility.HtmlDecode(hidden.Groups[3].Value)), name);
		}
		foreach (KeyValuePair<string, string> field in fields)
			content.Add(new StringContent(field.Value), field.Key);
		if (upload != null)
			content.Add(upload, uploadField, "upload.png");
		return client.PostAsync(Site + path, content).Result;
	}

	public string PostText(string path, string page, Dictionary<string, string> fields)
	{
		return Post(path, page, fields).Content.ReadAsStringAsync().Result;
	}

	/// <summary>Imports content into a module through the site's admin page; returns the module's export after it.</summary>
	public string Import(int moduleId, string content)
	{
		string page = Get("/Admin/ImportExport.aspx");
		string shown = PostText("/Admin/ImportExport.aspx", page, new Dictionary<string, string> { { "ModuleId", moduleId.ToString() }, { "Content", content }, { "ImportButton", "Import" } });
		Xunit.Assert.Contains("Imported into module " + moduleId, shown);
		return WebUtility.HtmlDecode(Regex.Match(shown, "<textarea[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
	}
}
