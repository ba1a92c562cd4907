/*
 * Runs the built TextExtractTest program under mono on sample files and checks what it prints: the
 * sorted word list, fields taken from document properties, the AllText line and the number Parse()
 * returned. Run is also used by IndexSearchTests to start Findex. Some tests work on a temporary
 * copy of a sample: either under an ending that does not fit its content, or with its summary
 * stream renamed. Each copy is deleted in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

// TextExtractTest run as a user runs it, one file a process: the extractor's text budget is
// process-wide.
public class ExtractTests
{
	/// <summary>
	/// Sample files are looked up in a data folder beside the test assembly.
	/// </summary>
	static string Data(string name)
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
	}

	internal static string Run(string program, string args)
	{
		int exit;
		// This overload is for callers that need only the output; the exit code is dropped.
		return Run(program, args, out exit);
	}

	/// <summary>Runs one of the built programs under mono; returns what it printed.</summary>
	internal static string Run(string program, string args, out int exit, string workingDirectory = "", string language = null)
	{
		// The program path is quoted here, but args are passed as given, so callers quote their
		// own paths.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + args);
		// An empty working directory leaves the child in the test process's current folder.
		start.WorkingDirectory = workingDirectory;
		if (language != null)
			start.EnvironmentVariables["LANG"] = language;
		// UseShellExecute must be false for the redirections below and for EnvironmentVariables to
		// take effect.
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		using (Process p = Process.Start(start))
		{
			// Both streams are read to their end before the wait, and stderr's text is appended
			// after stdout's.
			string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			// The wait is capped at sixty seconds; a child still running then fails the test with
			// "timed out".
			Assert.True(p.WaitForExit(60000), "timed out");
			exit = p.ExitCode;
			return output;
		}
	}

	static string Extract(string path, string language = null)
	{
		int exit;
		// Only the quoted file path is passed, and LANG is set only when a language is given.
		return Run("TextExtractTest.exe", "\"" + path + "\"", out exit, "", language);
	}

	/// <summary>
	/// Each row gives a sample, part of its word line, and two more strings that must appear. The
	/// words come out sorted, each followed by a space, and are matched as a substring, so the
	/// slides.ppt row, which has no trailing space, is a prefix match.
	/// </summary>
	[Theory]
	[InlineData("page.html", "café gardens in nests robin sings the wren ", "field: title: Garden Birds", "field: keywords: robin, wren")]
	[InlineData("less.html", "beavers otters ", "field: title: Less than", "AllText: otters < beavers")]
	[InlineData("note.txt", "about and beavers here line otters plain second text ", "field: title: Plain text about otters and beavers.", "Parse() returned 55")]
	[InlineData("scan.tif", "sbIndividualWords: \n", "field: description: Heron by the lake", "field: artist: Ann Smith")]
	[InlineData("text.doc", "and eat fish in otters rivers swim ", "field: title: Otter Report", "field: keywords: otter, river")]
	[InlineData("text.docx", "and eat fish in otters rivers swim ", "field: title: Otter Report", "field: keywords: otter river")]
	[InlineData("sheet.xls", "03 15 2024 42 otter wildlife ", "field: title: Animal Counts", "field: keywords: census")]
	[InlineData("sheet.xlsx", "03 15 2024 42 otter wildlife ", "field: title: Animal Counts", "field: keywords: census")]
	// Column B is hidden on the first sheet only; the second has a zero, a number and an inline string.
	[InlineData("sheets.xlsx", "0 2 5 beavers first kingfisher second shown ", "AllText: First shown Second 0 beavers 2.5 kingfisher", "Parse() returned 2177")]
	[InlineData("slides.ppt", "herons in lakes", "field: title: Heron Talk", "field: keywords: heron")]
	[InlineData("slides.pptx", "herons in lakes shallow wade ", "field: title: Heron Talk", "field: keywords: heron")]
	[InlineData("birds.pub", "dive for kingfishers minnows ", "field: title: Kingfisher Notes", "field: keywords: kingfisher, river")]
	[InlineData("text.pdf", "and eat fish in otters rivers swim ", "field: title: Otter Report", "field: keywords: otter, river")]
	[InlineData("unc.pdf", "and eat fish in otters rivers swim ", "field: title: Otter Report", "AllText: Otters swim in rivers and eat fish.")]
	[InlineData("diff.pdf", "café fish heron nest s ", "field: title: Differences Test", "AllText: Café fish Heron s\u2019 nest")]
	[InlineData("enc40.pdf", "and eat fish in otters rivers swim ", "field: title: Otter Report", "field: description: Wildlife")]
	[InlineData("enc128.pdf", "and eat fish in otters rivers swim ", "field: title: Otter Report", "field: description: Wildlife")]
	[InlineData("enc64.pdf", "in otters rivers swim ", "field: title: Otter Report", "AllText: Otters swim in rivers")]
	// The trailer's previous xref table is the same table.
	[InlineData("loopxref.pdf", "in otters rivers swim ", "field: title: Loop Test", "Parse() returned 789")]
	public void ExtractsWordsAndFields(string file, string words, string field1, string field2)
	{
		// Carriage returns are removed so the expected text matches whichever line ends the
		// program writes.
		string output = Extract(Data(file)).Replace("\r", "");
		// An Error: line fails the row even when the words came out.
		Assert.DoesNotContain("Error:", output);
		Assert.Contains(words, output);
		Assert.Contains(field1, output);
		Assert.Contains(field2, output);
	}

	/// <summary>
	/// Each row copies a file under an ending that does not fit its content. The program must print
	/// the named error, and Parse() must return -3, or -2 for an ending it does not know.
	/// </summary>
	[Theory]
	[InlineData("note.txt", ".xls", "Error: Not an Excel file")]
	[InlineData("note.txt", ".doc", "Error: Not a Word 97 or later file")]
	[InlineData("note.txt", ".ppt", "Error: Not a PowerPoint 97 or later file")]
	[InlineData("note.txt", ".pub", "Error: Not a Publisher file")]
	[InlineData("damaged.pdf", ".pdf", "Error: Not a PDF file - trailer not right")]
	[InlineData("looptree.pdf", ".pdf", "Error: ReadPagesTree: page tree node listed twice")]
	[InlineData("note.txt", ".xyz", "Error: Unrecognised file type")]
	public void ReportsAFileThatIsNotWhatItsEndingSays(string file, string ending, string error)
	{
		// A GUID in the name keeps runs from sharing a copy, and the ending chosen here decides
		// which parser the program tries.
		string copy = Path.Combine(Path.GetTempPath(), "extract-" + Guid.NewGuid().ToString("N") + ending);
		File.Copy(Data(file), copy);
		try {
			string output = Extract(copy);
			Assert.Contains(error, output);
			Assert.Contains(ending == ".xyz" ? "Parse() returned -2" : "Parse() returned -3", output);
		} finally {
			File.Delete(copy);
		}
	}

	[Theory]
	[InlineData("text.doc", "and eat fish in otters rivers swim ")]
	[InlineData("slides.ppt", "herons in lakes")]
	public void ReadsAnOfficeFileWithoutSummaryInformation(string file, string words)
	{
		// The summary stream is renamed, so the file has none.
		Encoding latin1 = Encoding.GetEncoding(28591), utf16 = Encoding.Unicode;
		// Latin-1 maps each byte to one char and back, so the bytes survive the round trip through
		// a string.
		string content = latin1.GetString(File.ReadAllBytes(Data(file)));
		string copy = Path.Combine(Path.GetTempPath(), "extract-" + Guid.NewGuid().ToString("N") + Path.GetExtension(file));
		// Compound-file stream names are stored in UTF-16, so the UTF-16 bytes of the name are
		// searched for. Changing only its last letter keeps the length, so nothing else in the
		// file moves.
		File.WriteAllBytes(copy, latin1.GetBytes(content.Replace(latin1.GetString(utf16.GetBytes("\u0005SummaryInformation")), latin1.GetString(utf16.GetBytes("\u0005SummaryInformatioX")))));
		try {
			string output = Extract(copy);
			Assert.DoesNotContain("Error:", output);
			Assert.Contains(words, output);
			// With no summary stream no title field is printed, yet the text still comes out.
			Assert.DoesNotContain("field: title:", output);
		} finally {
			File.Delete(copy);
		}
	}

	[Fact]
	public void ReadsAWorkbooksNumbersUnderACommaCulture()
	{
		// Under de_DE the cell value 2.5 prints as 2,5, so numbers in AllText follow the child's
		// current culture.
		Assert.Contains("AllText: First shown Second 0 beavers 2,5 kingfisher", Extract(Data("sheets.xlsx"), "de_DE.UTF-8"));
	}
}
