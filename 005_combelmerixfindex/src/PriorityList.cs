namespace com.belmerix.findex
{

	/// <summary> Lists of prioritized text blocks (used by Fts)
	/// </summary>

	public sealed class PriorityList
	{
		/// <summary>
		/// One page list per priority, sized by Fts.NUM_PRIORITIES; the slots start out null.
		/// </summary>
		internal PageList[] priorities;
		internal sbyte maxpriority;
		internal int PriorityNo;

		public PriorityList()
		{
			maxpriority = 0;
			priorities = new PageList[(int) Fts.NUM_PRIORITIES];
		}
	}
}
