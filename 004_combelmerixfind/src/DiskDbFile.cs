using System;
using System.IO;
using System.Net;

namespace com.belmerix.find {

  /** An implementation of the DbFile class that accesses the database by
   * file positioning.
   */
  public class DiskDbFile : DbFile
  {
	/** The url of the database resource. */
	private Uri url = null;

	/** The open stream. */
 	private Stream dbis = null;

	/** Constructor. */
	public DiskDbFile()
	{
	}

	/** Sets the URL of the database.
	 *
	 * @param _url the URL of the resource containing the database
	 * @return true always
	 */
	public virtual bool Load(Uri _url)
	{
		// Nothing is opened or checked here, so a bad URL only shows up later when startUsing
		// fails.
		url = _url;
		return true;
	}

	/** Positions the file cursor to a given byte offset.
	 *
	 * @param ptr The byte offset to move the cursor to
	 * @return whether or not the position was valid
	 */
	public virtual bool moveTo(long ptr)
	{
		try {
			// Setting Position needs a seekable stream; a response stream that cannot seek throws,
			// and that is reported as false.
			dbis.Position = ptr;
			return true;
		}
		catch(Exception) {
			return false;
		}
	}

	/** Reads a byte from the file, returning -1 on end of file. This can
	 * be used in conjunction with a mark recording the starting position,
	 * to read unbounded structures without knowing the size in advance and
	 * without testing for end of file each time.
	 *
	 * @return the byte read, or -1 if at end of file
	 */
	public virtual int readnoeof()
	{
		try {
			// Any read failure, including a null stream after a failed startUsing, comes back as
			// -1 just like end of file.
			return dbis.ReadByte();
		}
		catch(Exception) {
			return -1;
		}
	}

	/** Although this class doesn't act like a stream open/close pairs must be
	 * used before and after each bout of searching to mimic MemoryDbFile.
	 */
	public virtual void startUsing()
	{
		try {
			// A failed open leaves dbis null, so later moveTo returns false and readnoeof returns
			// -1 instead of throwing.
			dbis = WebRequest.Create(url).GetResponse().GetResponseStream();
		}
		catch(Exception) {
		}
	}

	/** @see #startUsing */
	public virtual void stopUsing()
	{
		// Closing and clearing makes a second stopUsing harmless and lets startUsing open a fresh
		// stream.
		if(dbis != null) dbis.Close();
		dbis = null;
	}
  }
}
