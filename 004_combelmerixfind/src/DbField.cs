namespace com.belmerix.find {
  /** One of these objects is attached to a document's Document object per DBFIELD.
    */

  public sealed class DbField
  {
      /**
        * Some fields may need to be presented differently to the user, so
        * this string is saved lowercased.
        */
      public  string lcname;

      /**
        * The offset in file W.lp for the list of priorities for this field.
        */
      internal  int fwlptr;

      /// <summary>
      /// The pointer is stored as given; any scaling to a byte offset in W.lp is left to the code
      /// that reads it.
      /// </summary>
      internal DbField(string _lcname, int _fwlptr)
      {
	  lcname = _lcname;
	  fwlptr = _fwlptr;
      }
  }
}
