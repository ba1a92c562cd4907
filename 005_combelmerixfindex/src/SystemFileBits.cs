namespace com.belmerix.findex {
	/// <summary>
	/// The attribute bits of the index's system file (.his); SearchDb and IndexInstructions read
	/// 2, 4, 8 and 16. Bit 1 is the search's "different cases" bit.
	/// </summary>
	public enum SystemFileBits {
		isFile_StorePositions = 2,
		isFile_StoreStopWords = 4,
		isFile_StoreLoneWords = 8,
		isFile_UseNoBaseURLs = 16,
		isFile_WordListFileMarkCompacted = 32,
		isFile_CompressedPages = 64,
		isFile_PageInfo1 = 128
	}
}
