/*
 * Splits a 16-bit modifier into bit fields. For example, 0x0305 gives complex true, index 2,
 * operand 3 and group index 386.
 */
namespace com.belmerix.findex.office
{
	public class PropertyModifier
	{
		internal short data;

		public PropertyModifier(short d)
		{
			data = d;
		}

		public virtual bool IsComplex()
		{
			if ((data & 0x0001) == 0x0001)
			{
				return true;
			}

			return false;
		}

		public virtual int GetRgsprmPrmIndex()
		{
			return (data & 0x00FE) >> 1;
		}

		public virtual int GetOperand()
		{
			return (data & 0xFF00) >> 8;
		}

		public virtual int GetGrpprlIndex()
		{
			return data >> 1;
		}
	}
}
