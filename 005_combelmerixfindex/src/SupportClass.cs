global using SupportClass = com.belmerix.util.SupportClass;

using System;
using System.Collections;
using System.IO;

namespace com.belmerix.util {
	/// <summary>
	/// Helpers in the manner of the Java library the indexer was first written against.
	/// </summary>
	public class SupportClass {
		public static void WriteStackTrace(Exception e, TextWriter writer) {
			writer.WriteLine(e.StackTrace);
			writer.Flush();
		}

		public static long FileLength(FileInfo file) {
			file.Refresh();
			return file.Exists ? file.Length : 0;
		}

		/// <summary>Copies the low bytes of count characters of the string from start into target at index.</summary>
		public static void GetSBytesFromString(string source, int start, int count, ref sbyte[] target, int index) {
			for (int i = 0; i < count; i++)
				target[index + i] = (sbyte)source[start + i];
		}

		public static byte[] ToByteArray(sbyte[] sbytes) {
			byte[] bytes = new byte[sbytes.Length];
			Buffer.BlockCopy(sbytes, 0, bytes, 0, sbytes.Length);
			return bytes;
		}

		/// <summary>Makes the list size long, padding with nulls or dropping the tail.</summary>
		public static void SetSize(ArrayList list, int size) {
			if (size < list.Count)
				list.RemoveRange(size, list.Count - size);
			else
				while (list.Count < size)
					list.Add(null);
		}

		/// <summary>Splits a string at runs of delimiters, as Java's StringTokenizer does.</summary>
		public class Tokenizer {
			private string[] tokens;
			private int next = 0;

			public Tokenizer(string source) : this(source, " \t\n\r\f") {
			}

			public Tokenizer(string source, string delimiters) {
				tokens = source.Split(delimiters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			}

			/// <summary>The number of tokens not yet taken.</summary>
			public int Count {
				get { return tokens.Length - next; }
			}

			public bool HasMoreTokens() {
				return next < tokens.Length;
			}

			public string NextToken() {
				if (next == tokens.Length)
					throw new InvalidOperationException("no more tokens");
				return tokens[next++];
			}
		}
	}
}
