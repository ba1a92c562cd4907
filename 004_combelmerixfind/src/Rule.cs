using System.Text;
using System.Collections;

namespace com.belmerix.find {
  /** Handles checking of the word rules file, to choose alternatives which
    * desire to be of different types from the stemmed root. Also handles the
    * addition of alternatives of lesser length than the consonant stem.
    */
  public class Rule
  {
	/** A stem rule. */
	internal const int RULE_STEM = 1;

	/** A synonym rule. */
	internal const int RULE_SYNONYM = 2;

	/** A spelling correction rule. */
	internal const int RULE_SPELLING = 3;

	/** What type of rule this text is, from the values above. */
	internal  int type;

	/** The pieces of text concerned in the rule. Could be single words,
	  * or could be phrases.
	  */
	internal  ArrayList tokens;

	/** Number of elements in tokens */
	internal  int numTokens;

	internal Rule(int _type, ArrayList _tokens)
	{
		type = _type;
		tokens = _tokens;
		numTokens = tokens.Count;
	}

	internal void AddAlternatives(RuleSet ruleset, SearchItem si, string stem)
	{
		AddAlternatives(ruleset, si, stem, '\x0000', '\x0000');
	}

	internal void AddAlternatives(RuleSet ruleset, SearchItem si, string stem, char matchConsonant, char matchVowel)
	{
		// Single-character stems get no alternatives.
		if(stem.Length == 1) {
			return ;
		}
		int len1 = ((string)tokens[0]).Length;
		//
		// The first token always matches
		// Start at token 1, ignoring the first
		//
		for(int i = 1; i < numTokens; ++i) {
			string rem = (string)tokens[i];
			int rlen = rem.Length;
			// '#' and '$' in a rule token are replaced by the given consonant and vowel; with both
			// zero the token is used as written.
			if(matchConsonant != 0 || matchVowel != 0) {
				StringBuilder sb = new StringBuilder(rem);
				for(int j = 0; j < rlen; ++j) {
					char c = sb[j];
					if(c == '#') {
						sb[j] = matchConsonant;
					}
					if(c == '$') {
						sb[j] = matchVowel;
					}
				}
				rem = sb.ToString();
			}
			//
			// Is the new length we're about to add definitely shorter
			// than the current item? If so, we can add it with the
			// RULE_NO_MORE_ITERATIONS flag set. This flag ensures the
			// rules aren't ever re-applied to this item.
			//
			bool definitelyShorter = rlen <= len1;
			ruleset.AddWordAndProcessRules(si, stem + rem, definitelyShorter);
		}
	}
  }
}
