namespace com.belmerix.find
{
	/// <summary>
	/// Reads a signed value whose top bit marks the last entry of a list. The flag is stripped, so
	/// value is never negative.
	/// </summary>
	sealed internal class SignedInt
	{
		public int value;
		public bool atend;
		
		// signed int
		public SignedInt(short size, VirtualDbFile dbfile)
		{
			sbyte byteval;
			short shortval;
            // Size 2 with bytes 0x05 0x80 reads as word 0x8005: atend becomes true and the value
            // is 5. Any size other than 1, 2 or 4 throws.
            switch (size)
            {
			
                case 1: 
                    byteval = dbfile.ReadByte();
                    if (byteval < 0)
                    {
                        atend = true; // validly occurs at end only
                        byteval = (sbyte) (byteval & (sbyte) (0x7F));
                    }
                    value = byteval;
                    return ;
			
                case 2: 
                    shortval = dbfile.ReadWord();
                    if (shortval < 0)
                    {
                        atend = true; // validly occurs at end only
                        shortval = (short) (shortval & (short) (0x7FFF));
                    }
                    value = shortval;
                    return ;
			
                case 4: 
                    value = dbfile.ReadDword();
                    if (value < 0)
                    {
                        atend = true; // validly occurs at end only
                        value = value & 0x7FFFFFFF;
                        return ;
                    }
                    break;
			
                default: 
                    throw new System.IO.IOException("Bad SignedInt size: " + size);
			
            }
		}
	}
}
