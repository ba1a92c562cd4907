using System;

namespace com.belmerix.find
{
	
	/// <summary>
	/// A word being searched for, plus its priority data. priorityNo_plePtr is -1 until a database
	/// supplies a value.
	/// </summary>
	public class SearchWord
	{
		public System.String word;
		public bool ListMatchCaseFirst;
		public int priorityNo_plePtr; // vector no for ple file
		
		internal int[] priorityEntries; // cache entries for this many by priority
		
		
		// when we no longer know what we are searching for, but we do know what
		// we have found, we do some forward & reverse searchs leading up to these
		// found words, using this as the clue.
		internal bool runRules = false;
		
		internal SearchWord(System.String _word, int _priorityNo_plePtr)
		{
			word = _word;
			priorityNo_plePtr = _priorityNo_plePtr;
			priorityEntries = null;
			ListMatchCaseFirst = false;
			return ;
		}

        internal SearchWord(System.String _word) // for accepttest mainly, used before we loads any database files
        {
            word = _word;
            priorityNo_plePtr = -1;
            priorityEntries = null;
            return;
        }
	}
}
