using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// The character a glyph name stands for, as a font's /Differences names them: "A", "eacute",
	/// "quoteright", "fi", "uni00E9", "u1F600", "a.sc". Accented letters are made from the letter
	/// and the accent's name; other names come from the table below.
	/// </summary>
	public sealed class GlyphNameCodes
	{
		private static Hashtable codes;

		private const string Names =
			"space 0020 exclam 0021 quotedbl 0022 numbersign 0023 dollar 0024 percent 0025 ampersand 0026 " +
			"quotesingle 0027 parenleft 0028 parenright 0029 asterisk 002A plus 002B comma 002C hyphen 002D " +
			"period 002E slash 002F zero 0030 one 0031 two 0032 three 0033 four 0034 five 0035 six 0036 " +
			"seven 0037 eight 0038 nine 0039 colon 003A semicolon 003B less 003C equal 003D greater 003E " +
			"question 003F at 0040 bracketleft 005B backslash 005C bracketright 005D asciicircum 005E " +
			"underscore 005F grave 0060 braceleft 007B bar 007C braceright 007D asciitilde 007E " +
			"nbspace 00A0 nonbreakingspace 00A0 exclamdown 00A1 cent 00A2 sterling 00A3 currency 00A4 yen 00A5 " +
			"brokenbar 00A6 section 00A7 dieresis 00A8 copyright 00A9 ordfeminine 00AA guillemotleft 00AB " +
			"logicalnot 00AC sfthyphen 00AD registered 00AE macron 00AF degree 00B0 plusminus 00B1 " +
			"twosuperior 00B2 threesuperior 00B3 acute 00B4 mu 00B5 paragraph 00B6 periodcentered 00B7 " +
			"cedilla 00B8 onesuperior 00B9 ordmasculine 00BA guillemotright 00BB onequarter 00BC onehalf 00BD " +
			"threequarters 00BE questiondown 00BF AE 00C6 Eth 00D0 multiply 00D7 Oslash 00D8 Thorn 00DE " +
			"germandbls 00DF ae 00E6 eth 00F0 divide 00F7 oslash 00F8 thorn 00FE dotlessi 0131 IJ 0132 ij 0133 " +
			"Lslash 0141 lslash 0142 OE 0152 oe 0153 florin 0192 circumflex 02C6 caron 02C7 breve 02D8 " +
			"dotaccent 02D9 ring 02DA ogonek 02DB tilde 02DC hungarumlaut 02DD endash 2013 emdash 2014 " +
			"quoteleft 2018 quoteright 2019 quotesinglbase 201A quotedblleft 201C quotedblright 201D " +
			"quotedblbase 201E dagger 2020 daggerdbl 2021 bullet 2022 ellipsis 2026 perthousand 2030 " +
			"guilsinglleft 2039 guilsinglright 203A fraction 2044 Euro 20AC trademark 2122 minus 2212 " +
			"ff FB00 fi FB01 fl FB02 ffi FB03 ffl FB04";

		/// <summary>Accent names, each with its combining character.</summary>
		private const string Accents =
			"acute 0301 grave 0300 circumflex 0302 tilde 0303 dieresis 0308 ring 030A cedilla 0327 " +
			"caron 030C breve 0306 macron 0304 ogonek 0328 dotaccent 0307 hungarumlaut 030B commaaccent 0326";

		private static string[] accentNames;
		private static char[] accentMarks;

		public static void init()
		{
			// codes is assigned last, after the accent arrays, so a non-null codes means all three
			// are filled.
			if (codes != null)
				return;
			Hashtable table = new Hashtable();
			string[] words = Names.Split(' ');
			// The words come in name and hex pairs: "space 0020" maps "space" to ' '.
			for (int i = 0; i + 1 < words.Length; i += 2)
				table[words[i]] = (char)Convert.ToInt32(words[i + 1], 16);
			words = Accents.Split(' ');
			accentNames = new string[words.Length / 2];
			accentMarks = new char[words.Length / 2];
			for (int i = 0; i < accentNames.Length; i++)
			{
				accentNames[i] = words[2 * i];
				accentMarks[i] = (char)Convert.ToInt32(words[2 * i + 1], 16);
			}
			codes = table;
		}

		/// <summary>The character of the glyph name, or 0 when it is not known.</summary>
		internal static char GetCode(string name)
		{
			init();
			int dot = name.IndexOf('.');
			// A suffix after a dot is a variant of the same glyph: "a.sc" is 'a'. A name that
			// starts with '.' is kept whole.
			if (dot > 0)
				name = name.Substring(0, dot);
			// A single letter names itself, before the table is asked.
			if (name.Length == 1 && char.IsLetter(name[0]))
				return name[0];
			object code = codes[name];
			if (code != null)
				return (char)code;
			// "uni" takes exactly four hex digits and "u" four to six: "uni00E9" gives 'é'.
			if ((name.StartsWith("uni") && name.Length == 7) || (name.StartsWith("u") && name.Length >= 5 && name.Length <= 7))
			{
				int value;
				// A value above 0xFFFF does not fit one char and falls through to the checks
				// below, so "u1F600" is not found here.
				if (int.TryParse(name.Substring(name.StartsWith("uni") ? 3 : 1), NumberStyles.HexNumber, null, out value) && value < 0x10000)
					return (char)value;
			}
			// A ligature named by its parts, "f_f_i"; a known one has a character of its own.
			if (name.IndexOf('_') > 0)
			{
				// "f_f_i" is looked up as "ffi". An unknown ligature gives the character of its
				// first part.
				code = codes[name.Replace("_", "")];
				return code != null ? (char)code : GetCode(name.Substring(0, name.IndexOf('_')));
			}
			for (int i = 0; i < accentNames.Length; i++)
			{
				// This takes only a letter plus one whole accent name: "eacute" is 'e' with acute.
				if (name.Length == accentNames[i].Length + 1 && name.EndsWith(accentNames[i]) && char.IsLetter(name[0]))
				{
					// 'e' and U+0301 compose to 'é'. A pair with no single precomposed character
					// is left as not known.
					string composed = (name.Substring(0, 1) + accentMarks[i]).Normalize(NormalizationForm.FormC);
					if (composed.Length == 1)
						return composed[0];
				}
			}
			return (char)0;
		}
	}
}
