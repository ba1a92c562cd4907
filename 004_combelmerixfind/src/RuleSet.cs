/*
 * Loads word rules from a stream or a URL and uses them to expand a search word into related
 * words. ReadRules clears the old state, reads a format marker line and passes each later line to
 * MakeLineIntoRule. That method takes the first non-empty line as language and country codes and
 * the second as the description. It parses every later line into a Rule through ProcessLine.
 * AddWordAndProcessRules then applies every loaded rule to a word, adds stem, synonym and spelling
 * alternatives to the SearchItem and recurses on each new word.
 */
#pragma warning disable 126,162

using System;

using System.IO;
using System.Net;
using System.Collections;

using com.belmerix.util;

namespace com.belmerix.find
{
public class RuleSet
{
    private ArrayList rules=null;
    /// <summary>
    /// Set from rules.Count only once the whole file has been read, so it stays 0 after a failed
    /// load; then no rule is applied and info shows the load error.
    /// </summary>
    private int numRules=0;
    public String languageCode=null;
    public String countryCode=null;
    private String description=null;
    private String loaderror=null;

    public String FileName;	// when finished, assumed non-null

    public void forgetAllRules()
    {
    	rules = null; numRules = 0; languageCode = null; countryCode = null;
    	description = null; loaderror = null;
    }

    // Return true if everything OK

    public bool ReadRules(Uri RulesFileURL, String RulesFileName)
    {
    	return ReadRules(RulesFileURL, RulesFileName, null);
    }

    // Return true if everything OK

    public bool ReadRules(Uri RulesFileURL, String RulesFileName, Stream rfis)
    {
    	FileName = RulesFileName;
	    // Resetting here makes each call replace the previous rules instead of adding to them;
	    // FileName is set even if the load then fails.
	    rules = new ArrayList(10); numRules = 0; languageCode = null; countryCode = null;
	    description = null; loaderror = null;

	    try
	    {
	        if (rfis == null)
	        {
                // With neither a stream nor a URL the load fails without recording a load error.
                if (RulesFileURL == null) return false;
                WebRequest req = WebRequest.Create(RulesFileURL);
                WebResponse resp = req.GetResponse();
                rfis = resp.GetResponseStream();
            }
            StreamReader isr = new StreamReader(rfis);

            String line;
            // An empty file, or a first line other than "1" or "2", reads no rules and still
            // returns true.
            if((line=isr.ReadLine())!=null)
            {
                line = line.Trim();
                if(line.Equals("1"))
                {
                    while((line=isr.ReadLine())!=null)
                        MakeLineIntoRule(line);
                }
                else
                if(line.Equals("2"))
                {   // new format
                    try{
                        while (true)
                        {
                            // In format 2 the strings come from VirtualDbFile.ReadString, and its
                            // EndOfStreamException is the only way out of this loop.
                            line=VirtualDbFile.ReadString(isr, true);
                            MakeLineIntoRule(line);
                        }
                    }
                    catch (EndOfStreamException) {
                        // normal
                    }
                }
            }

            rfis.Close();

            numRules = rules.Count;
        }
        catch (Exception ex)
        {
            loaderror = ""+ex;
            return false;
        }
        finally
        {
            // closing the response stream also releases a web response
            if (rfis != null) rfis.Close();
        }

        return true;
    }

    public String info()
    {
        if(numRules==0)
        {
            String s = "No rules";
            if(loaderror!=null)
            {
               s += "<BR>Load error: "+loaderror;
            }
            return s;
        }

        String res="";
        if(description!=null)
            res +=description;
        if(languageCode!=null)
        {
            res += "  ("+languageCode;
            // countryCode is set together with languageCode, so it is non-null here; it is empty
            // when the code line had fewer than five characters.
            if(countryCode.Length>0)
                res +=" "+countryCode;
            res += ")";
        }

        return res+"  "+numRules+" rules";
    }

    /// <summary>
    /// Empty lines are skipped and do not count as the code or description line. "en-GB" gives
    /// languageCode "en" and countryCode "GB", and "fr" gives "fr" with an empty country code; the
    /// character at index 2 is ignored, whatever it is.
    /// </summary>
    private void MakeLineIntoRule(String line)
    {
        if(line.Length==0)
            return;

        if(languageCode==null)
        {
            languageCode = line.Substring(0,2).ToLower();
            if(line.Length>=5)
            {
                countryCode = line.Substring(3,2).ToUpper();
            }
            else
            {
                countryCode="";
            }
            return;
        }

        if(description==null)
        {
            description = line;
            return;
        }

        if(!ProcessLine(line))
        {
            System.Console.Error.WriteLine("Bad rule/No memory: "+line);
        }
    }

    // return false if error

