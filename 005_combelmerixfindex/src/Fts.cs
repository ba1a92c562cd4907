using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using com.belmerix.find;

namespace com.belmerix.findex {
	/// <summary>
	/// Helpers shared by the index writer (FullTextScanner) and IndexInstructions. Values are
	/// written little-endian and strings as NUL-terminated UTF-8, as 004's VirtualDbFile and
	/// SignedInt read them.
	/// </summary>
	public sealed class Fts {
		/// <summary>The number of priorities a word has; the search (DoSearch) uses the same.</summary>
		public const int NUM_PRIORITIES = 4;

		public static void Write12or4(Stream s, int size, int value) {
			Write12or4(s, size, value, false);
		}

		/// <summary>Writes a 1-, 2- or 4-byte value; last sets its top bit, the end of a list.</summary>
		public static void Write12or4(Stream s, int size, int value, bool last) {
			if (last)
				value |= 1 << (size * 8 - 1);
			for (int i = 0; i < size; i++)
				s.WriteByte((byte)(value >> (8 * i)));
		}

		/// <summary>Reads a value Write12or4 wrote: sizes 1 and 2 unsigned, 4 signed.</summary>
		public static int Read12or4(Stream s, int size) {
			int value = 0;
			for (int i = 0; i < size; i++) {
				int b = s.ReadByte();
				if (b < 0)
					throw new EndOfStreamException();
				value |= b << (8 * i);
			}
			return value;
		}

		public static void Write8(Stream s, long value) {
			Write12or4(s, 4, (int)value);
			Write12or4(s, 4, (int)(value >> 32));
		}

		/// <summary>Writes the byte value count times.</summary>
		public static void WriteBytes(Stream s, int value, int count) {
			for (int i = 0; i < count; i++)
				s.WriteByte((byte)value);
		}

		/// <summary>Writes the string as UTF-8 and a NUL (null as an empty string); returns the bytes written.</summary>
		public static int WriteString(Stream s, string str) {
			byte[] bytes = ToUTF8(str ?? "");
			s.Write(bytes, 0, bytes.Length);
			s.WriteByte(0);
			return bytes.Length + 1;
		}

		public static string ReadString(Stream s) {
			MemoryStream bytes = new MemoryStream();
			int b;
			while ((b = s.ReadByte()) != 0) {
				if (b < 0)
					throw new EndOfStreamException();
				bytes.WriteByte((byte)b);
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		public static byte[] ToUTF8(string str) {
			return Encoding.UTF8.GetBytes(str);
		}

		/// <summary>Decodes a string whose characters are the bytes of UTF-8 text, as read in Latin-1.</summary>
		public static string FromUTF8(string raw) {
			return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(raw));
		}

		/// <summary>The index of the ':' ending the URL's scheme ("http:", "file:"), or 0 for a relative URL.</summary>
		public static int IsAbsoluteURL(string url) {
			return SearchDb.isAbsoluteURL(url) ? url.IndexOf(':') : 0;
		}

		/// <summary>
		/// Turns backslashes into slashes and takes "." and "name/.." steps out of the path of a
		/// URL or file path; the scheme, host, query and fragment are left as they are.
		/// </summary>
		public static string Normalise(string url) {
			if (url == null)
				return null;
			url = url.Replace('\\', '/');
			int start = IsAbsoluteURL(url);
			if (start > 0) {
				start++;
				if (url.Substring(start).StartsWith("//")) {
					int slash = url.IndexOf('/', start + 2);
					start = slash == -1 ? url.Length : slash;
				}
			}
			int end = url.IndexOfAny(new char[] { '?', '#' }, start);
			if (end == -1)
				end = url.Length;
			string[] steps = url.Substring(start, end - start).Split('/');
			List<string> path = new List<string>();
			for (int i = 0; i < steps.Length; i++) {
				bool lastStep = i == steps.Length - 1;
				if (steps[i] == "." && steps.Length > 1) {
					if (lastStep)
						path.Add("");
				}
				else if (steps[i] == ".." && path.Count > 0 && path[path.Count - 1] != ".." && path[path.Count - 1] != "") {
					path.RemoveAt(path.Count - 1);
					if (lastStep)
						path.Add("");
				}
				else
					path.Add(steps[i]);
			}
			return url.Substring(0, start) + string.Join("/", path.ToArray()) + url.Substring(end);
		}

		public static bool StringIsNullOrBlank(string s) {
			return string.IsNullOrWhiteSpace(s);
		}
	}
}
