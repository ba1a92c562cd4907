/*
 * Holds a translated character together with an array of trailer characters.
 */
namespace com.belmerix.findex
{
	public sealed class LeadBytes
	{
		internal char      Translated;
		internal char[]    Trailers;
	}
}
