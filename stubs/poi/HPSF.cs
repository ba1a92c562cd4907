// Replacement for Java POI's org.apache.poi.hpsf as the office parsers call it. NPOI reads the
// property set; the properties are then laid out as the callers read them: entry pid-1 holds
// property pid, entry 0 the code page as a DWord at offset 4, and the title (2), subject (3) and
// keywords (5) as their bytes in that code page.
using System;
using System.IO;
using System.Text;

namespace org.apache.poi.hpsf {
	public class Property {
		private object value;

		internal Property(object value) {
			this.value = value;
		}

		public object getValue() {
			return value;
		}
	}

	public class PropertySet {
		internal Property[] properties;

		public Property[] getProperties() {
			return properties;
		}
	}

	public class SummaryInformation : PropertySet {
	}

	public class PropertySetFactory {
		public static PropertySet create(Stream stream) {
			NPOI.HPSF.PropertySet ps = new NPOI.HPSF.PropertySet(NPOI.Util.IOUtils.ToByteArray(stream));
			PropertySet set = ps.IsSummaryInformation ? new SummaryInformation() : new PropertySet();
			int codepage = ps.FirstSection.Codepage;
			if (codepage <= 0)
				codepage = 1252;
			int count = 5;
			foreach (NPOI.HPSF.Property p in ps.Properties)
				count = Math.Max(count, (int)p.ID);
			// An id the set lacks holds no bytes, which the callers read as an empty value.
			set.properties = new Property[count];
			for (int i = 1; i < count; i++)
				set.properties[i] = new Property(new byte[0]);
			byte[] cp = new byte[8];
			cp[0] = 2;	// VT_I2
			NPOI.Util.LittleEndian.PutInt(cp, 4, codepage);
			set.properties[0] = new Property(cp);
			foreach (NPOI.HPSF.Property p in ps.Properties) {
				if (p.ID < 2)
					continue;
				object value = p.Value;
				if (value is string && set is SummaryInformation)
					value = Encoding.GetEncoding(codepage).GetBytes((string)value);
				set.properties[(int)p.ID - 1] = new Property(value);
			}
			return set;
		}
	}
}

namespace org.apache.poi.hpsf.littleendian {
	public class DWord {
		private int value;

		public DWord(byte[] data, int offset) {
			value = NPOI.Util.LittleEndian.GetInt(data, offset);
		}

		public int intValue() {
			return value;
		}
	}
}