    private bool ProcessLine(String line)
    {
        // The kind of rule comes from the characters present. Any '*' makes a stem rule split at
        // commas, any '>' makes a spelling rule split at '>', and neither makes a synonym rule
        // split at commas. A line with both '*' and '>' is rejected. So "car,auto" is a synonym
        // line, "colour>color" a spelling line and "*ing,*" a stem line.
        bool asterisks=(line.IndexOf('*')!=-1);
        int type=asterisks?Rule.RULE_STEM:Rule.RULE_SYNONYM;

        String sep = ",";
        if(line.IndexOf('>')!=-1)
        {
            if(asterisks) return false;
            sep = ">";
            type=Rule.RULE_SPELLING;
        }

        ArrayList theseTokens = new ArrayList(10);
        if(theseTokens==null) return false;

        PHDStringTokenizer st = new PHDStringTokenizer(line, sep, true);
        if(st==null) return false;
        while(st.hasMoreTokens())
        {
            String tok=st.nextToken();
            if(tok==null) break;
            if(tok.Length==0) continue;
            if(asterisks)
            {
                // A stem token must start with its only '*', which is then stripped; unlike
                // synonym and spelling tokens it is not lowercased.
                if(tok[0]!='*' || tok.IndexOf('*',1)!=-1) return false;
                tok = tok.Substring(1);
                theseTokens.Add(tok);
            }
            else
            {
                theseTokens.Add(CharSet.ToUnicodeLowerCase(tok));
            }
        }

        if(theseTokens.Count>0)
        {
            Rule r = new Rule(type, theseTokens);
            rules.Add(r);
        }

        return true;
    }

    internal void ProcessRulesForSearchItem(SearchItem si, String cw)
    {
        si.words.Clear();
        AddWordAndProcessRules(si, cw, true);
    }

    internal void AddWordAndProcessRules(SearchItem si, String newword, bool runRules)
    {
        // Words are compared case-insensitively, so a word already in the list is not added twice.
        // If its rules have already run, a request to run them again returns at once. Together
        // with runRules being set before the rules run, this keeps synonym and spelling rules that
        // point back at each other from recursing forever.
        int newWordLength = newword.Length;
        if(newWordLength==0) return;
        String lcNewWord = CharSet.ToUnicodeLowerCase(newword);

        SearchWord sw = null;
        int size = si.words.Count;
        for(int i=0; i<size; i++)
        {
            SearchWord w = (SearchWord)si.words[i];
            if(lcNewWord.Equals(CharSet.ToUnicodeLowerCase(w.word)))
            {
                if(runRules && w.runRules)
                    return;
                sw = w;
                break;
            }
        }

        if(sw==null)
        {
            sw = new SearchWord(newword);
            if(sw==null)
            {
                return;
            }
            si.words.Add(sw);
        }

        if(!runRules) return;
        sw.runRules=true;

        // One-character words are added, but no rule is applied to them.
        if(newWordLength<=1) return;

        for(int i=0; i<numRules; i++)
        {
            Rule r = (Rule)rules[i];
            switch(r.type)
            {
            case Rule.RULE_STEM:
                if(r.numTokens<2) break;
                String toFind = (String)r.tokens[0];
                int toFindLen = toFind.Length;
                // A bare "*" token becomes empty and matches any word, so the whole word goes on
                // as the stem.
                if(toFindLen==0)
                {

                    r.AddAlternatives(this, si, newword);
                    break;
                }

                // Try to match *toFind with end of newword

                if(toFindLen>=newWordLength) break;

                char ch1found = (char)0;
                char ch2found = (char)0;
                int j;
                // Compares the pattern with the end of the lowercased word. A '#' must meet a
                // consonant and a '$' a vowel, as CharSet judges them, and all '#' must meet the
                // same character, as must all '$'. "ing" on "walking" leaves the stem "walk".
                // "##ing" on "running" matches only because both '#' meet 'n' (if CharSet counts
                // it as a consonant), giving the stem "ru" and ch1found 'n'.
                for(j=0; j<toFindLen; j++)
                {
                    Char toFindCh = toFind[j];
                    Char ch = lcNewWord[newWordLength-toFindLen+j];
                    if(toFindCh == '#')
                    {
                        if(ch1found!=(char)0 && ch1found!=ch || !CharSet.IsConsonant(ch)) break;
                        ch1found = ch;
                    }
                    else
                    if(toFindCh == '$')
                    {
                        if(ch2found!=(char)0 && ch2found!=ch || !CharSet.IsVowel(ch)) break;
                        ch2found = ch;
                    }
                    else
                    if(toFindCh != ch)
                        break;
                }

                if(j<toFindLen) break;

                // match!

                String stem = newword.Substring(0, newWordLength-toFindLen);

                r.AddAlternatives(this, si, stem, ch1found, ch2found);

                break;

            case Rule.RULE_SYNONYM:
                // if one group of words matches, recursively AND all the others
                for(int n=0; n<r.numTokens; n++)
                {
                    String w = (String)r.tokens[n];
                    if(w.Equals(lcNewWord))
                    {
                        for(int k=0; k<r.numTokens; k++)
                        {
                            if(k==n) continue;
                            String w2 = (String)r.tokens[k];
                            AddWordAndProcessRules(si, w2, true);
                        }
                    }
                }
                break;

            case Rule.RULE_SPELLING:
                // if first group matches, recursively AND second group
                if (r.numTokens<2) break;
                String w1 = (String)r.tokens[0];
                String w2expansion;
                if (w1.Equals(lcNewWord))
                {
                    w2expansion = (String)r.tokens[1];
                    AddWordAndProcessRules(si, w2expansion, true);
                }
                break;
            }
        }
    }
}

}
