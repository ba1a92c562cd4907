using System;
using System.Collections;
using System.Text;

namespace com.belmerix.find
{
	
	/// <summary>
	/// One search condition: either a group (expression set) or a single condition (words set),
	/// joined to the previous item by operation.
	/// </summary>
	public class SearchItem
	{
		
		// these operations are for the whole item
		// an item is whole words a phrase or various expressions in parens
		// the actual value, so we can mask it off
		// these are generic operations
		public const int OPERATION_NONE = 0;
		public const int OPERATION_AND = 1;
		public const int OPERATION_OR = 2;
		public const int OPERATION_ADJACENT = 3;
		// these operations indicate several consecutive items which form
		// a phrase, or whatever.
		public const int OPERATION_TYPE_MASK = 3;
		// modifiers
		// these operations modify a normal operation
		// we don't count the stop words though, and don't even store them.
		public const int OPERATION_STOP_WORD = 32;
		// a parenthised expr
        public const int OPERATION_EXPRESSION = 64;
        // not
		public const int OPERATION_NOT = 128;
		/// <summary>
		/// An operation value is a base type in the low two bits (OPERATION_TYPE_MASK) OR'd with
		/// these modifier flags.
		/// </summary>
		public const int OPERATION_MODIFIER_MASK = OPERATION_STOP_WORD | OPERATION_EXPRESSION | OPERATION_NOT;
		
		
		// used for toString generation
		private const System.String hex = "0123456789ABCDEF";
		
		// internal use during scanning
		internal const char END_OF_STRING = '\uFFFF';
		
		internal System.String OriginalText; // grid original searchtext
		
		// unfinished item - may point to expression
		// the operation in force is "OR" or  "NOT", or NONE if we just
		// need an operand (at the start).
		public int operation; // initially OPERATION_NONE
		
		// filled in when complete
		
		// the dbfield to search
		public int dbfieldno;
		
		// an expression is several items, each of which expresses a search condition 
		// if "expression" = nonnull then
		// ..we are an expression
		// ..we use expression's list of condition items
		// else
		// ..we are a single condition
		// ..we use words' list that represent that condition as separate words
		// ..an expression can be recursive in terms of it containing other expressions
		// (bodged but working)
		public System.Collections.ArrayList expression; // of core.SearchItem
		
		public System.Collections.ArrayList words; // of core.SearchWords
		
		public bool ListMatchCaseFirst; // put matchcase ones first in list
		
		// for non-expr itmes, this is just a no we hand out
		// for expr items, this is not used.
		public int wordno;
		
		// for non-expr items, we use this to indicate the last word in the expr
		public bool lastword;
		
		// pointer to parent expression when this forms part of an expression which
		// is what is searched for
		public System.Collections.ArrayList parentexpr; // of core.SearchItem      // for expr items only
		
		// temp - wmay be public
		public bool matchCase; // operator applies to last arg - every arg may have a differnt flag value
		
		// in words, we store the range of word lengths that appear in an expression
		// that is being searched for.
		public int wordLenMin;
		public int wordLenMax;
		
		/// <summary>
		/// Leaves expression and words null, so the caller must set exactly one of them before the
		/// item is used.
		/// </summary>
		public SearchItem(System.String _OriginalText, int _dbfieldno)
		{
			OriginalText = _OriginalText;
			expression = words = null;
			operation = OPERATION_NONE;
			dbfieldno = _dbfieldno;
			return ;
		}
		
		// used for debugging
		public static System.String SearchItemsToString(System.Collections.ArrayList expr)
		{
			if (expr == null)
			{
				return "null";
			}
			System.Text.StringBuilder ret = new System.Text.StringBuilder("( ");
			if (ret == null)
			{
				return "null";
			}
			for (int i = 0, n = expr.Count; i < n; i++)
			{
				SearchItem item = (SearchItem) expr[i];
				ret.Append(item.operation);
				ret.Append(' ');
				ret.Append(item.matchCase);
				ret.Append(' ');
				if (item.expression != null)
				{
					ret.Append(SearchItemsToString(item.expression));
					ret.Append(' ');
				}
				else
				{
					// Assumes words is non-null whenever expression is null.
					for (int iw = item.words.Count, iiw = 0; iiw < iw; iiw++)
					{
						SearchWord sw = (SearchWord) item.words[iiw];
						for (int l = sw.word.Length, il = 0; il < l; il++)
						{
							char c = sw.word[il];
							// Blanks, '.', quotes, parens, '!' and non-ASCII characters would
							// clash with the separators, so they are written as '!' plus four
							// upper-case hex digits. For example, a space becomes "!0020".
							if (c <= ' ' || c == '.' || c == '\"' || c == '\'' || c == '(' || c == ')' || c == '!' || (int) c >= 127)
							{
								ret.Append('!');
								ret.Append(safech((int) c >> 12 & 15));
								ret.Append(safech((int) c >> 8 & 15));
								ret.Append(safech((int) c >> 4 & 15));
								ret.Append(safech((int) c & 15));
							}
							else
							{
								ret.Append(c);
							}
						}
						ret.Append(' ');
					}
					ret.Append('.');
					ret.Append(' ');
				}
			}
			ret.Append(" )");
			return ret.ToString();
		}
		
		/// <summary>
		/// Turns one nibble into an upper-case hex digit. Anything outside 0..15 gives '!'.
		/// </summary>
		public static char safech(int i)
		{
			if (i < 0 || i > 15)
			{
				return '!';
			}
			return hex[i];
		}
		
