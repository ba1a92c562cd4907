using System;

namespace com.belmerix.find {

  /** One of these objects is allocated per PageList object.
   */

  public sealed class PrioritisedPageList
  {
	/** The character appended to the directory path to complete the full
	  * pathname of the resource. This is a single character, 0..63
	  */
	public  int dbno;

	/** A binary 4-bit value flagging the presence of this page in each of
	  * the priority lists it is present in within the priority bucket it
	  * is rooted in.
	  */
	public  int PriorityBits;

	/** Which page in the database corresponds to this reference. */
	public  int pageno;

	/** Flags the size of the positions list:<ul>
	  * <li>1= small list of 1-byte only values
	  * <li>2= mid-sized list of 2-byte (short) only values
	  * <li>3= no positions list instance for this page
	  * <li>4= big position list
	  * </ul>
	  */
	public  sbyte pos;

	/** Which the earliest anchor in the document position corresponds to that
	  * containing this reference.
	  */
	public  sbyte anchorno;

	/** How far into the appropriate W.l* file the positions list for this
	  * document is.
	  */
	public  int position;

	/** How many positions in this list. */
	public  int wordcount;

	/** If the list contains pages with words that match the case of the
	  * query, only these should be returned.
	  */
	public bool ListMatchCaseFirst;

	/** For WordResults.displayHTML this points to an ArrayList of words which
	  * match the query, to allow highlighting of these to be performed if
	  * requested.
	  */
	public System.Collections.ArrayList displayHTMLwords;
  }
}
