/*
 * Exception for rejected content; PublisherParser.Parse reports its message through the callback.
 */
using System;

namespace com.belmerix.findex.office
{
	public class WDPException : Exception
	{
		public WDPException(string msg) : base(msg)
		{
		}
	}
}
