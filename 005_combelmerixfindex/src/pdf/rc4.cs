namespace com.belmerix.findex.pdf
{
	/// <summary>The RC4 stream cipher of PDF's standard security handler.</summary>
	public class rc4
	{
		private byte[] state = new byte[256];
		private int x, y;

		public void prepare_key(byte[] key, int keyLength)
		{
			for (int i = 0; i < 256; i++)
				state[i] = (byte)i;
			x = y = 0;
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + state[i] + key[i % keyLength]) & 0xFF;
				byte t = state[i]; state[i] = state[j]; state[j] = t;
			}
		}

		/// <summary>Encrypts or decrypts the first length bytes of buffer in place.</summary>
		public void crypt(byte[] buffer, int length)
		{
			for (int n = 0; n < length; n++)
			{
				x = (x + 1) & 0xFF;
				y = (y + state[x]) & 0xFF;
				byte t = state[x]; state[x] = state[y]; state[y] = t;
				buffer[n] ^= state[(state[x] + state[y]) & 0xFF];
			}
		}
	}
}
