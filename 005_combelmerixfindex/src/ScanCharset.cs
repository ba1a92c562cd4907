using System;
using System.Collections.Generic;
using System.Text;

namespace com.belmerix.findex {
	/// <summary>
	/// The character sets of web pages. A number 0 or more picks a single-byte table in CharSets
	/// (0, Windows-1252, is the default of every page); -1, -2, ... pick MultiByteCharSets[-1 - n];
	/// the CHARSET_ constants are decoded by ParseHTML itself. Tables are made from the framework's
	/// encodings the first time a page names them.
	/// </summary>
	public sealed class ScanCharset {
		public const int NO_CHARSET = -1000;
		public const int CHARSET_UTF8 = -100;
		public const int CHARSET_HZ_GB_2312 = -101;
		public const int CHARSET_JIS = -102;
		public const int CHARSET_EUC = -103;
		/// <summary>UTF-16, little-endian.</summary>
		public const int CHARSET_UNICODE = -104;
		/// <summary>UTF-16, big-endian (byte-order mark FE FF).</summary>
		public const int CHARSET_UNICODEFEFF = -105;

		/// <summary>Per single-byte charset: { char[129] for bytes 127..255, its code page }.</summary>
		internal static List<object[]> CharSets = new List<object[]>();
		internal static List<MBCharSet> MultiByteCharSets = new List<MBCharSet>();
		private static List<int> MultiByteCodePages = new List<int>();

		static ScanCharset() {
			AddSingleByte(Encoding.GetEncoding(1252));
		}

		/// <summary>
		/// The charset named by a content type ("text/html; charset=utf-8") or by a charset name
		/// alone, or NO_CHARSET.
		/// </summary>
		public static int GetHTMLCharSet(string contentType) {
			string name = contentType.Trim();
			int at = name.ToLowerInvariant().IndexOf("charset=");
			if (at != -1)
				name = name.Substring(at + 8).Trim().Trim('"', '\'');
			int end = name.IndexOfAny(new char[] { ';', ' ', '"', '\'' });
			if (end != -1)
				name = name.Substring(0, end);
			if (name.Equals("hz-gb-2312", StringComparison.OrdinalIgnoreCase))
				return CHARSET_HZ_GB_2312;
			Encoding encoding;
			try {
				encoding = Encoding.GetEncoding(name);
			} catch (Exception) {
				return NO_CHARSET;
			}
			switch (encoding.CodePage) {
				case 65001: return CHARSET_UTF8;
				case 51932: return CHARSET_EUC;
				case 50220: case 50221: case 50222: return CHARSET_JIS;
				case 1200: return CHARSET_UNICODE;
				case 1201: return CHARSET_UNICODEFEFF;
			}
			lock (CharSets) {
				if (encoding.IsSingleByte) {
					for (int i = 0; i < CharSets.Count; i++)
						if ((int)CharSets[i][1] == encoding.CodePage)
							return i;
					return AddSingleByte(encoding);
				}
				int mb = MultiByteCodePages.IndexOf(encoding.CodePage);
				if (mb == -1) {
					MultiByteCharSets.Add(new MBCharSet(encoding));
					MultiByteCodePages.Add(encoding.CodePage);
					mb = MultiByteCodePages.Count - 1;
				}
				return -1 - mb;
			}
		}

		private static int AddSingleByte(Encoding encoding) {
			char[] table = new char[129];
			for (int b = 127; b <= 255; b++) {
				char ch = MBCharSet.Decode(encoding, new byte[] { (byte)b });
				table[b - 127] = ch == 0 ? (char)b : ch;
			}
			CharSets.Add(new object[] { table, encoding.CodePage });
			return CharSets.Count - 1;
		}
	}
}
