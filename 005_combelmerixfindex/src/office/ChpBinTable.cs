using System.Collections;

namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using IntegerField = org.apache.poi.util.IntegerField;
	using ShortField = org.apache.poi.util.ShortField;

	/// <summary>
	/// The character property bin table of a Word document: the table stream's PLCF of page
	/// numbers of the character property pages (FKPs) in the main stream. It lists, in order, the
	/// file offsets of the runs marked as special characters (sprmCFSpec).
	/// </summary>
	public class ChpBinTable
	{
		private const int sprmCFSpec = 0x0855;
		private ArrayList specFCs = new ArrayList();
		private int next = 0;

		public virtual void Read(DocumentInputStream table, DocumentInputStream main, fclcb f)
		{
			f.SeekToFC(table);
			PLCF bte = new PLCF(f.lcb, 4);
			bte.Read(table);
			byte[] fkp = new byte[512];
			for (int i = 0; i < bte.GetStructCount(); i++)
			{
				int pn = new IntegerField(0, bte.GetStructBytes(i)).get() & 0x3FFFFF;
				main.Seek((long)pn * 512, System.IO.SeekOrigin.Begin);
				if (main.Read(fkp, 0, 512) != 512)
					break;
				// The page holds crun+1 run offsets, then crun words locating each run's CHPX.
				int crun = fkp[511];
				for (int run = 0; run < crun; run++)
				{
					int chpx = fkp[4 * (crun + 1) + run] * 2;
					if (chpx != 0 && IsSpecial(fkp, chpx + 1, fkp[chpx]))
						specFCs.Add(new IntegerField(4 * run, fkp).get());
				}
			}
			specFCs.Sort();
		}

		/// <summary>Whether the property modifiers at offset set sprmCFSpec on.</summary>
		private static bool IsSpecial(byte[] page, int offset, int size)
		{
			int end = System.Math.Min(offset + size, page.Length);
			while (offset + 2 <= end)
			{
				int sprm = new ShortField(offset, page).Value & 0xFFFF;
				offset += 2;
				if (sprm == sprmCFSpec)
					return offset < end && page[offset] != 0;
				switch (sprm >> 13)
				{
					case 0: case 1: offset += 1; break;
					case 2: case 4: case 5: offset += 2; break;
					case 3: offset += 4; break;
					case 7: offset += 3; break;
					default: offset += offset < end ? page[offset] + 1 : 1; break;
				}
			}
			return false;
		}

		/// <summary>The file offset of the next special character, or int.MaxValue after the last.</summary>
		public virtual int GetNextSpecCharFC()
		{
			return next < specFCs.Count ? (int)specFCs[next++] : int.MaxValue;
		}
	}
}
