using System.Collections;
/*
*  CLASS PAGEINFO STUFF 
*/
namespace com.belmerix.findex
{
	
	public sealed class MetaFieldPageList
	{
		internal int pleOffset = 0;
		
		internal System.Collections.ArrayList field_pagelistentries = null;
		
		/// <summary>
		/// The first call only creates the list and returns null. Pages are matched by reference.
		/// </summary>
		private PageListEntry FieldFindPageListEntry(ScanPage page)
		{
			if (field_pagelistentries == null)
			{
				field_pagelistentries = new System.Collections.ArrayList(2);
				return null;
			}
			foreach(PageListEntry curEntry in this.field_pagelistentries)
			{
				if (curEntry.page == page)
					return curEntry;
			}
			return null;
		}
		
		/// <summary>
		/// A new entry is added to both this field's list and the scanner's shared list.
		/// </summary>
		internal PageListEntry FieldFindOrAdd(FullTextScanner fts, short AnchorNo)
		{
			PageListEntry entry = FieldFindPageListEntry(fts.m_CurrentPage);
			if (entry == null)
			{
				entry = new PageListEntry(fts.m_CurrentPage, AnchorNo);
				field_pagelistentries.Add(entry);
				fts.m_FieldsPageListEntries.Add(entry);
			}
			// PageListEntry.PositionOffset is not preset here as we have to flush out all PLEs after every markup tag
			
			return entry;
		}
	}
}
