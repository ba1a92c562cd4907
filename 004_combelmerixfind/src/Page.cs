using System;
using System.Web.Caching;

namespace com.belmerix.find {
  /** One of these objects is attached to a PageList object per document
   * in that page list.
   */

  public sealed class Page
  {
	/** The offset in the in-URL-BaseList file for this document's URL's base. */
	public  sbyte BaseUrlNo;

	/** The document number in the broken-out anchor list which corresponds to
	  * this document. This will point to an empty string if the document
	  * has no anchor.
	  */
	public  int AnchorBaseNo;

	/** The revision number of the page. */
	public  sbyte RevisionNo;

	/** The name of the document by its URL's filename part. */
	public  string Name;

	/** The title of the document. */
	public  string Title;

	/** A short single-line description for this page, 80 characters or less,
	  * punctuated at the ends with 3 '.' characters.
	  */
	public  string Abstract;

	/** The file number in the TargetBaseList (T.tfl) file of this document's
	  * request object.
	  */
	public  short TargetNo;

	/** How far into the N.hm file the page text is stored. If this value
	  * is zero, the page text has been deleted.
	  */
	public  long PageTextOffset;

	/** The ID of this page's entry in the cache of pages text. Zero means the
	  * page text is not in the cache.
	  */
	public  int PageTextCacheId;

	/** The size of the source coded page in byes.
	  */
	public  int FileSize;

	public  DateTime LastModifiedTime;
	public  DateTime IndexTime;

	/** The number of words in the page. */
	public  int WordCount;

	/// <summary>
	/// Shared by all pages and bumped without a lock, so ids are not certain to be unique under
	/// concurrent calls.
	/// </summary>
	private static int NextFreeCacheId = 1;

	/** Returns the _plain text_ representation of the page from a
	 * document coded representation (i.e. stripped of all markup). This
	 * method may cause a VirtualDbFile to become open to access the N.hm file.
	 *
	 * @param db the SearchDb
	 * @param cache the cache holding page texts and page text files
	 * @return the page text
	 */
	public string PlainText(SearchDb db, Cache cache)
	{
		if(PageTextOffset == 0) {
			//
			// Deleted page texts have zero offsets
			//
			return null;
		}
		//
		// Is there a file to get the pages from?
		//
		if(db.PageTextURL == null) {
			return null;
		}
		// Over HTTP the whole text file is kept in the cache; other schemes cache each page's text
		// by its id.
		bool isHTTP = db.PageTextURL.Scheme == Uri.UriSchemeHttp;
		//
		// See if this file is in the cache. Get a brand new object each
		// time because the cache could have dumped it since we last looked.
		//
		VirtualDbFile vdb = null;
		string rv = null;
		if(isHTTP) {
			// Over HTTP rv is still null here, so the file is always read, though the file object
			// may come from the cache.
			vdb = (VirtualDbFile)cache.Get(db.PageTextURL.ToString());
		}
		else if(PageTextCacheId != 0) {
			try {
				rv = (string)cache.Get(PageTextCacheId.ToString());
			}
			catch(Exception) {
			}
		}
		if(rv == null) {
			// The id is cleared before reloading so a failed read leaves no stale cache id.
			PageTextCacheId = 0;
			try {
				// Locking on the URL object serialises all pages sharing it, since the file object
				// keeps one read position.
				lock(db.PageTextURL) {
					if(isHTTP) {
						if(vdb == null) {
							//
							// Load the page from file
							//
							vdb = new VirtualDbFile(new MemoryDbFile(), db.PageTextURL);
							// The loaded file stays in the cache with no expiry, and later pages
							// reuse it while the cache keeps it.
							cache.Insert(db.PageTextURL.ToString(), vdb, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration);
						}
					}
					else {
						vdb = new VirtualDbFile(new DiskDbFile(), db.PageTextURL);
					}
					vdb.startUsing();
					try {
						// The offset is cast to int, so texts stored beyond 2 GB would be read from
						// the wrong place.
						vdb.moveTo((int)PageTextOffset);
						int comp = vdb.ReadByte();
						//
						// Only compression type 0 is supported
						//
						if(comp == 0) {
							rv = vdb.ReadString();
						}
					}
					finally {
						vdb.stopUsing();
					}
				}
				if(!isHTTP && rv != null) {
					try {
						// Each text cached gets a new id, so an old entry for this page stays in
						// the cache until evicted.
						PageTextCacheId = System.Threading.Interlocked.Increment(ref NextFreeCacheId) - 1;
						cache.Insert(PageTextCacheId.ToString(),
							rv,
							null,
							Cache.NoAbsoluteExpiration,
							Cache.NoSlidingExpiration);
					}
					catch(Exception) {
						PageTextCacheId = 0;
					}
				}
			}
			catch(Exception) {
			}
		}
		return rv;
	}
  }
}
