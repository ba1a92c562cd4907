namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;
	using IntegerField = org.apache.poi.util.IntegerField;
	using ShortField = org.apache.poi.util.ShortField;

	/// <summary>
	/// The complex part (CLX) of a Word document's table stream: property modifiers, then the
	/// piece table that says where each run of the text lies in the main stream.
	/// </summary>
	public class ComplexPart
	{
		internal PieceTable pieces;

		public virtual void Read(DocumentInputStream table, fclcb f)
		{
			f.SeekToFC(table);
			long end = (long)f.fc + f.lcb;
			while (table.Position < end)
			{
				int clxt = table.ReadByte();
				if (clxt == 1)
				{
					// A grpprl of property modifiers, with a 2-byte size.
					ShortField cb = new ShortField(0);
					cb.readFromStream(table);
					table.Seek(cb.Value & 0xFFFF, System.IO.SeekOrigin.Current);
				}
				else if (clxt == 2)
				{
					byte[] lcb = new byte[4];
					table.Read(lcb, 0, 4);
					pieces = new PieceTable(new IntegerField(0, lcb).get());
					pieces.Read(table);
					return;
				}
				else
				{
					throw new WDPException("Bad complex part in Word document");
				}
			}
			throw new WDPException("No piece table in Word document");
		}

		public virtual int GetPieceCount()
		{
			return pieces.GetStructCount();
		}

		public virtual PieceDescriptor GetPCD(int index)
		{
			return pieces.GetPCD(index);
		}
	}
}
