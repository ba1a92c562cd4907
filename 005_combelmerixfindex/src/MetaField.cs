using System;
using System.Collections;
using System.Text;
using com.belmerix.find;
namespace com.belmerix.findex
{
	
	/// <summary>
	/// Counts the words of one meta field, which is keyed by its lowercase name.
	/// </summary>
	public sealed class MetaField
	{
		internal FullTextScanner fts;
		internal System.String lcname;
		internal System.Collections.ArrayList words;
		
		internal MetaField(FullTextScanner _fts, System.String lcFieldName)
		{
			fts = _fts;
			lcname = lcFieldName;
			words = new System.Collections.ArrayList(5);
		}
		
		/// <summary>
		/// NUL becomes a space. Each character that is not Latin is counted as a word of its own,
		/// and runs of Latin characters form words. The word number advances once per line.
		/// </summary>
		internal void  addLine(System.String Line)
		{
			int i;
			int meta1size = Line.Length;
			if (meta1size == 0)
				return ;
			System.Text.StringBuilder wd = null;
			for (i = 0; i < meta1size; i++)
			{
				char ch = Line[i];
				if (ch == 0) ch = ' ';
				bool latin = true;
				bool sep = CharSet.IsUnicodeSeparator(ch);
				if (!sep)
				{
					latin = CharSet.IsUnicodeCharLatin(ch);
				}
				
				if (!latin || sep)
				{
					// END WORD CHAR
					if (wd != null)
					{
						addWord(wd);
					}
					if (!latin)
					{
						wd = new System.Text.StringBuilder(1);
						wd.Append(ch);
						addWord(wd);
					}
					wd = null;
				}
				else
				{
					// APPEND WORD CHAR
					if (wd == null)
					{
						wd = new System.Text.StringBuilder();
					}
					wd.Append(ch);
				}
			} // end for
			// EndOfLine basically = EndOfWord
			if (wd != null)
			{
				addWord(wd);
			}
			
			fts.m_WordNo++;
			
			return ;
		}
		
		// Add or increment word
		internal void  addWord(System.Text.StringBuilder sbword)
		{
			System.String word = sbword.ToString();
			System.String lcword = CharSet.ToUnicodeLowerCase(word);
			
			FieldWord aWord = null;
			int nWords = words.Count;
			int i;
			for (i = 0; i < nWords; i++)
			{
				FieldWord curWord = (FieldWord) words[i];
				int c = curWord.lcword.CompareTo(lcword);
				if (c == 0)
				{
					// we matched case-insensitively
					// but may not have matched using case: so check:
					if (curWord.word.CompareTo(word) == 0)
					{
						// We found a matching (case-significant) word
						aWord = curWord;
						break;
					}
				}
				else if (c > 0)
				{
					// we went past where this word should be
					break;
				}
				// not yet where this word should be: keep going
			}
			// if we didn't find it we create it at correct place
			if (aWord == null)
			{
				aWord = new FieldWord(word, lcword);
				words.Insert(i, aWord);
			}
			
			aWord.Add(fts);
		}
	}
}
