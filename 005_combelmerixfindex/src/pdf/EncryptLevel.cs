using System;
using System.Collections;
using System.Text;

namespace com.belmerix.findex.pdf
{
    public partial class EncryptLevel : ObjectLevel
    {
        // encryption variables
        internal byte[] FileIdBuffer;
        /// <summary>
        /// Tracks FileIdBuffer's length, and is used whenever FileIdBuffer is not null.
        /// </summary>
        internal int FileIdBufferLen;
        internal byte[] OwnerPassword;
        internal byte[] UserPassword;
        internal cInt EncryptKeyLength;
        /// <summary>
        /// Number of bytes of EncryptionKey in use, at most 16, which is the array size.
        /// </summary>
        internal int EncryptKeyBytes;
        internal cInt EncryptPvalue;
        internal cInt EncryptRvalue;
        internal cInt EncryptVvalue;
        internal byte[] EncryptionKey;
        internal bool CryptoOK;

        public ArrayList Passwords;

        internal EncryptLevel()
        {
            FileIdBuffer = null;
            FileIdBufferLen = 0;
            OwnerPassword = new byte[32];
            UserPassword = new byte[32];
            EncryptKeyLength = new cInt(); EncryptKeyBytes = 0;
            EncryptPvalue = new cInt(); EncryptRvalue = new cInt(); EncryptVvalue = new cInt();
            EncryptionKey = new byte[16];
            this.Passwords = new ArrayList(10);
        }

        /// <summary>
        /// "16 byte string that's been encrypted at least once". Stored
        /// in the PDF file known as FileCtx->FileIdBuffer.
        /// </summary>
        /// <param name="trailer">document trailer dict</param>
        internal void GetFileId(PDFDictObj trailer)
        {
            // Only the first /ID string is used, and only the first time a trailer supplies one.
            PDFArrayObj a = (PDFArrayObj)trailer.GetTypedValue("/ID", PDFObject.PDFOBJ_ARRAY, (PDFFile)this);
            if (FileIdBuffer == null && a != null)
            {

                // get string test
                PDFStringObj s = (PDFStringObj)a.GetAt(0);
                StringBuilder Res = s.GetString();
                FileIdBufferLen = s.GetStringLen();

                // convert
                if (FileIdBufferLen > 0)
                {
                    FileIdBuffer = new byte[FileIdBufferLen];
                    for (int i = 0; i < FileIdBufferLen; i++)
                    {
                        char c = Res[i];
                        // Any character above 0xFF means the ID is not a byte string. The buffer
                        // is dropped, and the key is then built without it.
                        if ((c & 0xff00) != 0)
                        {
                            FileIdBuffer = null;
                            return;
                        }
                        FileIdBuffer[i] = (byte)(c & 0xff);
                    }
                }
            }
        }

        internal bool DecryptPasswordOK()
        {
            // try with a blank password to start with
            if (UserPasswordOK(""))
            {
                return true;
            }

            // loop and try with all the rest
            for (int j = this.Passwords.Count, i = 0; i < j; i++)
            {
                string s = this.Passwords[i].ToString();

                // a password with a character above 255 can't be this file's; the next is tried
                try
                {
                    // if user password ok then other one must be too
                    if (UserPasswordOK(s)) return true;
                    // if owner password ok then user one must also be, and
                    // this will also get the encryption key, so return it now
                    if (OwnerPasswordOK(s)) return true;
                }
                catch (Exception)
                {
                }
            }
            return false;

        }

        /// <summary>
        /// To check whether the user password we have in UserPasswordBuffer 
        /// is the correct one. Done with testing "standard security handler".
        /// </summary>
        /// <param name="Password"></param>
        internal bool UserPasswordOK(string Password)
        {
            byte[] UserPasswordByteBuffer = toByteArray(Password);
            // Passes Password.Length, which matches the byte count because toByteArray maps one
            // character to one byte.
            byte[] h = GenerateEncryptionKey(UserPasswordByteBuffer, Password.Length, EncryptPvalue.value);
            return UokFromEncryptionKey(h);
        }

        internal byte[] toByteArray(string str)
        {
            int len = str.Length;
            byte[] res = new byte[len];
            for (int i = 0; i < len; i++)
            {
                char c = str[i];
                // Only characters in the range 0 to 255 can be mapped to single bytes. Anything
                // else throws rather than being truncated.
                if ((c & 0xff00) != 0)
                {
                    throw new Exception("toByteArray fail");
                }
                res[i] = (byte)c;
            }
            return res;
        }

