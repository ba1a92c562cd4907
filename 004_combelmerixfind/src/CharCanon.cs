/*
 * Canonicalises text for the index generator by rewriting single UTF-16 characters into plainer
 * equivalents. CanonicaliseText copies the input into a StringBuilder and walks it once. At each
 * position ExpandLigature may first replace a ligature with two or three letters in place;
 * otherwise any character at or above U+00A0 goes through TransformUchar. TransformUchar folds
 * full-width ASCII arithmetically, or picks one static pair table by the high byte of the code
 * point and has TransformUcharInOneMap scan it. The shown code only reads the tables, so calls
 * keep no state between them.
 */
using System;
using System.Text;

namespace com.belmerix.findex {
/*
 * Some TEXT manipulating features of
 * Index Generator
 *
 * Canonicalise the characters that become part of the TEXT
 * Maybe this is a bit OTT, but hey...
 *
 */
public sealed class CharCanon
{
	//used in TransformUchar
	static char[] Map00 = {'\u00A0', ' ',
								'ª', 'a',
								'²', '2',
								'³', '3',
								'µ', 'μ',
								'¹', '1',
								'º', 'o'
							};
	/// <summary>
	/// Each table is a flat run of key, value pairs: an even index holds a character to replace and
	/// the next odd index holds its replacement. Map00 above serves code points U+00xx, this one
	/// U+01xx.
	/// </summary>
	static char[] Map01 = {'ſ', 's'};
	/// <summary>
	/// Pairs for U+02xx, mostly modifier letters mapped to their base letters.
	/// </summary>
	static char[] Map02 = {'ʰ', 'h',
								'ʱ', 'ɦ',
								'ʲ', 'j',
								'ʳ', 'r',
								'ʴ', 'ɹ',
								'ʵ', 'ɻ',
								'ʶ', 'ʁ',
								'ʷ', 'w',
								'ʸ', 'y',
								'ˠ', 'ɣ',
								'ˡ', 'l',
								'ˢ', 's',
								'ˣ', 'x',
								'ˤ', 'ʕ'
							};
	/// <summary>
	/// Pairs for U+03xx, Greek symbol variants mapped to ordinary Greek letters.
	/// </summary>
	static char[] Map03 = {'ϐ', 'β',
								'ϑ', 'θ',
								'ϒ', 'Υ',
								'ϕ', 'φ',
								'ϖ', 'π',
								'ϰ', 'κ',
								'ϱ', 'ρ',
								'ϲ', 'ς'
							};
	/// <summary>
	/// Pairs for U+0Fxx.
	/// </summary>
	static char[] Map0F = {'༌', '་'};

	/// <summary>
	/// Pairs for U+20xx: the sized spaces become an ASCII space, and superscript and subscript
	/// digits and signs become their base forms.
	/// </summary>
	static char[] Map20 = {'\u2002', ' ',
								'\u2003', ' ',
								'\u2004', ' ',
								'\u2005', ' ',
								'\u2006', ' ',
								'\u2007', ' ',
								'\u2008', ' ',
								'\u2009', ' ',
								'\u200A', ' ',
								'‑', '‐',
								'․', '.',
								'⁰', '0',
								'⁴', '4',
								'⁵', '5',
								'⁶', '6',
								'⁷', '7',
								'⁸', '8',
								'⁹', '9',
								'⁺', '+',
								'⁻', '−',
								'⁼', '=',
								'⁽', '(',
								'⁾', ')',
								'ⁿ', 'n',
								'₀', '0',
								'₁', '1',
								'₂', '2',
								'₃', '3',
								'₄', '4',
								'₅', '5',
								'₆', '6',
								'₇', '7',
								'₈', '8',
								'₉', '9',
								'₊', '+',
								'₋', '−',
								'₌', '=',
								'₍', '(',
								'₎', ')'
							};

