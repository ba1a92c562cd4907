using System;
using System.Text;

namespace com.belmerix.findex {
	/// <summary>
	/// Japanese EUC tables for ParseHTML, indexed from byte 0xA1: JIS X 0201 half-width kana (after
	/// 0x8E), JIS X 0212 (after 0x8F) and JIS X 0208 rows of 94 characters. A row the framework's
	/// EUC-JP encoding does not decode is null. Made once, when the class is first used.
	/// </summary>
	public sealed class CharSetEUC {
		internal static char[] JIS0201 = new char[94];
		internal static char[][] JIS0212 = new char[94][];
		internal static char[][] JIS0208 = new char[94][];

		static CharSetEUC() {
			Encoding euc = Encoding.GetEncoding(51932);
			for (int i = 0; i < 94; i++) {
				JIS0201[i] = Decode(euc, 0x8E, i + 0xA1);
				JIS0208[i] = Row(euc, new byte[] { (byte)(i + 0xA1), 0 });
				JIS0212[i] = Row(euc, new byte[] { 0x8F, (byte)(i + 0xA1), 0 });
			}
		}

		/// <summary>Makes sure the tables are made; they are also made on first use without it.</summary>
		public static void init() {
		}

		private static char[] Row(Encoding euc, byte[] bytes) {
			char[] row = new char[94];
			bool any = false;
			for (int j = 0; j < 94; j++) {
				bytes[bytes.Length - 1] = (byte)(j + 0xA1);
				char ch = MBCharSet.Decode(euc, bytes);
				// A decoder without JIS X 0212 drops the 0x8F and gives the JIS X 0208 character.
				if (bytes[0] == 0x8F && ch == MBCharSet.Decode(euc, new byte[] { bytes[1], bytes[2] }))
					ch = (char)0;
				row[j] = ch == 0 ? ' ' : ch;
				any |= ch != 0 && ch != '\u30FB';
			}
			return any ? row : null;
		}

		private static char Decode(Encoding euc, int b1, int b2) {
			char ch = MBCharSet.Decode(euc, new byte[] { (byte)b1, (byte)b2 });
			return ch == 0 ? ' ' : ch;
		}
	}
}
