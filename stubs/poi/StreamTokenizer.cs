// Replacement for Java's java.io.StreamTokenizer with the members WordDocParser calls: it splits
// a field code into words and quoted strings.
using System.IO;
using System.Text;

namespace java.io {
	public class StreamTokenizer {
		public const int TT_EOF = -1;
		public const int TT_WORD = -3;

		private const byte ORDINARY = 0, WHITESPACE = 1, WORD = 2, QUOTE = 3;
		private byte[] kind = new byte[256];
		private TextReader reader;
		private int peeked = -2;

		public int ttype;
		public string sval;

		public StreamTokenizer(TextReader reader) {
			this.reader = reader;
			wordChars('a', 'z');
			wordChars('A', 'Z');
			wordChars(0xA0, 0xFF);
			whitespaceChars(0, ' ');
			quoteChar('"');
			quoteChar('\'');
		}

		/// <summary>Makes every character ordinary.</summary>
		public void resetSyntax() {
			kind = new byte[256];
		}

		public void whitespaceChars(int low, int high) {
			Set(low, high, WHITESPACE);
		}

		public void wordChars(int low, int high) {
			Set(low, high, WORD);
		}

		public void quoteChar(int ch) {
			Set(ch, ch, QUOTE);
		}

		private void Set(int low, int high, byte k) {
			for (int c = low; c <= high && c < 256; c++)
				kind[c] = k;
		}

		/// <summary>Characters from 256 on are word characters.</summary>
		private byte Kind(int c) {
			return c < 256 ? kind[c] : WORD;
		}

		private int Read() {
			int c = peeked != -2 ? peeked : reader.Read();
			peeked = -2;
			return c;
		}

		/// <summary>
		/// The next token: TT_WORD with sval, a quote character with the quoted text in sval, an
		/// ordinary character, or TT_EOF.
		/// </summary>
		public int nextToken() {
			sval = null;
			int c = Read();
			while (c >= 0 && Kind(c) == WHITESPACE)
				c = Read();
			if (c < 0)
				return ttype = TT_EOF;
			StringBuilder sb = new StringBuilder();
			switch (Kind(c)) {
				case WORD:
					while (c >= 0 && Kind(c) == WORD) {
						sb.Append((char)c);
						c = Read();
					}
					peeked = c;
					sval = sb.ToString();
					return ttype = TT_WORD;
				case QUOTE:
					int quote = c;
					// The string ends at the same quote, a line end or the end of the text; a
					// backslash takes the next character as it is, or as a control character.
					while ((c = Read()) >= 0 && c != quote && c != '\n' && c != '\r') {
						if (c == '\\') {
							c = Read();
							switch (c) {
								case 'n': c = '\n'; break;
								case 'r': c = '\r'; break;
								case 't': c = '\t'; break;
								case 'b': c = '\b'; break;
								case 'f': c = '\f'; break;
								case 'a': c = 7; break;
								case 'v': c = 0xB; break;
							}
							if (c < 0)
								break;
						}
						sb.Append((char)c);
					}
					sval = sb.ToString();
					return ttype = quote;
				default:
					return ttype = c;
			}
		}
	}
}
