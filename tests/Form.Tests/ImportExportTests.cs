/*
 * Imports an example form's XML into one module through FormController and exports it. The test
 * then imports that export into a second module and requires both exports to be equal. A second
 * test checks that refused imports throw and leave the module's existing form, groups and
 * questions as they were. Each test uses its own module ids, 9101 to 9103.
 */
using System;
using System.IO;
using belmerix.Data.Form;
using Xunit;

// A form defined by importing its XML into a module, and exported again, through the module's
// IPortable controller on MariaDB.
public class ImportExportTests
{
	/// <summary>
	/// The example is read from beside the test assembly once, when the class is first used.
	/// </summary>
	static readonly string Example = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example-form.xml"));

	[Fact]
	public void ExportsWhatWasImportedAndImportsItsOwnExport()
	{
		FormController fc = new FormController();
		fc.ImportModule(9101, Example, "1.0", 1);
		string export1 = fc.ExportModule(9101);
		fc.ImportModule(9102, export1, "1.0", 1);
		string export2 = fc.ExportModule(9102);
		// Equal exports show that importing an export reproduces everything the export writes.
		Assert.Equal(export1, export2);
		// The ampersand in the thank-you URL stays escaped in the exported XML.
		Assert.Contains("<ThankYouUrl>/thanks.html?form=contact&amp;sent=1</ThankYouUrl>", export2);
		Assert.Contains("<QuestionTypeName>radiobuttons</QuestionTypeName>", export2);
		Assert.Contains("<DependsOnQuestionIdName>member</DependsOnQuestionIdName>", export2);
		FormInfo form = fc.GetForm(9102);
		Assert.Equal("contact", form.FormIdName);
		Assert.Equal(3, fc.GetGroups(form.FormId).Count);
	}

	[Fact]
	public void RefusesXmlWithoutAFormOrWithABadIdNameAndKeepsTheFormItHad()
	{
		FormController fc = new FormController();
		fc.ImportModule(9103, Example, "1.0", 1);
		// XML whose root is not the form element is refused with an exception.
		Assert.ThrowsAny<Exception>(() => fc.ImportModule(9103, "<Other_Form><FormType>2</FormType></Other_Form>", "1.0", 1));
		// A FormIdName containing a space fails validation, and the exception message contains
		// verify fail.
		Exception e = Assert.ThrowsAny<Exception>(() => fc.ImportModule(9103, Example.Replace("<FormIdName>contact</FormIdName>", "<FormIdName>contact form</FormIdName>"), "1.0", 1));
		Assert.Contains("verify fail", e.Message);
		// A Required value of No cannot be read as a boolean and throws a FormatException.
		Assert.ThrowsAny<FormatException>(() => fc.ImportModule(9103, Example.Replace("<Required>False</Required>", "<Required>No</Required>"), "1.0", 1));
		// After the three refused imports, module 9103 still has the example's form, its three
		// groups and the five questions of the first group.
		FormInfo form = fc.GetForm(9103);
		Assert.Equal("contact", form.FormIdName);
		Assert.Equal(3, fc.GetGroups(form.FormId).Count);
		Assert.Equal(5, fc.GetQuestions(fc.GetGroups(form.FormId)[0].GroupId).Count);
	}
}
