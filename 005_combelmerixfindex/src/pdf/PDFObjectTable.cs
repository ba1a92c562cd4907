namespace com.belmerix.findex.pdf
{
	/// <summary>A list of PDF objects: the objects of an array, or the file's objects by number.</summary>
	public class PDFObjectTable : System.Collections.ArrayList
	{
		/// <summary>The object at i, or null for an empty slot or one past the end.</summary>
		public virtual PDFObject GetAt(int i)
		{
			return i >= 0 && i < Count ? (PDFObject)this[i] : null;
		}

		public virtual void SetAt(int i, PDFObject obj)
		{
			this[i] = obj;
		}

		public virtual int GetSize()
		{
			return Count;
		}

		public override void Clear()
		{
			RemoveRange(0, Count);
		}
	}
}
