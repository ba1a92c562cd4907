using System.IO;
using com.belmerix.find;
using com.belmerix.SeeSearchWords;
using Xunit;

// Queries parsed by BuildSearchWords through SeeSearchWords' own Caller, sswDb.
public class QueryTests
{
	static string Parse(string query)
	{
		return SearchItem.SearchItemsToString(sswDb.BuildSearchWords(query));
	}

	[Fact]
	public void ParsesWordsOperatorsPhraseAndWildcard()
	{
		SeeSearchWordsModule.ruleset = null;
		// AND and OR set the connector of the item before them; NOT marks the phrase after it;
		// a wildcard word with no index behind it keeps no words.
		Assert.Equal("( 1 False Big . 2 False dog . 0 False cat . 192 False ( 3 False red . 3 False fox .  ) 0 False .  )",
			Parse("Big AND dog OR cat NOT \"red fox\" wal*"));
		// A separator inside a word makes a soft phrase; full-width letters fold as the indexer folds them.
		Assert.Equal("( 64 False ( 3 False e . 3 False mail .  ) 0 False big .  )", Parse("e-mail \uFF42\uFF49\uFF47"));
		// An operator in the wrong place is reported, and is not glued to the next word.
		Assert.Equal("( 0 False cat .  )", Parse("and cat"));
	}

	[Fact]
	public void UnbalancedQuotesOrBracketsAreRefused()
	{
		Assert.Null(sswDb.BuildSearchWords("\"red fox"));
		Assert.Null(sswDb.BuildSearchWords("(big dog"));
		Assert.Null(sswDb.BuildSearchWords("big) (dog"));
	}

	[Fact]
	public void ShippedRulesExpandAWord()
	{
		RuleSet rules = new RuleSet();
		Stream resource = typeof(SeeSearchWordsModule).Assembly.GetManifestResourceStream("SeeSearchWords.rulesen.txt");
		Assert.True(rules.ReadRules(null, null, resource));
		Assert.Equal("English word rules  (en GB)  18 rules", rules.info());
		SeeSearchWordsModule.ruleset = rules;
		try {
			// Suffix rules give the stem (a doubled consonant undone), synonyms the other spelling.
			Assert.Equal("( 0 False running runnings runn runns runne runnes run runs . 0 False colour colours color colors .  )",
				Parse("running colour"));
		} finally {
			SeeSearchWordsModule.ruleset = null;
		}
	}

	[Fact]
	public void AFailedHighlightLeavesThePageAsItWas()
	{
		Assert.Equal("", new Highlight(null, null, null, null, null).DoHighlight("<p>big dog</p>", null, null, null, null, true, true));
	}
}
