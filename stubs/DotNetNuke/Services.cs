// Stands in for DotNetNuke's exception log: the exception goes to the standard error stream.
using System;

namespace DotNetNuke.Services.Exceptions
{
	public class Exceptions
	{
		public static void LogException(Exception exc)
		{
			Console.Error.WriteLine(exc);
		}
	}
}