        /// <summary>
        /// This function implements an encryption algorithm as defined in 
        /// version 1.3 of the Acrobat documentation.                        .
        /// It establishes the main encryption key based on the user or owner password.
        /// </summary>
        /// <param name="Password">Supplied password or user password</param>
        /// <param name="PasswordLen">length of password</param>
        /// <param name="P">controls which accesses are permitted</param>
        /// <returns>character array containing the encryption key</returns>
        internal byte[] GenerateEncryptionKey(byte[] Password, int PasswordLen, int P)
        {
            byte[] UserPass = new byte[32];
            int len = PasswordLen;

            // copy password
            if (len > 32) len = 32;
            int i;
            for (i = 0; i < len; i++) UserPass[i] = Password[i];

            // concatenate with padding
            int j = 0;
            while (len < 32)
            {
                UserPass[len] = pads[j];
                len++;
                j++;
            }

            // initialise md5 
            MD5_CTX md5 = new MD5_CTX();
            md5.MD5Init();
            md5.MD5Update(UserPass, 32);
            // The hash input is always the padded password, the owner value, P as 4 little-endian
            // bytes, and then the file ID if there is one.
            md5.MD5Update(this.OwnerPassword, 32);

            byte[] p4 = new byte[4];
            // P is written low byte first. For example, P = -4 gives FC FF FF FF.
            p4[0] = (byte)(P & 0xff);
            p4[1] = (byte)((P >> 8) & 0xff);
            p4[2] = (byte)((P >> 16) & 0xff);
            p4[3] = (byte)((P >> 24) & 0xff);

            md5.MD5Update(p4, 4);

            if (this.FileIdBuffer != null)
                md5.MD5Update(FileIdBuffer, FileIdBufferLen);

            // finish the hashing..
            byte[] Digest = new byte[16];
            md5.MD5Final(Digest);

            // do 50 times for 128 bit encryption
            if (EncryptRvalue.value == 3)
            {
                // For revision 3 the digest is hashed 50 more times, each time over its first key
                // length bytes.
                for (j = 0; j < 50; j++)
                {
                    md5 = new MD5_CTX();
                    md5.MD5Init();
                    md5.MD5Update(Digest, EncryptKeyBytes);
                    md5.MD5Final(Digest);
                }
            }

            // The working key keeps only the first EncryptKeyBytes bytes. The full 16-byte digest
            // is returned to the caller.
            Array.Copy(Digest, EncryptionKey, EncryptKeyBytes);

            return Digest;
        }

        /// <summary>
        /// This function implements an encryption algorithm as defined in the 
        /// PDF 1.3 specification. It takes a buffer and decodes it in place.
        /// </summary>
        /// <param name="Buffer">Buffer to decrypt</param>
        /// <param name="BufferLen">Length of buffer</param>
        internal bool DecryptBuffer(byte[] Buffer, int BufferLen, PDFObjRefNos objref)
        {
            // not sure how to react to this situation...
            int ObjNum = objref.objno;
            int GenNum = objref.genno;
            // Object and generation numbers of 0 and 0 count as "no reference", because each
            // object's key is built from them.
            if (ObjNum == 0 && GenNum == 0)
                throw new Exception("DecryptBuffer: no objref");

            MD5_CTX md5 = new MD5_CTX();
            md5.MD5Init();
            md5.MD5Update(EncryptionKey, EncryptKeyBytes);

            byte[] ObjectKey = new byte[5];
            // The object number contributes 3 bytes and the generation 2, both low byte first. For
            // example, object 7 generation 0 gives 07 00 00 00 00.
            ObjectKey[0] = (byte)(ObjNum & 0xff);
            ObjectKey[1] = (byte)((ObjNum >> 8) & 0xff);
            ObjectKey[2] = (byte)((ObjNum >> 16) & 0xff);
            ObjectKey[3] = (byte)(GenNum & 0xff);
            ObjectKey[4] = (byte)((GenNum >> 8) & 0xff);
            md5.MD5Update(ObjectKey, 5);

            int Key_len_buffer = EncryptKeyBytes + 5;
            // The RC4 key length is the key bytes plus 5, capped at 16. For example, a 5-byte key
            // gives 10, and a 16-byte key gives 16.
            if (Key_len_buffer > 16) Key_len_buffer = 16;

            byte[] h = new byte[16];
            md5.MD5Final(h);

            rc4 cipher = new rc4();
            cipher.prepare_key(h, Key_len_buffer);
            // RC4 is symmetric, so the buffer is decrypted in place and keeps its length.
            cipher.crypt(Buffer, BufferLen);

            return true;
        }

        // PDF 1.4 reference manual section 3.5.2
        internal static byte[] pads =
			new byte[]{
						  (byte) 0x28, (byte) 0xBF, (byte) 0x4E, (byte) 0x5E, (byte) 0x4E, (byte) 0x75, (byte) 0x8A, (byte) 0x41,
						  (byte) 0x64, (byte) 0x00, (byte) 0x4E, (byte) 0x56, (byte) 0xFF, (byte) 0xFA, (byte) 0x01, (byte) 0x08,
						  (byte) 0x2E, (byte) 0x2E, (byte) 0x00, (byte) 0xB6, (byte) 0xD0, (byte) 0x68, (byte) 0x3E, (byte) 0x80,
						  (byte) 0x2F, (byte) 0x0C, (byte) 0xA9, (byte) 0xFE, (byte) 0x64, (byte) 0x53, (byte) 0x69, (byte) 0x7A };

    }
}
