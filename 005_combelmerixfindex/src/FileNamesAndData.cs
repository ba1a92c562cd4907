namespace com.belmerix.findex {
	/// <summary>
	/// Result codes of reading and checking index instructions; DoScanPages returns them too, so
	/// they stay clear of its own codes 4, 5, 11, 12 and 100.
	/// </summary>
	public static class FileNamesAndData {
		public static class FNDStrings {
			public const int OK = 0;
			public const int INSTR_FILE_TOO_NEW = 201;
			public const int INSTR_FILE_XML_PARSE_ERR = 202;
			public const int INSTR_SCAN_TYPE_ERR = 203;
			public const int INSTR_SCAN_LEVEL_ERR = 204;
			public const int INSTR_NO_INDEXPATH = 205;
			public const int INSTR_NO_SCAN_DIRPATH = 206;
			public const int INSTR_NO_SCAN_FILEPATH = 207;
			public const int INSTR_NO_SCAN_URL = 208;
			public const int INSTR_NO_HTML_PATTERNS = 209;
			public const int INSTR_BAD_MAXURLLEN = 210;
		}
	}
}
