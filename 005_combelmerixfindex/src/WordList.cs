using System.Collections;

namespace com.belmerix.findex {
	/// <summary>
	/// A simple storage to replace headers
	/// </summary>
	public sealed class WordList {

		/// <summary>
		/// Keyed store for words; only created here, filled elsewhere.
		/// </summary>
		internal Hashtable words;

		public WordList() {
			InitBlock();
		}

		private void InitBlock() {
			words = new Hashtable();
		}
	}
}
