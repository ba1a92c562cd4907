/*
 * Holds a field name with a search string, keeping the raw string in text and a trimmed character
 * array in SearchText.
 */
#pragma warning disable 162

using System;

namespace com.belmerix.find
{

public sealed class SearchField
{
	public String lcname;
	public String text;

	internal char[] SearchText;
	internal int SearchTextLen;

	public SearchField(String _lcname, String search)
	{
	    lcname = _lcname;
	    Search = search;
   	}

	public String Search
	{
	    get
            {
                if(SearchText==null) return null;
	        return new String(SearchText);
		    }
	    set
            {
	        text = value;
			SearchText = null;
			SearchTextLen = 0;

			// Only leading and trailing whitespace is trimmed; null or blank input leaves
			// SearchText null, so Search then returns null.
			if(value!=null)
			{
		        // turn it into an array of characters, removing empty tokens

			    value = value.Trim();
				SearchTextLen = value.Length;
				if(SearchTextLen==0) return;

		        SearchText = value.ToCharArray();
			}
        }
	}
}

}
