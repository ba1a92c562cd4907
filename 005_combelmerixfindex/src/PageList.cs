/*
*  CLASS PAGEINFO STUFF 
*/
namespace com.belmerix.findex
{
	
	/// <summary>
	/// Both offsets are -1 while no mark is set.
	/// </summary>
	public sealed class PageList
	{
		// For mark() to be able to store first and last offset of PageListEntries
		internal int pleOffset_tempPLEstartOffset = - 1;
		internal int tempPLElastOffset = - 1;
		internal PageListEntry pleCurrentPage = null;
	}
}
