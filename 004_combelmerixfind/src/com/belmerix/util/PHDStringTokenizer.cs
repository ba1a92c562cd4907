/*
 * Splits a string into tokens at single delimiter characters, by default space, tab, newline and
 * carriage return, optionally trimming each token. Only one delimiter is consumed per token, so
 * adjacent delimiters yield empty tokens.
 */
using System;

namespace com.belmerix.util {
	public class PHDStringTokenizer {
		public static string Version() {return _Version;}
		static string _Version = "1.2";

		[NonSerialized] private int currentPosition;
        [NonSerialized] private int maxPosition;
        [NonSerialized] private string str;
        [NonSerialized] private string delimiters;
        /// <summary>
        /// True before the first token and after the delimiter following a token has been consumed;
        /// this limits skipDelimiter to one delimiter per token.
        /// </summary>
        [NonSerialized] private bool skipped;
        [NonSerialized] private bool alwaysTrim;

		public PHDStringTokenizer(string str)
			: this (str, " \t\n\r", false) {
		}

        public PHDStringTokenizer(string _str,
                    string delim)
			: this (_str, delim, false) {
		}

        public PHDStringTokenizer(string _str,
                    string delim, bool _alwaysTrim) {
            str = _str;
            delimiters = delim;
			alwaysTrim = _alwaysTrim;
            currentPosition = 0;
            maxPosition = str.Length;
            // Starting true means a leading delimiter is not skipped, so ",a" yields an empty
            // first token.
            skipped = true;
        }

		/// <summary>
		/// Both hasMoreTokens and nextToken call this, so calling hasMoreTokens repeatedly consumes
		/// nothing extra.
		/// </summary>
		void skipDelimiter() {
            if (!skipped && currentPosition < maxPosition &&
				delimiters.IndexOf(str[currentPosition]) >= 0) {
				currentPosition++;
				skipped = true;
			}
		}

		// Tests if there are more tokens available from this tokenizer's string.
        public bool hasMoreTokens() {
			skipDelimiter();
            // A trailing delimiter is consumed with no token after it, so "a," gives only "a".
            return currentPosition < maxPosition;
        }

		public string nextToken() {
			skipDelimiter();
            if (currentPosition >= maxPosition) {
                throw new ArgumentOutOfRangeException();
            }
            int start = currentPosition;
            // If the current character is a delimiter, the loop stops at once and the token is
            // empty: "a,,b" with "," gives "a", "", "b".
            while (currentPosition < maxPosition &&
				delimiters.IndexOf(str[currentPosition]) < 0) {
                currentPosition++;
            }
			skipped = false;
			string res = str.Substring(start, currentPosition - start);
			// Trimming happens after splitting, so a whitespace-only token is returned empty
			// rather than skipped.
			if (alwaysTrim) res = res.Trim();
			return res;
		}
	}
}
