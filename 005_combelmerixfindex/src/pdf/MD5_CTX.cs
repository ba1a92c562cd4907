using System.Security.Cryptography;

namespace com.belmerix.findex.pdf
{
	/// <summary>MD5 in the init, update, final form the security handler calls, on the framework's MD5.</summary>
	public class MD5_CTX
	{
		private MD5 md5;

		public void MD5Init()
		{
			md5 = MD5.Create();
		}

		public void MD5Update(byte[] input, int length)
		{
			md5.TransformBlock(input, 0, length, null, 0);
		}

		/// <summary>Writes the 16-byte digest into digest.</summary>
		public void MD5Final(byte[] digest)
		{
			md5.TransformFinalBlock(new byte[0], 0, 0);
			System.Array.Copy(md5.Hash, digest, 16);
		}
	}
}
