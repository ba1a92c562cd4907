using System.Net;

namespace com.belmerix.findex {
	/// <summary>Character references of HTML text: "&amp;amp;", "&amp;#233;", "&amp;#xE9;", "&amp;eacute;".</summary>
	public sealed class CharEscSeq {
		public static string TranslateEscapeSequences(string text) {
			return WebUtility.HtmlDecode(text);
		}
	}
}
