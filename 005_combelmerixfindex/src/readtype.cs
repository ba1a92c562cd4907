namespace com.belmerix.findex {
	/// <summary>The byte count of a value read by Fts.Read12or4.</summary>
	public enum readtype {
		onebyte = 1,
		twoshort = 2,
		fourlong = 4
	}
}
