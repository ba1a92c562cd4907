/*
 * Holds a table of iMac structures of cbStruct bytes each, preceded by iMac+1 four-byte positions,
 * read from a stream in one pass. Entry i is bounded by GetFC(i) and GetFC(i+1), and
 * GetStructBytes copies one entry out.
 */
namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using IntegerField = org.apache.poi.util.IntegerField;

	public class PLCF
	{
		internal int iMac;
		internal int cbStruct;
		internal byte[] rgfc;
		internal byte[] rgstruct;

		/// <summary>
		/// cb is the total byte size: each entry takes 4 position bytes plus ssize, and there is
		/// one extra trailing position. For example, cb=28 and ssize=8 give iMac=(28-4)/12=2 and a
		/// 12-byte rgfc.
		/// </summary>
		public PLCF(int cb, int ssize)
		{
			cbStruct = ssize;
			iMac = (cb - 4) / (4 + cbStruct);
			rgfc = new byte[4 * (iMac + 1)];
			rgstruct = new byte[iMac * cbStruct];
		}

		/// <summary>
		/// Positions are read first, then structures. Read must run before any getter.
		/// </summary>
		public virtual void Read(DocumentInputStream docstream)
		{
			docstream.Read(rgfc, 0, rgfc.Length);
			docstream.Read(rgstruct, 0, rgstruct.Length);
		}

		public virtual int GetStructCount()
		{
			return iMac;
		}

		public virtual byte[] GetStructBytes(int index)
		{
			int j;
			byte[] s = new byte[cbStruct];

			for (j = 0; j < cbStruct; j++)
			{
				s[j] = rgstruct[j + index * cbStruct];
			}

			return s;
		}

		public virtual int GetFC(int index)
		{
			IntegerField temp = new IntegerField(index * 4, rgfc);
			return temp.get();
		}
	}
}