	/// <summary>
	/// Pairs for U+21xx, letterlike symbols and Roman numerals. Only the one-letter numerals are
	/// listed, so 'Ⅱ' is not matched and passes through unchanged.
	/// </summary>
	static char[] Map21 = {'ℂ', 'C',
								'ℇ', 'Ɛ',
								'ℊ', 'g',
								'ℋ', 'H',
								'ℌ', 'H',
								'ℍ', 'H',
								'ℎ', 'h',
								'ℏ', 'ħ',
								'ℐ', 'I',
								'ℑ', 'I',
								'ℒ', 'L',
								'ℓ', 'l',
								'ℕ', 'N',
								'ℙ', 'P',
								'ℚ', 'Q',
								'ℛ', 'R',
								'ℜ', 'R',
								'ℝ', 'R',
								'ℤ', 'Z',
								'ℨ', 'Z',
								'ℬ', 'B',
								'ℭ', 'C',
								'ℯ', 'e',
								'ℰ', 'E',
								'ℱ', 'F',
								'ℳ', 'M',
								'ℴ', 'o',
								'ℵ', 'א',
								'ℶ', 'ב',
								'ℷ', 'ג',
								'ℸ', 'ד',
								'Ⅰ', 'I',
								'Ⅴ', 'V',
								'Ⅹ', 'X',
								'Ⅼ', 'L',
								'Ⅽ', 'C',
								'Ⅾ', 'D',
								'Ⅿ', 'M',
								'ⅰ', 'i',
								'ⅴ', 'v',
								'ⅹ', 'x',
								'ⅼ', 'l',
								'ⅽ', 'c',
								'ⅾ', 'd',
								'ⅿ', 'm'
							};
	/// <summary>
	/// Pairs for U+30xx, including the ideographic space mapped to an ASCII space.
	/// </summary>
	static char[] Map30 = {'\u3000', ' ',
								'〶', '〒'
							};
	/// <summary>
	/// Pairs for U+31xx, mapping Hangul compatibility jamo to the conjoining jamo and a few
	/// annotation marks to plain ideographs.
	/// </summary>
	static char[] Map31 = {'ㄱ', 'ᄀ',
								'ㄲ', 'ᄁ',
								'ㄳ', 'ᆪ',
								'ㄴ', 'ᄂ',
								'ㄵ', 'ᆬ',
								'ㄶ', 'ᆭ',
								'ㄷ', 'ᄃ',
								'ㄸ', 'ᄄ',
								'ㄹ', 'ᄅ',
								'ㄺ', 'ᆰ',
								'ㄻ', 'ᆱ',
								'ㄼ', 'ᆲ',
								'ㄽ', 'ᆳ',
								'ㄾ', 'ᆴ',
								'ㄿ', 'ᆵ',
								'ㅀ', 'ᄚ',
								'ㅁ', 'ᄆ',
								'ㅂ', 'ᄇ',
								'ㅃ', 'ᄈ',
								'ㅄ', 'ᄡ',
								'ㅅ', 'ᄉ',
								'ㅆ', 'ᄊ',
								'ㅇ', 'ᄋ',
								'ㅈ', 'ᄌ',
								'ㅉ', 'ᄍ',
								'ㅊ', 'ᄎ',
								'ㅋ', 'ᄏ',
								'ㅌ', 'ᄐ',
								'ㅍ', 'ᄑ',
								'ㅎ', 'ᄒ',
								'ㅏ', 'ᅡ',
								'ㅐ', 'ᅢ',
								'ㅑ', 'ᅣ',
								'ㅒ', 'ᅤ',
								'ㅓ', 'ᅥ',
								'ㅔ', 'ᅦ',
								'ㅕ', 'ᅧ',
								'ㅖ', 'ᅨ',
								'ㅗ', 'ᅩ',
								'ㅘ', 'ᅪ',
								'ㅙ', 'ᅫ',
								'ㅚ', 'ᅬ',
								'ㅛ', 'ᅭ',
								'ㅜ', 'ᅮ',
								'ㅝ', 'ᅯ',
								'ㅞ', 'ᅰ',
								'ㅟ', 'ᅱ',
								'ㅠ', 'ᅲ',
								'ㅡ', 'ᅳ',
								'ㅢ', 'ᅴ',
								'ㅣ', 'ᅵ',
								'\u3164', '\u1160',
								'ㅥ', 'ᄔ',
								'ㅦ', 'ᄕ',
								'ㅧ', 'ᇇ',
								'ㅨ', 'ᇈ',
								'ㅩ', 'ᇌ',
								'ㅪ', 'ᇎ',
								'ㅫ', 'ᇓ',
								'ㅬ', 'ᇗ',
								'ㅭ', 'ᇙ',
								'ㅮ', 'ᄜ',
								'ㅯ', 'ᇝ',
								'ㅰ', 'ᇟ',
								'ㅱ', 'ᄝ',
								'ㅲ', 'ᄞ',
								'ㅳ', 'ᄠ',
								'ㅴ', 'ᄢ',
								'ㅵ', 'ᄣ',
								'ㅶ', 'ᄧ',
								'ㅷ', 'ᄩ',
								'ㅸ', 'ᄫ',
								'ㅹ', 'ᄬ',
								'ㅺ', 'ᄭ',
								'ㅻ', 'ᄮ',
								'ㅼ', 'ᄯ',
								'ㅽ', 'ᄲ',
								'ㅾ', 'ᄶ',
								'ㅿ', 'ᅀ',
								'ㆀ', 'ᅇ',
								'ㆁ', 'ᅌ',
								'ㆂ', 'ᇱ',
								'ㆃ', 'ᇲ',
								'ㆄ', 'ᅗ',
								'ㆅ', 'ᅘ',
								'ㆆ', 'ᅙ',
								'ㆇ', 'ᆄ',
								'ㆈ', 'ᆅ',
								'ㆉ', 'ᆈ',
								'ㆊ', 'ᆑ',
								'ㆋ', 'ᆒ',
								'ㆌ', 'ᆔ',
								'ㆍ', 'ᆞ',
								'ㆎ', 'ᆡ',
								'㆒', '一',
								'㆓', '二',
								'㆔', '三',
								'㆕', '四',
								'㆖', '上',
								'㆗', '中',
								'㆘', '下',
								'㆙', '甲',
								'㆚', '乙',
								'㆛', '丙',
								'㆜', '丁',
								'㆝', '天',
								'㆞', '地',
								'㆟', '人'
							};
	/// <summary>
	/// Pairs for U+FBxx, covering only U+FB20 to U+FB29; the ligatures U+FB00 to U+FB06 are
	/// consumed by ExpandLigature before TransformUchar is reached.
	/// </summary>
	static char[] MapFB = {'ﬠ', 'ע',
								'ﬡ', 'א',
								'ﬢ', 'ד',
								'ﬣ', 'ה',
								'ﬤ', 'כ',
								'ﬥ', 'ל',
								'ﬦ', 'ם',
								'ﬧ', 'ר',
								'ﬨ', 'ת',
								'﬩', '+'
							};
	/// <summary>
	/// Pairs for U+FExx, small punctuation forms mapped to their normal-size forms.
	/// </summary>
	static char[] MapFE = {'﹉', '‾',
								'﹊', '‾',
								'﹋', '‾',
								'﹌', '‾',
								'﹍', '_',
								'﹎', '_',
								'﹏', '_',
								'﹐', ',',
								'﹑', '、',
								'﹒', '.',
								'﹔', ';',
								'﹕', ':',
								'﹖', '?',
								'﹗', '!',
								'﹘', '—',
								'﹙', '(',
								'﹚', ')',
								'﹛', '{',
								'﹜', '}',
								'﹝', '〔',
								'﹞', '〕',
								'﹟', '#',
								'﹠', '&',
								'﹡', '*',
								'﹢', '+',
								'﹣', '-',
								'﹤', '<',
								'﹥', '>',
								'﹦', '=',
								'﹨', '\\',
								'﹩', '$',
								'﹪', '%',
								'﹫', '@'
	};
	/// <summary>
	/// Pairs for U+FFxx, halfwidth forms mapped to full-width or compatibility forms. The lookup is
	/// single-pass, so 'ﾡ' becomes 'ㄱ' and is not mapped on through Map31.
	/// </summary>
	static char[] MapFF = {'｡', '。',
								'｢', '「',
								'｣', '」',
								'､', '、',
								'･', '・',
								'ｦ', 'ヲ',

								'ｧ', 'ァ',
								'ｨ', 'ィ',
								'ｩ', 'ゥ',
								'ｪ', 'ェ',
								'ｫ', 'ォ',
								'ｬ', 'ャ',
								'ｭ', 'ュ',
								'ｮ', 'ョ',
								'ｯ', 'ッ',
								'ｰ', 'ー',
								'ｱ', 'ア',
								'ｲ', 'イ',
								'ｳ', 'ウ',
								'ｴ', 'エ',
								'ｵ', 'オ',
								'ｶ', 'カ',
								'ｷ', 'キ',
								'ｸ', 'ク',
								'ｹ', 'ケ',
								'ｺ', 'コ',
								'ｻ', 'サ',
								'ｼ', 'シ',
								'ｽ', 'ス',
								'ｾ', 'セ',
								'ｿ', 'ソ',
								'ﾀ', 'タ',
								'ﾁ', 'チ',
								'ﾂ', 'ツ',
								'ﾃ', 'テ',
								'ﾄ', 'ト',
								'ﾅ', 'ナ',
								'ﾆ', 'ニ',
								'ﾇ', 'ヌ',
								'ﾈ', 'ネ',
								'ﾉ', 'ノ',
								'ﾊ', 'ハ',
								'ﾋ', 'ヒ',
								'ﾌ', 'フ',
								'ﾍ', 'ヘ',
								'ﾎ', 'ホ',
								'ﾏ', 'マ',
								'ﾐ', 'ミ',
								'ﾑ', 'ム',
								'ﾒ', 'メ',
								'ﾓ', 'モ',
								'ﾔ', 'ヤ',
								'ﾕ', 'ユ',
								'ﾖ', 'ヨ',
								'ﾗ', 'ラ',
								'ﾘ', 'リ',
								'ﾙ', 'ル',
								'ﾚ', 'レ',
								'ﾛ', 'ロ',
								'ﾜ', 'ワ',
								'ﾝ', 'ン',
								'ﾞ', '゙',
								'ﾟ', '゚',

								'\uFFA0', '\u3164',
								'ﾡ', 'ㄱ',
								'ﾢ', 'ㄲ',
								'ﾣ', 'ㄳ',
								'ﾤ', 'ㄴ',
								'ﾥ', 'ㄵ',
								'ﾦ', 'ㄶ',
								'ﾧ', 'ㄷ',
								'ﾨ', 'ㄸ',
								'ﾩ', 'ㄹ',
								'ﾪ', 'ㄺ',
								'ﾫ', 'ㄻ',
								'ﾬ', 'ㄼ',
								'ﾭ', 'ㄽ',
								'ﾮ', 'ㄾ',
								'ﾯ', 'ㄿ',
								'ﾰ', 'ㅀ',
								'ﾱ', 'ㅁ',
								'ﾲ', 'ㅂ',
								'ﾳ', 'ㅃ',
								'ﾴ', 'ㅄ',
								'ﾵ', 'ㅅ',
								'ﾶ', 'ㅆ',
								'ﾷ', 'ㅇ',
								'ﾸ', 'ㅈ',
								'ﾹ', 'ㅉ',
								'ﾺ', 'ㅊ',
								'ﾻ', 'ㅋ',
								'ﾼ', 'ㅌ',
								'ﾽ', 'ㅍ',
								'ﾾ', 'ㅎ',
								'ￂ', 'ㅏ',
								'ￃ', 'ㅐ',
								'ￄ', 'ㅑ',
								'ￅ', 'ㅒ',
								'ￆ', 'ㅓ',
								'ￇ', 'ㅔ',
								'ￊ', 'ㅕ',

								'ￋ', 'ㅖ',
								'ￌ', 'ㅗ',
								'ￍ', 'ㅘ',
								'ￎ', 'ㅙ',
								'ￏ', 'ㅚ',
								'ￒ', 'ㅛ',
								'ￓ', 'ㅜ',
								'ￔ', 'ㅝ',
								'ￕ', 'ㅞ',
								'ￖ', 'ㅟ',
								'ￗ', 'ㅠ',
								'ￚ', 'ㅡ',
								'ￛ', 'ㅢ',
								'ￜ', 'ㅣ',

								'￠', '¢',
								'￡', '£',
								'￢', '¬',
								'￣', '¯',
								'￤', '¦',
								'￥', '¥',
								'￦', '₩',
								'￨', '│',
								'￩', '←',
								'￪', '↑',
								'￫', '→',
								'￬', '↓',
								'￭', '■',
								'￮', '○'
						};



/// <summary>
/// Returns the canonical form of text. A null text throws on the Length read, and an empty one is
/// returned as the same instance.
/// </summary>
static internal string CanonicaliseText(string text)
	{
	int l=text.Length;
	if (l==0)
		return text;
	// Works on a copy so that ligature expansion can insert characters without touching the
	// caller's string.
	StringBuilder bufOutText = new StringBuilder(text);

	// The bound is re-read on every pass because expansion lengthens the buffer; inserted letters
	// are visited later like any other character.
	for (int chno=0; chno<bufOutText.Length; chno++)
		{
		char ch=bufOutText[chno];
		// After an expansion the index is stepped back, so the loop revisits the replaced first
		// letter. For 'ﬅ' the buffer gets 'ſ','t'; the revisit sends 'ſ' through TransformUchar,
		// and Map01 turns it into 's'.
		if (ExpandLigature(ch, chno, bufOutText))
			chno--;
		else if (ch>=0xA0)
			{
			// Characters below U+00A0 are left as they are.
			ch=TransformUchar(ch);
			bufOutText[chno]=ch;
			}
		}
	return bufOutText.ToString();
	}



//
// convert Upper-Unicode glyphs to ascii
//

internal static char TransformUchar(char chi)
	{


	//from ff01 to FF5E
	if (chi>=0xff01 && chi<=0xff5E)
		{
		// Shifts the full-width block onto ASCII 0x21 to 0x7E; for example U+FF21 gives 0xFF21 -
		// 0xFF01 + 33 = 65, which is 'A'.
		chi = (char)(chi - 0xff01 + 33);
		return chi;
		}

	// The high byte chooses the table, e.g. U+2081 gives 0x20, so Map20 turns it into '1'.
	switch (chi>>8)
		{

		case 0x00:
							chi=TransformUcharInOneMap(chi, Map00);
							break;


		case 0x01:
							chi=TransformUcharInOneMap(chi, Map01);
							break;


		case 0x02:
							chi=TransformUcharInOneMap(chi, Map02);
							break;


		case 0x03:
							chi=TransformUcharInOneMap(chi, Map03);
							break;


		case 0x0f:
							chi=TransformUcharInOneMap(chi, Map0F);
							break;


		case 0x20:
							chi=TransformUcharInOneMap(chi, Map20);
							break;

		case 0x21:
							chi=TransformUcharInOneMap(chi, Map21);
							break;

		case 0x30:
							chi=TransformUcharInOneMap(chi, Map30);
							break;

		case 0x31:
							chi=TransformUcharInOneMap(chi, Map31);
							break;

		case 0xFB:
							chi=TransformUcharInOneMap(chi, MapFB);
							break;

		case 0xFE:
							chi=TransformUcharInOneMap(chi, MapFE);
							break;

		case 0xFF:
							chi=TransformUcharInOneMap(chi, MapFF);
							break;



		// Pages with no table return the character unchanged.
		default:
							break;
		} // switch



	return chi;

	} // TransformUchar



/// <summary>
/// Scans Map pairwise for chi and returns the paired replacement. The first match wins, so a key
/// listed twice only ever yields its first value.
/// </summary>
internal static char TransformUcharInOneMap(char chi, char[] Map)
	{
	int mlen=Map.Length;
	for (int i=0; i<mlen; i++)
		{
		// The i++ inside the index moves i to the value slot; the loop's own i++ then steps past
		// it to the next key.
		if (chi==Map[i++])
			{
			return Map[i];
			}
		}
	// A character not found in the table is returned as it was.
	return chi;
	}



/* Expand ligatures in TEXT */
internal static bool/*TRUE if expand*/ ExpandLigature(
		  char ch
		, int chno
		, StringBuilder bufOutText
		)
	{

	// Everything below U+0132 is ruled out cheaply, since no handled ligature lies there.
	if (ch<'\u0132')
		return false;

	// The high byte narrows the search to the few pages that hold ligatures.
	switch (ch>>8)
		{

		case 0x01:
			switch (ch)
				{
				case '\u0132':       //'Ĳ'
					// The ligature's slot takes the first letter and the rest are inserted after
					// it. chno is a local copy, so its increments only position the inserts and do
					// not move the caller's index.
					bufOutText[chno++]='I';
					bufOutText.Insert(chno++,'J');
					return true;
				case '\u0133':       //'ĳ'
					bufOutText[chno++]='i';
					bufOutText.Insert(chno++,'j');
					return true;
				case '\u0152':       //'Œ'
					bufOutText[chno++]='O';
					bufOutText.Insert(chno++,'E');
					return true;
				case '\u0153':       //'œ'
					bufOutText[chno++]='o';
					bufOutText.Insert(chno++,'e');
					return true;
				}
			break;

		case 0xf6:
			switch (ch)
				{
				// A private-use code point, expanded to the two letters written below.
				case '\uF6DD':
					bufOutText[chno++]='R';
					bufOutText.Insert(chno++,'p');
					return true;
				}
			break;

		case 0xFB:
			switch (ch)
				{
				case '\uFB00':       //'ﬀ'
					bufOutText[chno++]='f';
					bufOutText.Insert(chno++,'f');
					return true;
				case '\uFB01':       //'ﬁ'
					bufOutText[chno++]='f';
					bufOutText.Insert(chno++,'i');
					return true;
				case '\uFB02':       //'ﬂ'
					bufOutText[chno++]='f';
					bufOutText.Insert(chno++,'l');
					return true;
				// The three-letter ligatures insert two characters, so the buffer grows by two.
				case '\uFB03':       //'ﬃ'
					bufOutText[chno++]='f';
					bufOutText.Insert(chno++,'f');
					bufOutText.Insert(chno++,'i');
					return true;
				case '\uFB04':       //'ﬄ'
					bufOutText[chno++]='f';
					bufOutText.Insert(chno++,'f');
					bufOutText.Insert(chno++,'l');
					return true;
				case '\uFB05':       //'ﬅ'
					// Writes 'ſ' rather than 's'; the caller's revisit then folds it to 's'
					// through Map01.
					bufOutText[chno++]='ſ';
					bufOutText.Insert(chno++,'t');
					return true;
				case '\uFB06':       //'ﬆ'
					bufOutText[chno++]='s';
					bufOutText.Insert(chno++,'t');
					return true;
				}
			break;


		} // switch

	// Any other character on these pages, or on any other page, is left for TransformUchar.
	return false;

	} // ExpandLigature


} // CharCanon
}
