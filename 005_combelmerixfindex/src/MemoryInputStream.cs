/*
 * Copies an input stream into this MemoryStream in reads of up to 2048 bytes, stopping at end of
 * stream or at the first read exception, then rewinds and returns the bytes copied.
 */
using System;
using System.IO;
namespace com.belmerix.findex
{
	
	public class MemoryInputStream : MemoryStream
	{
		public virtual int ReadStreamIntoMemory(Stream inputstream)
		{
			int bufsize = 2048, offset = 0;
			byte[] buffer = new byte[bufsize];
			if (buffer == null)
				return 0;
			int nread = 0;
			try
			{
				int nr;
				while ((nr = inputstream.Read(buffer, offset, bufsize)) > 0)
				{
					nread += nr;
					Write(buffer, 0, nr);
				}
			}
			catch (System.Exception)
			{
			}
			Seek(0, System.IO.SeekOrigin.Begin);
			return nread;
		}
	}
}
