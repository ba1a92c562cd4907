// Replacement for Java POI's org.apache.poi.util fields and little-endian reads, handing on to NPOI.
using System.IO;

namespace org.apache.poi.util {
	public class ShortField : NPOI.Util.ShortField {
		public ShortField(int offset) : base(offset) {
		}

		public ShortField(int offset, byte[] data) : base(offset, data) {
		}

		public void readFromStream(Stream stream) {
			ReadFromStream(stream);
		}
	}

	public class IntegerField : NPOI.Util.IntegerField {
		public IntegerField(int offset, byte[] data) : base(offset, data) {
		}

		public int get() {
			return Value;
		}
	}

	public class LittleEndian {
		public static double getDouble(byte[] data) {
			return NPOI.Util.LittleEndian.GetDouble(data);
		}

		public static double getDouble(byte[] data, int offset) {
			return NPOI.Util.LittleEndian.GetDouble(data, offset);
		}

		public static int getInt(byte[] data, int offset) {
			return NPOI.Util.LittleEndian.GetInt(data, offset);
		}
	}
}
