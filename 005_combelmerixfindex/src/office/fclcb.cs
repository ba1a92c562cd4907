/*
 * Pairs a stream offset fc with a byte count lcb, as returned by FileInformationBlock.GetFCLCBAt;
 * SeekToFC moves a stream to fc.
 */
namespace com.belmerix.findex.office
{
	using DocumentInputStream = org.apache.poi.poifs.filesystem.DocumentInputStream;

	public class fclcb
	{
		public int fc;
		public int lcb;

		public fclcb(int f, int l)
		{
			fc = f;
			lcb = l;
		}

		public virtual void SeekToFC(DocumentInputStream docstream)
		{
			docstream.Seek(fc, System.IO.SeekOrigin.Begin);
		}
	}
}
