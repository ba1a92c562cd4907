/*
 * Holds a scanned page, an anchor number and an ArrayList of positions, with position table number
 * and offset both starting at zero.
 */
using System.Collections;
namespace com.belmerix.findex
{
	public sealed class PageListEntry
	{
		internal ScanPage page;
		internal short anchorno;
		internal sbyte PositionTableNo;
		internal int PositionOffset = 0;
		internal System.Collections.ArrayList positions;
		public PageListEntry(ScanPage _page, short _anchorno)
		{
			page = _page;
			anchorno = _anchorno;
			PositionTableNo = 0;
			positions = new System.Collections.ArrayList(10);
		}
	}
}
