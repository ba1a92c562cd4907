namespace com.belmerix.findex {
	/// <summary>
	/// What IndexInstructions.ScanType (an sbyte) names: one file and its links, a site from a URL,
	/// or a folder.
	/// </summary>
	public static class fisScanType {
		public const sbyte file = 0;
		public const sbyte url = 1;
		public const sbyte directory = 2;
	}
}
