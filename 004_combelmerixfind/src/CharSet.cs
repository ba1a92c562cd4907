using System;

namespace com.belmerix.find {

	/// <summary>
	/// Character classes and case folding shared by the indexer, the search and the highlighter.
	/// Words are found by the hash of their lower-cased form, so all three must fold the same way.
	/// </summary>
	public sealed class CharSet
	{
		/// <summary>Culture-independent lower-casing of the whole string.</summary>
		public static string ToUnicodeLowerCase(string s)
		{
			return s.ToLowerInvariant();
		}

		public static char ToUnicodeLowerCaseCh(char ch)
		{
			return char.ToLowerInvariant(ch);
		}

		/// <summary>
		/// Folds one character as the indexer folds page text (CharCanon): no-break and typographic
		/// spaces to space, full-width forms to ASCII, and so on. Ligatures are left as they are.
		/// </summary>
		public static char MapUnicodeChar(char ch)
		{
			return ch < 0xA0 ? ch : com.belmerix.findex.CharCanon.TransformUchar(ch);
		}

		public static bool IsUnicodeSpace(char ch)
		{
			return char.IsWhiteSpace(ch);
		}

		/// <summary>A character that ends a word: white space, punctuation, symbols and controls.</summary>
		public static bool IsUnicodeSeparator(char ch)
		{
			return char.IsWhiteSpace(ch) || char.IsPunctuation(ch) || char.IsSymbol(ch) || char.IsControl(ch);
		}

		/// <summary>
		/// True for characters of scripts that separate words with spaces. Thai, CJK ideographs, kana,
		/// bopomofo and Hangul are false: each of their characters is a word of its own.
		/// </summary>
		public static bool IsUnicodeCharLatin(char ch)
		{
			return !((ch >= '\u0E00' && ch <= '\u0E7F')		// Thai
				|| (ch >= '\u1100' && ch <= '\u11FF')		// Hangul Jamo
				|| (ch >= '\u2E80' && ch <= '\u9FFF')		// CJK radicals, kana, bopomofo, ideographs
				|| (ch >= '\uAC00' && ch <= '\uD7AF')		// Hangul syllables
				|| (ch >= '\uF900' && ch <= '\uFAFF')		// CJK compatibility ideographs
				|| (ch >= '\uFF66' && ch <= '\uFFDC'));		// half-width kana and Hangul
		}

		public static bool WordHasSomeCapitals(string word)
		{
			foreach (char ch in word) {
				if (char.IsUpper(ch)) return true;
			}
			return false;
		}

		public static bool IsVowel(char ch)
		{
			return "aeiou".IndexOf(char.ToLowerInvariant(ch)) != -1;
		}

		public static bool IsConsonant(char ch)
		{
			return char.IsLetter(ch) && !IsVowel(ch);
		}
	}
}
