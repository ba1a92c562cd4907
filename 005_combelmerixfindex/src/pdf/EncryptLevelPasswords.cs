using System;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Password checks of the standard security handler, revisions 2 and 3.
	/// </summary>
	public partial class EncryptLevel
	{
		/// <summary>
		/// Whether the key made from a user password is right: the file's /U value is the padding
		/// string encrypted with it (revision 2), or, in its first 16 bytes, the MD5 of the padding
		/// and the file ID put through RC4 twenty times (revision 3).
		/// </summary>
		internal bool UokFromEncryptionKey(byte[] key)
		{
			byte[] u;
			int compare;
			if (EncryptRvalue.value == 2)
			{
				u = (byte[])pads.Clone();
				rc4 r = new rc4();
				r.prepare_key(key, EncryptKeyBytes);
				r.crypt(u, 32);
				compare = 32;
			}
			else
			{
				MD5_CTX md5 = new MD5_CTX();
				md5.MD5Init();
				md5.MD5Update(pads, 32);
				if (FileIdBuffer != null)
					md5.MD5Update(FileIdBuffer, FileIdBufferLen);
				u = new byte[16];
				md5.MD5Final(u);
				RC4Rounds(key, u, 16, false);
				compare = 16;
			}
			for (int i = 0; i < compare; i++)
				if (u[i] != UserPassword[i])
					return false;
			return true;
		}

		/// <summary>
		/// Whether the password is the owner's: its MD5 (hashed whole 50 more times in revision 3)
		/// gives the key that decrypts the file's /O value to the padded user password, which must
		/// then pass.
		/// </summary>
		internal bool OwnerPasswordOK(string Password)
		{
			byte[] pass = toByteArray(Password);
			byte[] padded = new byte[32];
			int len = Math.Min(pass.Length, 32);
			Array.Copy(pass, padded, len);
			Array.Copy(pads, 0, padded, len, 32 - len);
			byte[] digest = new byte[16];
			MD5_CTX md5 = new MD5_CTX();
			md5.MD5Init();
			md5.MD5Update(padded, 32);
			md5.MD5Final(digest);
			if (EncryptRvalue.value == 3)
			{
				for (int i = 0; i < 50; i++)
				{
					md5 = new MD5_CTX();
					md5.MD5Init();
					md5.MD5Update(digest, 16);
					md5.MD5Final(digest);
				}
			}
			byte[] user = (byte[])OwnerPassword.Clone();
			RC4Rounds(digest, user, 32, true);
			char[] userPassword = new char[32];
			for (int i = 0; i < 32; i++)
				userPassword[i] = (char)user[i];
			return UserPasswordOK(new string(userPassword));
		}

		/// <summary>
		/// RC4 with the key (revision 2), or twenty times with the key XOR-ed with 0..19 (revision
		/// 3), counting down when decrypting.
		/// </summary>
		private void RC4Rounds(byte[] key, byte[] data, int length, bool decrypt)
		{
			int rounds = EncryptRvalue.value == 3 ? 20 : 1;
			byte[] roundKey = new byte[EncryptKeyBytes];
			for (int n = 0; n < rounds; n++)
			{
				int round = decrypt ? rounds - 1 - n : n;
				for (int i = 0; i < EncryptKeyBytes; i++)
					roundKey[i] = (byte)(key[i] ^ round);
				rc4 r = new rc4();
				r.prepare_key(roundKey, EncryptKeyBytes);
				r.crypt(data, length);
			}
		}
	}
}
