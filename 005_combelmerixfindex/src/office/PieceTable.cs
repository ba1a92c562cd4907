/*
 * A PLCF with 8-byte entries whose Read wraps each entry in a PieceDescriptor, bounded by
 * consecutive positions.
 */
namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;

	public class PieceTable : PLCF
	{
		internal PieceDescriptor[] pcd;

		public PieceTable(int length) : base(length, 8)
		{
		}

		public override void Read(DocumentInputStream docstream)
		{
			base.Read(docstream);

			pcd = new PieceDescriptor[GetStructCount()];

			for (int i = 0; i < GetStructCount(); i++)
			{
				// The extra trailing position in rgfc is what makes GetFC(i + 1) valid for the
				// last entry.
				pcd[i] = new PieceDescriptor(GetStructBytes(i), GetFC(i), GetFC(i + 1));
			}

		}

		public virtual PieceDescriptor GetPCD(int index)
		{
			return pcd[index];
		}
	}
}
