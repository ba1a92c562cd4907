namespace com.belmerix.findex {
	/// <summary>
	/// A word of a meta field (keywords, description, ...) with the pages it stands on.
	/// </summary>
	public sealed class FieldWord {
		internal string word;
		internal string lcword;
		internal MetaFieldPageList pagelist = null;

		public FieldWord(string word, string lcword) {
			this.word = word;
			this.lcword = lcword;
		}

		/// <summary>Records the word on the scanner's current page, at the current word number.</summary>
		internal void Add(FullTextScanner fts) {
			if (pagelist == null)
				pagelist = new MetaFieldPageList();
			PageListEntry ple = pagelist.FieldFindOrAdd(fts, 0);
			if (fts.ii.StorePositions)
				ple.positions.Add(fts.m_WordNo);
		}
	}
}
