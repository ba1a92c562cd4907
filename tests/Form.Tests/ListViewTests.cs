using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using belmerix.Data.Form;
using Xunit;

// The list module (module 2 on page 2, module 5 on page 5) and the view module (module 3 on page 3)
// of the example site, over result sets stored through the form module's controller.
public class ListViewTests
{
	static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
	SiteClient client = new SiteClient();
	FormController fc = new FormController();

	/// <summary>Stores a valid set of a form for a user, with the given answers; returns its id.</summary>
	int Store(string form, int userId, string userName, bool authorised, params string[] answers)
	{
		int id = fc.AddResultSet(form, 0, userId, userName, "en", true, authorised, "127.0.0.1", "Test");
		for (int i = 0; i < answers.Length; i += 2)
			fc.AddResult(id, "about", answers[i], "", answers[i + 1]);
		return id;
	}

	/// <summary>The example list's settings, for a form of its own.</summary>
	static string ListSettings(string form)
	{
		return File.ReadAllText(Path.Combine(Base, "example-list.xml")).Replace("<FormId>contact</FormId>", "<FormId>" + form + "</FormId>");
	}

	[Fact]
	public void ListsTheSetsThroughTheTemplateWithFilterSortAndLinks()
	{
		string form = "list" + Guid.NewGuid().ToString("N").Substring(0, 8);
		client.Import(2, ListSettings(form));
		int ann = Store(form, 3, "ann", true, "name", "Ann", "country", "Spain");
		int bob = Store(form, 4, "bob", true, "name", "Bob", "country", "Norway");
		Store(form, 4, "bob", false, "name", "Bob unauthorised");
		Store("profile", 3, "ann", true, "town", "Millbrook");

		string page = client.Get("/tabid/2/Default.aspx");
		Assert.Contains("<a href=\"/tabid/3/Default.aspx?ResultSetId=" + bob + "&PageIndex=0\">Bob</a>\n(Norway; home town: ", page);
		Assert.Contains("<a href=\"/tabid/3/Default.aspx?ResultSetId=" + ann + "&PageIndex=0\">Ann</a>\n(Spain; home town: Millbrook)", page);
		Assert.DoesNotContain("unauthorised", page);
		Assert.True(page.IndexOf(">Bob<") < page.IndexOf(">Ann<"), "newest first");

		// The sample filter keeps the entries whose country holds the text, and sorts by country.
		string filtered = client.PostText("/tabid/2/Default.aspx", page, new Dictionary<string, string> { { "Module2$ctl00$txtCountry", "pa" }, { "Module2$ctl00$btnFilter", "Filter" } });
		Assert.Contains(">Ann<", filtered);
		Assert.DoesNotContain(">Bob<", filtered);
		string sorted = client.PostText("/tabid/2/Default.aspx", page, new Dictionary<string, string> { { "__EVENTTARGET", "Module2$grdList" }, { "__EVENTARGUMENT", "Sort$UserName" } });
		Assert.True(sorted.IndexOf(">Ann<") < sorted.IndexOf(">Bob<"), "sorted by user");

		// The row's link shows the set through the view module.
		Assert.Contains("Sent by ann", client.Get("/tabid/3/Default.aspx?ResultSetId=" + ann + "&PageIndex=0"));
	}

	[Fact]
	public void ListsAProfileFormOnceForEachUser()
	{
		client.Import(4, File.ReadAllText(Path.Combine(Base, "example-profile.xml")));
		client.Import(5, ListSettings("profile").Replace("ExampleItemTemplate.ascx", "DefaultItemTemplate.ascx"));
		int bob = Store("profile", 4, "bob", true, "town", "Oldbridge");
		int ann = Store("profile", 3, "ann", true, "town", "Millbrook");
		Assert.Contains("ResultSetId=" + ann + "&", client.Get("/tabid/5/Default.aspx"));
		int ann2 = Store("profile", 3, "ann", true, "town", "Newmill");
		string page = client.Get("/tabid/5/Default.aspx");
		Assert.Contains("ResultSetId=" + ann2 + "&", page);
		Assert.Contains("ResultSetId=" + bob + "&", page);
		Assert.DoesNotContain("ResultSetId=" + ann + "&", page);

		// Both of ann's sets have been listed; with the newer one deleted, a list of another form shows
		// her home town from the one before it.
		fc.SetResultSetDeletedFlag(ann2, true);
		string form = "list" + Guid.NewGuid().ToString("N").Substring(0, 8);
		client.Import(2, ListSettings(form));
		Store(form, 3, "ann", true, "name", "Ann");
		Assert.Contains("home town: Millbrook)", client.Get("/tabid/2/Default.aspx"));
	}

	[Fact]
	public void ExportsWhatItImportsAndImportsItsOwnExport()
	{
		string export1 = client.Import(2, ListSettings("contact").Replace("<CssClass>belmerix_List</CssClass>", "<CssClass>wide &amp; tall</CssClass>"));
		Assert.Contains("<DisplayPage>3</DisplayPage>", export1);
		Assert.Contains("<CssClass>wide &amp; tall</CssClass>", export1);
		Assert.Equal(export1, client.Import(2, export1));
	}

	[Fact]
	public void ViewsASetByItsIdOrItsUserWhenAuthorised()
	{
		client.Import(1, File.ReadAllText(Path.Combine(Base, "example-form.xml")));
		int bob = Store("contact", 4, "bob", true, "name", "Bob", "notes", "Otters <seen>");
		string view = client.Get("/tabid/3/Default.aspx?ResultSetId=" + bob).Replace("\n", "");
		Assert.Contains("Sent by bob", view);
		Assert.Contains("<dt>Your name</dt><dd>Bob</dd>", view);
		Assert.Contains("<dt>Notes</dt><dd>Otters &lt;seen&gt;</dd>", view);
		Assert.Contains("<dt>Your name</dt><dd>Bob</dd>", client.Get("/tabid/3/Default.aspx?UserId=4").Replace("\n", ""));

		int waiting = Store("contact", 4, "bob", false, "name", "Bob waiting");
		Assert.Contains("There is nothing to show here.", client.Get("/tabid/3/Default.aspx?ResultSetId=" + waiting));
		Assert.Contains("<dd>Bob</dd>", client.Get("/tabid/3/Default.aspx?UserId=4"));
		Assert.Contains("There is nothing to show here.", client.Get("/tabid/3/Default.aspx?ResultSetId=999999"));
	}
}
