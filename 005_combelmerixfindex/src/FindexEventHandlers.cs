namespace com.belmerix.findex {
	/// <summary>Raised by TextExtractor for each new word it finds.</summary>
	public delegate void FindexWordFoundEventHandler(object sender, FindexWordFoundEventArgs e);

	/// <summary>Raised by TextExtractor for each error a parser reports.</summary>
	public delegate void FindexErrorEventHandler(object sender, FindexErrorEventArgs e);
}
