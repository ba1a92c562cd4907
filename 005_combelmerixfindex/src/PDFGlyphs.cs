/*
 * Internal char constants for the Unicode ligature code points ff, fi, fl, ffi, ffl, IJ and OE in
 * both cases, plus one private-use code point.
 */
namespace com.belmerix.findex
{
	/// <summary> Character special to PDF
	/// </summary>
	public sealed class PDFGlyphs
	{
		internal const char PIJ = '\u0132';
		internal const char POE = '\u0152';
		internal const char Pff = '\ufb00';
		internal const char Pffi = '\ufb03';
		internal const char Pffl = '\ufb04';
		internal const char Pfi = '\ufb01';
		internal const char Pfl = '\ufb02';
		internal const char Pij = '\u0133';
		internal const char Poe = '\u0153';
		internal const char Prupiah = '\uf6dd';
	}
}
