using System;
using System.Text;

namespace com.belmerix.findex {
	/// <summary>
	/// A multi-byte character set as ParseHTML decodes it: for each byte 0..255, null when the
	/// byte stands for itself, or its LeadBytes: the character of a single byte, or the characters
	/// of the trail bytes 0x40..0xFF that follow a lead byte. Built from the framework's encoding.
	/// </summary>
	public class MBCharSet {
		internal LeadBytes[] csLeadBytes = new LeadBytes[256];

		public MBCharSet(string name) : this(Encoding.GetEncoding(name)) {
		}

		internal MBCharSet(Encoding encoding) {
			for (int lead = 0x80; lead <= 0xFF; lead++) {
				char[] trailers = new char[0x100 - 0x40];
				bool anyTrailer = false;
				for (int trail = 0x40; trail <= 0xFF; trail++) {
					char ch = Decode(encoding, new byte[] { (byte)lead, (byte)trail });
					trailers[trail - 0x40] = ch == 0 ? ' ' : ch;
					anyTrailer |= ch != 0;
				}
				LeadBytes lb = new LeadBytes();
				if (anyTrailer)
					lb.Trailers = trailers;
				else
					lb.Translated = Decode(encoding, new byte[] { (byte)lead });
				if (lb.Trailers != null || lb.Translated != 0)
					csLeadBytes[lead] = lb;
			}
		}

		/// <summary>The one character the bytes stand for, or 0 when they are not exactly one character.</summary>
		internal static char Decode(Encoding encoding, byte[] bytes) {
			string s;
			try {
				s = encoding.GetString(bytes);
			} catch (Exception) {
				return (char)0;
			}
			if (s.Length != 1 || s[0] == '\uFFFD' || s[0] == '?')
				return (char)0;
			return s[0];
		}
	}

	/// <summary>Simplified Chinese (GB2312), also used for HZ text.</summary>
	public class CharSet936 : MBCharSet {
		public CharSet936(string name) : base(name) {
		}
	}
}
