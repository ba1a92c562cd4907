using System;
using System.IO;
using System.Net;

namespace com.belmerix.find {

  /**
   * An implementation of the DbFile class that accesses the database by
   * copying the whole database file into memory and responding to these
   * data, thus avoiding systems having then to handle very many simultaneous
   * filepositioning IO operations at once.
   *
   * <p>Using this class only affects the speed penalty when loading the
   * database from the URL, but this is proportionally quite small compared
   * to the speeding up of random file access.
   */

  public class MemoryDbFile : DbFile
  {
	private byte[] buffer = null;
	private long buffersize = 0;
	private long bufferptr = 0;
	private bool reportLoadError = true;
	private Caller caller = null;

	public MemoryDbFile()
	{
	}

	public MemoryDbFile(bool _reportLoadError)
	{
		reportLoadError = _reportLoadError;
	}

	public MemoryDbFile(Caller _caller)
	{
		caller = _caller;
	}

	public virtual bool Load(Uri url)
	{
		Stream strm = null;
		try {
			strm = WebRequest.Create(url).GetResponse().GetResponseStream();
			// The buffer grows from 10000 bytes by a factor of four each time it fills, so 10000,
			// 40000, 160000.
			int size = 10000;
			buffer = new byte[size];
			if(buffer == null) {
				return false;
			}
			int count = 0;
			int total = 0;
			bool EOS = false;
			while(true) {
				int thissize = size - count;
				while(thissize != 0) {
					int thisread = strm.Read(buffer, count, thissize);
					if(thisread == 0) {
						EOS = true;
						break;
					}
					total += thisread;
					thissize -= thisread;
					count += thisread;
					if(caller != null) caller.ReportTotalBytesReceived(total);
				}
				if(EOS) {
					break;
				}
				//
				// Enlarge the buffer
				//
				if(count != size || count != total) {
					return false;
				}
				long newsize = size<<2;
				// The shift is done in int before widening, so an overflow shows up here as a
				// smaller or negative size.
				if(newsize < size) {
					return false;
				}
				byte[] newbuffer = new byte[newsize];
				if(newbuffer == null) {
					return false;
				}
				Array.Copy(buffer, 0, newbuffer, 0, size);
				buffer = newbuffer;
				size = (int)newsize;
			}
			buffersize = total;
			bufferptr = 0;
			strm.Close();
			//
			// Realloc the buffer to the correct size
			//
			byte[] temp = buffer;
			// The buffer is trimmed to the bytes actually read so buffersize and buffer.Length
			// agree.
			buffer = new byte[total];
			if(buffer == null) {
				return false;
			}
			Array.Copy(temp, 0, buffer, 0, total);
		}
		catch(Exception ex) {
			// Load errors are reported only when a caller was given and reporting was not switched
			// off.
			if(reportLoadError && caller != null) caller.ReportException(ex);
			return false;
		}
		finally {
			if(strm != null) strm.Close();
		}
		return true;
	}

	public virtual bool moveTo(long ptr)
	{
		bufferptr = ptr;
		// The position is stored even when out of range, so later reads return -1 until moveTo is
		// called again.
		if(bufferptr < 0 || bufferptr >= buffersize) {
			return false;
		}
		return true;
	}

	public virtual int readnoeof()
	{
		if(bufferptr < 0 || bufferptr >= buffersize) {
			return - 1;
		}
		// Bytes come back as 0-255, so -1 always means out of range.
		return buffer[bufferptr++];
	}

	/// <summary>
	/// The whole file is already in memory, so there is nothing to open or close; these exist so
	/// callers can treat both file kinds alike.
	/// </summary>
	public virtual void startUsing()
	{
	}

	public virtual void stopUsing()
	{
	}
  }
}
