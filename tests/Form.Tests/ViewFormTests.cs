/*
 * Runs the example forms end to end on the site. Each test imports a form definition through the
 * controller, loads the module's page with a cookie-keeping client, finds fields by regex in the
 * rendered HTML, posts the page back, and then reads the stored result sets through the controller
 * to check what was saved. Open must run before Field, Submit or Click, since they use the module,
 * path and page it sets. Field also needs the question ids that Import records. Newest takes the
 * highest result set id of a form, so it depends on the tests running one at a time, as
 * SiteClient's assembly attribute makes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using belmerix.Data.Form;
using Xunit;

// The example form filled in and submitted through its view on the example site (started by
// site/start.sh), where module 1 on page 1 is a form module.
public class ViewFormTests
{
	/// <summary>
	/// Base64 image bytes uploaded as the photo answer; the tests check only the stored file's
	/// content type and whether a thumbnail exists.
	/// </summary>
	const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGP4z8AARww4OQD1MQv1NXv7ggAAAABJRU5ErkJggg==";

	SiteClient client = new SiteClient();
	FormController fc = new FormController();
	/// <summary>
	/// Keys are "moduleId/questionIdName", such as "1/name". Field needs the database id because
	/// rendered field names carry it rather than the question's name. Each Import overwrites the
	/// entries, so the map follows a reimport.
	/// </summary>
	Dictionary<string, int> questionIds = new Dictionary<string, int>();
	/// <summary>
	/// module, path and page hold the state of the last Open; Submit, Field and Click post back or
	/// search this page.
	/// </summary>
	int module;
	string path, page;

	// Module 1 holds the example form "contact", module 4 the profile form "profile".
	public ViewFormTests()
	{
		// Both example forms are reimported before every test, so a test that imported a changed
		// definition does not leak it into the next.
		Import(4, "example-profile.xml");
		Import(1, "example-form.xml");
	}

	/// <summary>Imports an example form, with another form type and with changes: pairs of a pattern and its replacement.</summary>
	void Import(int moduleId, string file, string formType = null, params string[] changes)
	{
		string content = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
		// Rewrites every <FormType> element holding digits to the given type.
		if (formType != null)
			content = Regex.Replace(content, "<FormType>\\d+</FormType>", "<FormType>" + formType + "</FormType>");
		// changes is read as pattern/replacement pairs. Singleline lets ".*?" span lines of the
		// XML, so a pattern can run from a question's id to a later element of that question.
		for (int i = 0; i < changes.Length; i += 2)
			content = Regex.Replace(content, changes[i], changes[i + 1], RegexOptions.Singleline);
		// Imports straight through the controller rather than the admin page. It then walks the
		// form's groups and questions to record each question's id.
		fc.ImportModule(moduleId, content, "1.0", 1);
		foreach (GroupInfo group in fc.GetGroups(fc.GetForm(moduleId).FormId))
			foreach (QuestionInfo question in fc.GetQuestions(group.GroupId))
				questionIds[moduleId + "/" + question.QuestionIdName] = question.QuestionId;
	}

	/// <summary>
	/// The page id equals the module id. query is appended as given, so it must start with "?":
	/// Open(4, "?add=3") loads "/tabid/4/Default.aspx?add=3".
	/// </summary>
	void Open(int moduleId = 1, string query = "")
	{
		module = moduleId;
		path = "/tabid/" + module + "/Default.aspx" + query;
		page = client.Get(path);
	}

	/// <summary>The name of a question's field whose name ends so.</summary>
	string Field(string question, string ending = "")
	{
		// Matches a name attribute containing "$Question_<n>_<n>_<id>$", then anything, then the
		// escaped ending. The first such field on the page wins, so with no ending the question's
		// first field is taken. An unknown question throws KeyNotFoundException before the assert.
		Match field = Regex.Match(page, "name=\"([^\"]*\\$Question_\\d+_\\d+_" + questionIds[module + "/" + question] + "\\$[^\"]*" + Regex.Escape(ending) + ")\"");
		// The message names the question and ending, so a failure shows which field was not found.
		Assert.True(field.Success, question + ending);
		return field.Groups[1].Value;
	}

	HttpResponseMessage Submit(Dictionary<string, string> fields, HttpContent upload = null)
	{
		// Adds the submit button's name so the post counts as a Submit click. This also changes
		// the caller's dictionary.
		fields["Module" + module + "$btnSubmit"] = "Submit";
		// The upload's field name is looked up only when there is an upload, and it always goes to
		// the photo question.
		return client.Post(path, page, fields, upload, upload != null ? Field("photo") : null);
	}

	string SubmitText(Dictionary<string, string> fields)
	{
		// SiteClient does not follow redirects, so after a successful submit this is the redirect
		// response's body.
		return Submit(fields).Content.ReadAsStringAsync().Result;
	}

	/// <summary>The newest result set of a form and its answers, by question and option.</summary>
	ResultSetInfo Newest(out Dictionary<string, string> answers, string form = "contact")
	{
		// Picks the set with the highest id as the newest. Last throws if the form has no sets.
		ResultSetInfo set = fc.GetResultSets(form, 0, false, null).OrderBy(s => s.ResultsetId).Last();
		// Keys are question and option joined by "/": "name/" for a plain answer,
		// "interests/other" for text typed for an option. ToDictionary throws on a repeated key.
		answers = fc.GetResultsForResultSetId(set.ResultsetId).ToDictionary(r => r.QuestionIdName + "/" + r.QuestionOptionIdName, r => r.ResultValue);
		return set;
	}

	[Fact]
	public void AVisitorSubmitsEveryQuestionType()
	{
		// A fresh client is not signed in, so this is the visitor's view of module 1.
		Open();
		Assert.DoesNotContain("=UserInfo.DisplayName", page);
		// Checkbox options are addressed by their ending, such as "_birds", and typed text by
		// "_specify_other". The radio value for visits is read from the page because it carries
		// generated ids.
		HttpResponseMessage response = Submit(new Dictionary<string, string> {
			{ Field("name"), "Carl Visitor" }, { Field("email"), "carl@example.org" }, { Field("notes"), "Otters & herons" },
			{ Field("age"), "42" }, { Field("country"), "France" }, { Field("newsletter", "_yes"), "on" },
			{ Field("interests", "_birds"), "on" }, { Field("interests", "_other"), "on" }, { Field("interests", "_specify_other"), "badgers" },
			{ Field("visits"), Regex.Match(page, "value=\"(form_\\d+_sel_\\d+_some)\"").Groups[1].Value }, { Field("donation"), "5.50" },
			{ Field("check"), Challenge() }, { Field("extra", "txtExtra"), "by the mill" } },
			new ByteArrayContent(Convert.FromBase64String(Png)));
		// A 302 redirect to the thanks page marks an accepted submission.
		Assert.Equal(HttpStatusCode.Found, response.StatusCode);
		Assert.Equal("/thanks.html?form=contact&sent=1", response.Headers.Location.OriginalString);

		Dictionary<string, string> answers;
		ResultSetInfo set = Newest(out answers);
		Assert.True(set.Validates && set.Authorised);
		// Visitors are stored with user id -1.
		Assert.Equal(-1, set.UserId);
		Assert.Equal("Carl Visitor", answers["name/"]);
		Assert.Equal("Otters & herons", answers["notes/"]);
		Assert.Equal("42", answers["age/"]);
		Assert.Equal("France", answers["country/"]);
		Assert.Equal("Yes", answers["newsletter/"]);
		// The checked options are joined by commas, with the typed text in place of Other: Birds
		// plus other "badgers" gives "Birds,badgers". The typed text is also kept under the
		// "other" option.
		Assert.Equal("Birds,badgers", answers["interests/"]);
		Assert.Equal("badgers", answers["interests/other"]);
		Assert.Equal("Some", answers["visits/some"]);
		Assert.Equal("5.50", answers["donation/"]);
		// source and SubmitTime are not posted by the test, so the site fills them in.
		Assert.Equal("web", answers["source/"]);
		Assert.Equal("by the mill", answers["extra/"]);
		Assert.True(DateTime.Parse(answers["SubmitTime/"]) > DateTime.Now.AddMinutes(-5));
		// The upload is stored as a .jpg under the form's portal folder, and it is served with a
		// JPEG content type.
		Assert.Matches("^/Portals/0/belmerix.Data/contact/photo_.*\\.jpg$", answers["photo/"]);
		Assert.Equal("image/jpeg", client.Response(answers["photo/"]).Content.Headers.ContentType.MediaType);

		// The form mails its answers (to the site's pickup folder).
		string mail = File.ReadAllText(new DirectoryInfo("/tmp/belmerix-site/mail").GetFiles().OrderBy(f => f.LastWriteTimeUtc).Last().FullName);
		// The newest file in the pickup folder by write time is taken as this submission's mail.
		Assert.Contains("To: riverside@example.org", mail);
		Assert.Contains("Your name: Carl Visitor", mail);
	}

	[Fact]
	public void ASignedInUserAmendsTheirEarlierAnswers()
	{
		// Signs in through the login page with the user id; the client's cookie keeps the session
		// for later requests.
		client.SignIn(4);
		// A unique town lets the asserts tell this run's answer from earlier ones.
		string town = "Town" + Guid.NewGuid().ToString("N").Substring(0, 6);
		Open(4);
		Assert.Matches("value=\"bob\"[^>]*disabled=\"disabled\"", page);
		Assert.Contains("Thank you.", SubmitText(new Dictionary<string, string> { { Field("town"), town } }));
		Dictionary<string, string> answers;
		ResultSetInfo first = Newest(out answers, "profile");
		Assert.Equal(town, answers["town/"]);
		// The email is not posted; it is stored from the signed-in user's account.
		Assert.Equal("bob@example.org", answers["email/"]);

		Open(4);
		Assert.Matches("title=\"You have already filled in this form.\"[^>]*>Amend Form</span>", page);
		Assert.Matches("value=\"" + town + "\"", page);
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "2" } });
		// Amending stores a new set with a higher id rather than overwriting the first.
		Assert.True(Newest(out answers, "profile").ResultsetId > first.ResultsetId);
		Assert.Equal(town + "2", answers["town/"]);
	}

	[Fact]
	public void AVisitorRegistersThroughTheProfileFormOnceForAnEmail()
	{
		// A unique user name and email keep the registration from being refused on a rerun.
		string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Open(4);
		Assert.Contains("This form will register you at this site.", page);
		Dictionary<string, string> answers = new Dictionary<string, string> {
			{ Field("username"), name }, { Field("email"), name + "@example.org" }, { Field("firstname"), "Dora" }, { Field("town"), "Weirton" } };
		Assert.Contains("Thank you.", SubmitText(answers));
		// Registering signs the new user in on this same client session.
		Assert.Contains("Signed in as " + name, client.Get("/tabid/4/Default.aspx"));
		Dictionary<string, string> stored;
		ResultSetInfo set = Newest(out stored, "profile");
		Assert.Equal(name, set.UserName);
		Assert.True(set.UserId > 4);
		Assert.Equal("Dora", stored["firstname/"]);
		// The new user is mailed about the registration (to the site's pickup folder).
		Assert.Contains(Directory.GetFiles("/tmp/belmerix-site/mail"),
			f => File.ReadAllText(f).Contains("To: " + name + "@example.org") && File.ReadAllText(f).Contains("the user name " + name));

		// A new client has no session cookie, so this is a visitor again. The answers are reposted
		// with another user name but the same email.
		client = new SiteClient();
		Open(4);
		answers[Field("username")] = name + "x";
		Assert.Contains("There is already a user with this email.", SubmitText(answers));
		// The newest id is unchanged, so the refused registration stored nothing.
		Assert.Equal(set.ResultsetId, Newest(out stored, "profile").ResultsetId);

		// Without the Register flag, the profile form is for signed-in users only.
		Import(4, "example-profile.xml", "1");
		// Reimports the profile form with its type set to "1".
		Open(4);
		Assert.Contains("Not logged in", page);
		Assert.DoesNotContain("btnSubmit", page);
	}

	[Fact]
	public void ShowsWhatIsWrongAndStoresTheAnswersAsNotValid()
	{
		client.SignIn(3);
		Open();
		// A signed-in user's email comes from the user and can't be changed.
		Assert.Matches("value=\"ann@example.org\"[^>]*disabled=\"disabled\"", page);
		// An empty name and an out-of-range age make the page come back with a list of errors
		// instead of a redirect.
		string shown = Submit(new Dictionary<string, string> { { Field("name"), "" }, { Field("age"), "7000" } }).Content.ReadAsStringAsync().Result;
		Assert.Contains("Sorry, please fill in and check the fields below<ul><li>Your name <i>required</i></li>", shown);
		Assert.Contains("<li>Age <i>", shown);

		Dictionary<string, string> answers;
		ResultSetInfo set = Newest(out answers);
		// Invalid answers are still stored, flagged as not validating.
		Assert.False(set.Validates);
		Assert.Equal("ann", set.UserName);
		Assert.Equal("ann@example.org", answers["email/"]);

		// Visitors answer the captcha; a wrong answer stores nothing.
		client.SignIn(-1);
		Open();
		Assert.Contains("Answer did not match the challenge value", Submit(new Dictionary<string, string> { { Field("check"), "1" } }).Content.ReadAsStringAsync().Result);
		// The challenge is the one the page showed, not a number the browser sends with the answer.
		Open();
		// Even posting the page's own hidden "_js" captcha field with a matching answer must fail.
		string hidden = Regex.Match(page, "NAME='(form_\\d+_captcha_\\d+_js)'").Groups[1].Value;
		Assert.Contains("Answer did not match the challenge value", SubmitText(new Dictionary<string, string> { { Field("check"), "123" }, { hidden, "123" } }));
		// The newest id is still the invalid set stored above, so neither wrong captcha answer
		// stored anything.
		Assert.Equal(set.ResultsetId, Newest(out answers).ResultsetId);
	}

	/// <summary>The number that the page's captcha asks for.</summary>
	string Challenge()
	{
		// Reads the number from the page's script variable cfm; an empty string comes back if the
		// page has none.
		return Regex.Match(page, "var cfm = (\\d+);").Groups[1].Value;
	}

	[Fact]
	public void ASignedInUserSeesTheirChoicesAgainAndEachQuestionsOptionsHold()
	{
		// Visits (its last option with typed text) is required when the age is 2; several countries may
		// be chosen, France at first, and one must be; the photo gets no thumbnail; the extra control is
		// missing.
		Import(1, "example-form.xml", null,
			"<DependsOnQuestionIdName>member<", "<DependsOnQuestionIdName>age<", "<ComparisonValue>member<", "<ComparisonValue>2<",
			"(many</QuestionOptionIdName>\\s*<QuestionOption>3</QuestionOption>\\s*<Specify>)False", "${1}True",
			"(country</QuestionIdName>\\s*<DisplayStyle>vert</DisplayStyle>\\s*<Required>)False(.*?<DefaultValue>)(</DefaultValue>.*?)(</question>)",
			"${1}True${2}France${3}" + Option("SelectionMode", "multiple") + "${4}",
			"(<QuestionIdName>photo</QuestionIdName>.*?)(<questionoption>)", "${1}" + Option("ImageGenerateThumbnail", "false") + "${2}",
			"ExtraQuestion.ascx", "Missing.ascx");
		// The changed form is imported above; user 4 signs in to fill it.
		client.SignIn(4);
		Open();
		// The missing control shows up in the page as a Page_Load error message, with no <pre>
		// block in the page.
		Assert.Contains("Control.<b>Page_Load:</b>", page);
		Assert.DoesNotContain("<pre>", page);
		HttpResponseMessage response = Submit(new Dictionary<string, string> {
			{ Field("name"), "Bob Jones" }, { Field("age"), "12" }, { Field("country"), "France" },
			{ Field("interests", "_other"), "on" }, { Field("interests", "_specify_other"), "badgers" } },
			new ByteArrayContent(Convert.FromBase64String(Png)));
		// With age 12 the visits question is not required, so the form is accepted without it.
		Assert.Equal(HttpStatusCode.Found, response.StatusCode);
		Dictionary<string, string> answers;
		Newest(out answers);
		Assert.Equal("France", answers["country/"]);
		Assert.Equal(HttpStatusCode.OK, client.Response(answers["photo/"]).StatusCode);
		// Thumbnails are turned off, so the "_Thumbnail" file next to the photo is not found.
		Assert.Equal(HttpStatusCode.NotFound, client.Response(answers["photo/"].Replace(".jpg", "_Thumbnail.jpg")).StatusCode);

		Open();
		// The signed-in user's earlier "other" choice is checked again.
		Assert.Matches("type=\"checkbox\" [^>]*_other\"[^>]* checked=\"checked\"", page);
		// Age 2 makes visits required, so the "many" option and its typed text are sent.
		Submit(new Dictionary<string, string> { { Field("name"), "Bob Jones" }, { Field("age"), "2" }, { Field("visits"), Regex.Match(page, "value=\"(form_\\d+_sel_\\d+_many)\"").Groups[1].Value }, { Field("visits", "_specify_many"), "weekly" } });
		Newest(out answers);
		Assert.Equal("weekly", answers["visits/many"]);
		Open();
		Assert.Matches("_many\"[^>]* checked=\"checked\"", page);
	}

	static string Option(string name, string value)
	{
		// Builds a questionoption element. The regex changes above splice it into a question's XML
		// to set an option such as SelectionMode.
		return "<questionoption><QuestionOptionIdName>" + name + "</QuestionOptionIdName><QuestionOption>" + value + "</QuestionOption><Specify>False</Specify><Checked>False</Checked><Javascript></Javascript></questionoption>";
	}

	[Fact]
	public void APasswordIsNeverShown()
	{
		// Imports the profile form with type "33" and replaces every "Profile.LastName" with
		// "Password". Later the lastname field shows as a password input.
		Import(4, "example-profile.xml", "33", "Profile.LastName", "Password");
		string secret = "Secret" + Guid.NewGuid().ToString("N").Substring(0, 6);
		client.SignIn(2);
		// User 2 opens the form with "?add=3"; the stored set is asserted to be authorised.
		Open(4, "?add=3");
		SubmitText(new Dictionary<string, string> { { Field("town"), "Weirton" }, { Field("lastname"), secret } });
		Dictionary<string, string> answers;
		Assert.True(Newest(out answers, "profile").Authorised);
		Assert.Equal(secret, answers["lastname/"]);

		// Ann's next answers wait for moderation; the authorised ones are shown before them.
		client.SignIn(3);
		Open(4);
		SubmitText(new Dictionary<string, string> { { Field("town"), "Weirton" } });
		Open(4);
		Assert.Contains("type=\"password\"", page);
		Assert.Contains("Previously:", page);
		// The password input and "Previously:" appear, but the stored secret never shows in the
		// page.
		Assert.DoesNotContain(secret, page);
	}

	/// <summary>Posts the page back as a click on the administrator's link for a set.</summary>
	void Click(int resultSetId, string text)
	{
		// Finds the row by its "?amend=<id>" link, then the first __doPostBack link after it whose
		// text is exactly the given text. Because of the closing "<", "Delete" does not match
		// "Delete for good". The target sits between HTML-encoded quotes.
		string target = Regex.Match(page, "\\?amend=" + resultSetId + "\">Amend</a>.*?__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">" + text + "<", RegexOptions.Singleline).Groups[1].Value;
		Assert.NotEqual("", target);
		// The page is replaced so the next Click or search posts back the new state.
		page = client.PostText(path, page, new Dictionary<string, string> { { "__EVENTTARGET", target } });
	}

	[Fact]
	public void AnAdministratorAuthorisesAnswersWaitingForModeration()
	{
		// With type "33", the form stores the signed-in user's answers unauthorised.
		Import(4, "example-profile.xml", "33");
		string town = "Town" + Guid.NewGuid().ToString("N").Substring(0, 6);
		// Two clients keep separate sessions. Swapping the client field chooses whose session Open
		// and Submit use.
		SiteClient ann = client, admin = new SiteClient();
		ann.SignIn(3);
		admin.SignIn(2);
		Open(4);
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "1" } });
		Dictionary<string, string> answers;
		ResultSetInfo waiting = Newest(out answers, "profile");
		Assert.False(waiting.Authorised);
		// The view module shows nothing for an unauthorised set.
		Assert.Contains("There is nothing to show here.", client.Get("/tabid/3/Default.aspx?ResultSetId=" + waiting.ResultsetId));

		client = admin;
		Open(4);
		Assert.Contains("?moderate=" + waiting.ResultsetId + "\">ann", page);
		Open(4, "?moderate=" + waiting.ResultsetId);
		Assert.Matches("value=\"" + town + "1\"", page);
		// Resubmitting through the moderate link stores a new, authorised set under the original
		// user.
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "1" } });
		ResultSetInfo authorised = Newest(out answers, "profile");
		Assert.True(authorised.Authorised);
		Assert.Equal("ann", authorised.UserName);
		Assert.Equal(town + "1", answers["town/"]);
		Assert.Contains("Sent by ann", client.Get("/tabid/3/Default.aspx?ResultSetId=" + authorised.ResultsetId));
		Open(4);
		// With nothing waiting, the admin's page has no moderate links.
		Assert.DoesNotContain("?moderate=", page);

		// The next answers wait again, and show the authorised ones before them.
		client = ann;
		Open(4);
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "2" } });
		client = admin;
		// Newest here is the set just submitted and waiting.
		Open(4, "?moderate=" + Newest(out answers, "profile").ResultsetId);
		Assert.Matches("value=\"" + town + "2\"", page);
		Assert.Matches("Previously: <span[^>]*>" + town + "1</span>", page);
	}

	[Fact]
	public void AnAdministratorAddsAmendsDeletesRestoresAndFindsSets()
	{
		string town = "Town" + Guid.NewGuid().ToString("N").Substring(0, 6);
		client.SignIn(2);
		// "?add=4" stores the set under user 4, not the signed-in user 2.
		Open(4, "?add=4");
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "A" } });
		Dictionary<string, string> answers;
		ResultSetInfo added = Newest(out answers, "profile");
		Assert.Equal("bob", added.UserName);
		Assert.Equal(town + "A", answers["town/"]);

		// Amending through "?amend=" keeps the set's user.
		Open(4, "?amend=" + added.ResultsetId);
		Assert.Matches("value=\"" + town + "A\"", page);
		SubmitText(new Dictionary<string, string> { { Field("town"), town + "B" } });
		ResultSetInfo amended = Newest(out answers, "profile");
		Assert.Equal("bob", amended.UserName);
		Assert.Equal(town + "B", answers["town/"]);

		Open(4);
		Click(amended.ResultsetId, "Delete");
		// A deleted set is no longer returned when the third argument is false.
		Assert.DoesNotContain(fc.GetResultSets("profile", 0, false, null), rs => rs.ResultsetId == amended.ResultsetId);
		Assert.DoesNotContain("?amend=" + amended.ResultsetId + "\"", page);
		// Showing deleted sets brings the row back so its Restore link can be clicked.
		page = client.PostText(path, page, new Dictionary<string, string> { { "Module4$chkShowDeleted", "on" }, { "Module4$btnSearch", "Find answers" } });
		Click(amended.ResultsetId, "Restore");
		Assert.Contains(fc.GetResultSets("profile", 0, false, null), rs => rs.ResultsetId == amended.ResultsetId);
		Click(amended.ResultsetId, "Delete for good");
		// After "Delete for good" the set is gone even with the third argument true.
		Assert.DoesNotContain(fc.GetResultSets("profile", 0, true, null), rs => rs.ResultsetId == amended.ResultsetId);

		// The user search lists only the matching user's sets.
		page = client.PostText(path, page, new Dictionary<string, string> { { "Module4$txtUserSearch", "bob" }, { "Module4$btnSearch", "Find answers" } });
		Assert.Contains("?amend=" + added.ResultsetId + "\"", page);
		Assert.DoesNotContain("<td>ann</td>", page);
		page = client.PostText(path, page, new Dictionary<string, string> { { "Module4$txtUserSearch", "nobody" }, { "Module4$btnSearch", "Find answers" } });
		// A search with no match shows the empty-list message.
		Assert.Contains(">No result sets.</span>", page);
	}
}
