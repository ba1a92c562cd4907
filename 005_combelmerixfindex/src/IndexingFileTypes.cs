namespace com.belmerix.findex {
	/// <summary>File type numbers beyond URLtoParse.Type, given to parsers registered in XML.</summary>
	public static class IndexingFileTypes {
		public const byte FIRST_XML_TYPE = (byte)URLtoParse.Type.Free + 1;
	}
}
