namespace com.belmerix.findex {
	/// <summary>
	/// ISO-2022-JP tables for ParseHTML, indexed by byte: JIS_I for the half-width kana shift
	/// (ESC ( I), JIS_J for JIS X 0201 Roman (ESC ( J), and JIS, the JIS X 0208 rows from byte 0x21,
	/// which are EUC's rows less 0x80.
	/// </summary>
	public sealed class CharSetJIS {
		internal static char[] JIS_I = new char[256];
		internal static char[] JIS_J = new char[256];
		internal static char[][] JIS = CharSetEUC.JIS0208;

		static CharSetJIS() {
			for (int b = 0; b < 256; b++) {
				JIS_I[b] = (char)b;
				JIS_J[b] = (char)b;
			}
			for (int b = 0x21; b <= 0x5F; b++)
				JIS_I[b] = (char)(0xFF61 + b - 0x21);
			JIS_J[0x5C] = '\u00A5';
			JIS_J[0x7E] = '\u203E';
		}

		/// <summary>Makes sure the tables are made; they are also made on first use without it.</summary>
		public static void init() {
		}
	}
}