		internal SearchItem(System.String _OriginalText)
		{
			OriginalText = _OriginalText;
			expression = words = null;
			operation = OPERATION_NONE;
			return ;
		}
		
		
		// used for acceptance testing
		public static System.Collections.ArrayList SearchItemsFromString(System.String _strSearchWords)
		{
			// The parser keeps its position in static fields, so only one parse can run at a time.
			strSearchWords = _strSearchWords;
			if (strSearchWords == null)
			{
				// invalid parens
				return null;
			}
			siNumChars = strSearchWords.Length;
			siCharNo = 0;
			if (nextch() != '(')
			{
				return null; // invalid parens
			}
			return SearchItemsExpr();
		}
		
		
		/// <summary>
		/// Parses items up to the matching ')' and recurses for nested groups. wordno counts only
		/// non-group items, and the last of them in each group gets lastword.
		/// </summary>
		private static System.Collections.ArrayList SearchItemsExpr()
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList(10);
			if (ret == null)
			{
				return null;
			}
			int wordno = 0;
			SearchItem siLast = null;
			while (true)
			{
				char ch = nextNonBlankCh();
				if (ch == END_OF_STRING)
				{
					return null;
				}
				if (ch == ')')
				{
					break;
				}
				// Steps back so getint sees the whole operation number.
				ungetch();
				SearchItem item = new SearchItem(null);
				if (item == null)
				{
					return null;
				}
				item.operation = getint();
				item.matchCase = getbool();
				ret.Add(item);
				ch = nextNonBlankCh();
				if (ch == END_OF_STRING)
				{
					return null;
				}
				if (ch == '(')
				{
					item.expression = SearchItemsExpr();
				}
				else
				{
					ungetch();
					item.wordno = wordno++;
					item.words = new System.Collections.ArrayList(10);
					siLast = item;
					if (item.words == null)
					{
						return null;
					}
					while (true)
					{
						ch = nextNonBlankCh();
						if (ch == END_OF_STRING)
						{
							return null;
						}
						if (ch == '.')
						{
							break;
						}
						ungetch();
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						if (sb == null)
						{
							return null;
						}
						while (true)
						{
							ch = nextch();
							if (ch == END_OF_STRING)
							{
								return null;
							}
							if (ch == ' ')
							{
								break;
							}
							// Must mirror the escaping in SearchItemsToString. For example,
							// "!0041" gives 'A'.
							if (ch == '!')
							{
								// hexadecimal spec follows
								int ch1 = nextich();
								if (ch1 == - 1)
								{
									return null;
								}
								int ch2 = nextich();
								if (ch2 == - 1)
								{
									return null;
								}
								int ch3 = nextich();
								if (ch3 == - 1)
								{
									return null;
								}
								int ch4 = nextich();
								if (ch4 == - 1)
								{
									return null;
								}
								// '+' binds tighter than '<<', so this builds
								// ((ch1*16+ch2)*16+ch3)*16+ch4.
								ch = (char) ((((ch1 << 4) + ch2 << 4) + ch3 << 4) + ch4);
							}
							sb.Append(ch);
						}
						SearchWord swd = new SearchWord(sb.ToString());
						if (swd == null)
						{
							return null;
						}
						item.words.Add(swd);
					}
				}
				ch = nextNonBlankCh();
				if (ch == END_OF_STRING)
				{
					return null;
				}
				if (ch == ')')
				{
					break;
				}
				ungetch();
			}
			if (siLast != null)
			{
				siLast.lastword = true;
			}
			return ret;
		}
		
		private static char nextch()
		{
			if (siCharNo == siNumChars)
			{
				return END_OF_STRING;
			}
			return strSearchWords[siCharNo++];
		}
		
		/// <summary>
		/// Only valid straight after a nextch that advanced. After END_OF_STRING it would move back
		/// one character too far.
		/// </summary>
		private static void  ungetch()
		{
			siCharNo--;
		}
		
		private static char nextNonBlankCh()
		{
			char ch;
			while (true)
			{
				ch = nextch();
				// The first test already covers END_OF_STRING; the loop stops at any non-blank
				// character.
				if (ch != ' ' || ch == END_OF_STRING)
					break;
			}
			return ch;
		}
		
		private static int getint()
		{
			System.String s = getword();
			// Int32.Parse throws if the word is not a number, or if getword returned null at end
			// of text.
			return System.Int32.Parse(s);
		}

	    private static int nextich()
	    {
	        char ch = nextch();
	        if (ch == END_OF_STRING)
	        {
	            return - 1;
	        }
	        // Only digits and upper-case A-F are accepted, to match safech. Any other character
	        // gives -1.
	        if (ch >= '0' && ch <= '9')
	        {
	            return ch - '0';
	        }
	        if (ch >= 'A' && ch <= 'F')
	        {
	            return ch - 'A' + 10;
	        }
	        return - 1;
	    }

	    private static bool getbool()
		{
			System.String s = getword();
			if (s != null)
			{
			    if (s.ToUpper().Equals("true".ToUpper()))
			    {
			        return true;
			    }
			    if (s.ToUpper().Equals("false".ToUpper()))
			    {
			        return false;
			    }
			}
			throw new System.Exception("getbool found " + s);
		}	
		
		/// <summary>
		/// Returns the text up to the next space, or null if the text ends first.
		/// </summary>
		private static System.String getword()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (sb == null)
			{
				return null;
			}
			while (true)
			{
				char ch = nextch();
				if (ch == END_OF_STRING)
				{
					return null;
				}
				if (ch == ' ')
				{
					break;
				}
				sb.Append(ch);
			}
			return sb.ToString();
		}

        // inner stuff
        private static System.String strSearchWords;
        private static int siNumChars;
        private static int siCharNo;
	}
}
