namespace com.belmerix.findex.pdf
{
	// a simple wrapper for ints - because they're passed by reference

	public class cInt
	{
		public int value = 0;

	}

	// ---------- CXrefEntry

	public class CXrefEntry
	{
		public CXrefEntry()
		{
			offset = 0;
			generation = 0;
			inuse = false;
		}

		public virtual long GetOffset()
		{
			return offset;
		}

		public virtual bool IsInUse()
		{
			return inuse;
		}

		public CXrefEntry(long o, int g, bool i)
		{
			offset = o;
			generation = g;
			inuse = i;
		}

		private long offset;
		private int generation;
		private bool inuse;
	}

	// ---------- Xref

	public class CXrefTable : System.Collections.ArrayList
	{
		// discards the elements in the table
		public virtual void Clear()
		{
			RemoveRange(0, Count);
		}

		public virtual CXrefEntry GetAt(int i)
		{
			return (CXrefEntry)this[i];
		}

		public virtual void SetAt(int i, CXrefEntry pEnt)
		{
			this[i] = pEnt;
		}
	}
}
