using System;

namespace com.belmerix.find
{
	
	/// <summary>
	/// One piece of a wildcard word: the literal text, with flags for the wildcard that came before
	/// it.
	/// </summary>
	sealed internal class WildSearchItem
	{
		public bool asterisk; // becomes true when we get a '*' item in the input word
		public bool onechar; // becomes true when we get a '?' item in the input word
        public System.String str; // for wildcarded words, this is the substr of the input word,
        // without any of the ? or * which have been seen until now.
        public int strlen; // this is the length of "str" above
		
		public WildSearchItem(bool _asterisk, bool _onechar, System.String _str)
		{
			asterisk = _asterisk;
			onechar = _onechar;
			str = _str;
			// strlen stays 0 when str is null.
			if (str != null)
			{
				strlen = str.Length;
			}
			return ;
		}
	}
}
