using System;
using System.Text;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// Adds PDF object parsing on top of LowLevel's byte and line reading. When DecryptNow is set,
	/// strings read here are decrypted before the Unicode conversion.
	/// </summary>
	public class ObjectLevel : LowLevel
	{
		public bool DecryptNow = false;
		// Objects are identified with the following modules;
		//   IdentifyNextObject - returns a number corresponding to an object
		// Objects have the following modules to manage them - ReadObject 

		/// <summary>
		/// Recognise if text is object reference, ie, 
		///   .* [0-9]+ .* [0-9]+ .* R 
		/// This is pretty length for a regexp in such simple terms, but I 
		/// ran into difficulty with the regexp way of doing this.
		/// </summary>
		/// <returns>True if valid object reference</returns>
		bool ObjRef
		{
			get
			{
				// Checks whether LineBuf starts with "digits spaces digits spaces R". It only
				// inspects the buffer and never moves the file position.
				int len = LineBuf.Length;
				int ix = 0;
				char c;
				bool found = false; 

				// first part
				while (true)
				{
					// Running off the end of the buffer at any stage means the text is not a
					// reference.
					if (ix == len) return false;
					c = LineBuf[ix++];
					if (c == ' ') break;
					if (c < '0' || c > '9') return false;
					found = true;
				}

				// A leading space with no digits before it leaves found false, so the text is
				// rejected.
				if (found == false) return false;

				// middle part
				do 
				{
					if (ix == len) return false;
					c = LineBuf[ix++];
				} 
				while (c == ' ');
				// Steps back so the first non-space character is read again as the start of the
				// second number.
				ix--;
				

				found = false; 
				while (true)
				{
					if (ix == len) return false;
					c = LineBuf[ix++];
					if (c == ' ') break;
					if (c < '0' || c > '9') return false;
					found = true;
				}
				if (found == false) return false;

				// last part
				do
				{
					if (ix == len) return false;
					c = LineBuf[ix++];
					// Returns on the first non-space character only if it is R. For example, "12 0
					// R" gives true and "12 0 obj" gives false.
					if (c== 'R') return true;
				}
				while (c == ' ');
				
				return false;
			}
		}

		/// <summary>
		/// Identify the next object if it's there. This is to make sure we're
		/// starting on the correct object - i.e sanity checking
		/// </summary>
		/// <remarks>
		/// A lot of these methods use the knowledge that the line buffer has been 
		/// filled more than necessary and so therefore don't check on
		/// the possibilities of reading off the end.
		/// </remarks>
		/// <returns>Integer code for object type</returns>
		internal int IdentifyNextObject()
		{
			long pos = 0;
			char c;

			string token;

			// strip comments
			do
			{
				// Reads the token to classify it, then seeks back, so the caller's read starts at
				// the token itself.
				SkipWhiteSpace();
				pos = PDFGetPosition();
				ReadToken();
				PDFSeek(pos);
				c = LineBuf[0];				
				if (c == '/')
					return(PDFObject.PDFOBJ_NAME);
				if (c == '[')
					return(PDFObject.PDFOBJ_ARRAY);
				if (c == '(') 
					return(PDFObject.PDFOBJ_STRING);
				if (c == '<') 
				{
					// A "<<" opens a dictionary, while a single "<" opens a hex string.
					if (LineBuf.Length > 1 && LineBuf[1] == '<')
						return(PDFObject.PDFOBJ_DICTIONARY);
					return(PDFObject.PDFOBJ_STRING);
				}
				if (c == ']') 
					return(PDFObject.PDFOBJ_DELIMITER);
				if (c < '0' || c >= '9')
				{
					token = LineBuf.ToString().Trim();
					if (token.Equals("null")) return(PDFObject.PDFOBJ_NULL);
					if (token.Equals("true")) return(PDFObject.PDFOBJ_BOOL);
					if (token.Equals("false")) return(PDFObject.PDFOBJ_BOOL);
					// Treats the dictionary close ">>" like an array end, so one sentinel ends
					// both the array and dictionary loops.
					if (token.Equals(">>")) return(PDFObject.PDFOBJ_DELIMITER);
				}

				// hasn't been recognised, so try again
				ReadLine(254);

			} while (c == '%');

			// is it an object reference?
			PDFSeek(pos);
			// The reference test runs before the number test, because "12 0 R" also starts with a
			// number.
			if (ObjRef)
				return(PDFObject.PDFOBJ_REFERENCE);

			// part should be a number
			string line = RealAtStart();
			try 
			{
				// Throws if the text is empty or cannot be parsed. The catch turns that into the
				// exception below, so any unrecognised token ends parsing.
				if (!float.IsNaN(float.Parse(line, System.Globalization.CultureInfo.InvariantCulture)))
				{
					return(PDFObject.PDFOBJ_NUMBER);
				}
			}
			catch (Exception){}
			
			throw new Exception("IdentifyNextObject: Unidentified flying object");
		}

		/// <summary>
		/// Get real at the start of the current line. Not clever programming
		/// - the Float.toFloat() doesn't always work, so this df is to get round
		/// the problem.
		/// </summary>
		/// <returns>float at start of current line</returns>
		private string RealAtStart()
		{
			// Keeps only the leading run of digits, '.', '+' and '-' so that float.Parse sees just
			// the number. For example, "3.5]" gives "3.5".
			StringBuilder realbuf = new StringBuilder();

			int len = LineBuf.Length;
			for (int ix = 0; ix < len; ix++)
			{
				char c= LineBuf[ix];
				if (!((c >= '0' && c <= '9') || (c =='.' || c=='+' || c=='-')))
					break;
				realbuf.Append(c);
			}
			return realbuf.ToString();
		}

		/// <summary>
		/// Read any PDF object with specified object generation and number.
		/// </summary>
		/// <param name="objref">object to read</param>
		/// <returns>pdfObj</returns>
		internal PDFObject ReadObject(PDFObjRefNos objref)
		{
			int type = 0;
			PDFObject ret = null;
			string token;
			
			// The objref passed in is handed on to strings and dictionaries, because decrypting
			// them needs the owning object's numbers.
			type = IdentifyNextObject();

			switch (type)
			{					
				case PDFObject.PDFOBJ_BOOL:
					ReadToken();
					token = LineBuf.ToString();
					if (token.Equals("true"))
						ret = new PDFBoolObj(true);
					if (token.Equals("false"))
						ret = new PDFBoolObj(false);
					break;
						
				case PDFObject.PDFOBJ_NUMBER:
					ret = new PDFNumberObj();
					ReadNumber((PDFNumberObj) ret);
					break;		
					
				case PDFObject.PDFOBJ_STRING:	
					ret = new PDFStringObj(objref);
					ReadString((PDFStringObj) ret); 
					break;
						
				case PDFObject.PDFOBJ_NAME:
					ret = new PDFNameObj();
					ReadName((PDFNameObj) ret);
					break;
						
				case PDFObject.PDFOBJ_ARRAY:	
					ret = new PDFArrayObj();
					ReadArray((PDFArrayObj) ret, objref);
					break;
						
					case PDFObject.PDFOBJ_DICTIONARY:						
						ret = new PDFDictObj();
						ReadDictionary((PDFDictObj) ret, objref);
						SkipWhiteSpace();
						// A dictionary followed by the "stream" keyword is wrapped as a stream
						// object. Otherwise the position is restored and the dictionary is
						// returned as is.
						long pos = PDFGetPosition();
						ReadLine();
						PDFSeek(pos);
						token = LineBuf.ToString();
						if (token.Equals("stream"))
						{
							PDFDictObj dict = (PDFDictObj) ret;
							ret = new PDFStreamObj(((PDFFile) this).output,dict,objref);
							((PDFFile) this).ReadStream((PDFStreamObj) ret);
						}
						break;
						
					case PDFObject.PDFOBJ_NULL:
						ret = new PDFObject();
						ReadToken();
						break;
						
					case PDFObject.PDFOBJ_REFERENCE:
						ret = new PDFObjRef();
						ReadObjRef((PDFObjRef) ret);
						break;

					}
					// Returns null if the type code matches none of the cases.
					return ret;
		}

		/// <summary>
		/// Read an indirect reference - PDF file spec 3.2.9. 
		///		int int R
		/// </summary>
		/// <param name="pRef">where to store the object</param>
		internal void ReadObjRef(PDFObjRef pRef)
		{
			int objno = ReadInt();
			int genno = ReadInt();
			SkipWhiteSpace();
			// Consumes the R without checking it. ObjRef has already confirmed it is there.
			PDFGetByte(); // 'R'
			pRef.SetObjGenNo(objno, genno);
		}

		/// <summary>
		/// Read an Array in from file - PDF file spec 3.2.5. 
		/// </summary>
		/// <param name="pArray">where to put the stuff</param>
		internal void ReadArray(PDFArrayObj pArray, PDFObjRefNos objref)
		{
			SkipWhiteSpace();
			char c = PDFGetByte();
			if (c != '[') throw new Exception("[ missing - array expected");
						
			// IdentifyNextObject leaves the position at the ']', so the check after the loop can
			// consume it.
			while (IdentifyNextObject() != PDFObject.PDFOBJ_DELIMITER)
			{
				// Strings inside the array carry the owning object's numbers, for decrypting.
				PDFObject obj = ReadObject(objref);
				pArray.AddObj(obj);
			}

			c = PDFGetByte();
			if (c != ']') throw new Exception("] missing - array expected");
		}

		/// <summary>
		/// Read an integer
		/// </summary>
		/// <remarks>
		/// Could do with optimisation, and really needs to move to the 
		/// LowLevel class
		/// </remarks>
		/// <returns>The integer as read from file</returns>
		internal int ReadInt()
		{
			char c;
			int ix;
			StringBuilder Val = new StringBuilder(7);
			SkipWhiteSpace();

			ix = 0;
			while (true)
			{
				c = PDFGetByte();
				// A '-' is accepted anywhere in the run. int.Parse then rejects a misplaced sign,
				// or an empty run.
				if (Char.IsDigit(c) || c == '-')
				{
					Val.Append(c);
					ix++;
				}
				else
				{
					// Steps back one byte so the delimiter that ended the number is still there
					// for the next read.
					PDFSeek(-1,PDFObject.current);
					break;
				}
					
				// Seven characters at most, so the parsed value always fits in an int.
				if (ix > 7)
					throw new Exception("ReadInt: integer value too long");
			}

			return int.Parse(Val.ToString());
		}

		/// <summary>
		/// Read a number. This might be an integer or floating point.
		/// </summary>
		/// <param name="pNumber"></param>
		internal void ReadNumber(PDFNumberObj pNumber)
		{
			StringBuilder Val = new StringBuilder(21);
			bool flt = false;

			int IntVal =0;
			float FloatVal = 0;
			SkipWhiteSpace();

			int ix = 0;
			while (true)
			{
				char c = PDFGetByte();
				if (Char.IsDigit(c) || c == '-' || c == '.')
				{
					Val.Append(c);
					ix++;
					// Any '.' makes the value a float. Otherwise it is parsed as an int, and
					// int.Parse throws if it overflows.
					if (c == '.') flt = true;
				} 
				else
				{
					PDFSeek(-1,PDFObject.current);
					break;
				}

				if (ix >= 21) 
					throw new Exception("ReadNumber 3: float value too long");
			}
			
			if (flt)
			{
				FloatVal = float.Parse(Val.ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				IntVal = int.Parse(Val.ToString());
			}

			pNumber.SetVal (flt, IntVal, FloatVal);

		}

		/// <summary>
		/// Read a dictionary
		/// </summary>
		/// <param name="pDict"></param>
		internal void ReadDictionary(PDFDictObj pDict, PDFObjRefNos objref)
		{
			ReadToken();
			if (LineBuf.ToString().StartsWith("<<"))
			{
				// A dictionary holds name/value pairs. The loop stops at the first key that is not
				// a name, which is normally the ">>".
				while (IdentifyNextObject() == PDFObject.PDFOBJ_NAME)
				{
					PDFNameObj pName = (PDFNameObj) ReadObject(objref);
					PDFObject pValue = ReadObject(objref);

					PDFDictEntry entry = new PDFDictEntry(pName, pValue); 
					pDict.AddEntry(entry);
				}
				ReadToken();
				if (!LineBuf.ToString().StartsWith(">>"))
					throw new Exception(">> missing - dictionary expected");
			}
			else throw new Exception("<< missing - dictionary expected");
		}

		/// <summary>
		/// Read a name. This might have # characters in it, which must be
		/// converted. This sort of conversion does not apply to literal strings.
		/// </summary>
		/// <param name="pName">Where to put stuff</param>
		internal void ReadName(PDFNameObj pName)
		{
			pName.Empty();
			SkipWhiteSpace();
			char c = PDFGetByte();
			if (c != '/')
				throw new Exception("ReadName: / not found - name expected");
			pName.AddByte('/');
			
			while (true)
			{
				c= PDFGetByte();
				// Whitespace, control characters, bytes above '~' and the PDF delimiters end a
				// name. The ending byte is pushed back.
				if (c<'!' || c>'~' || "%[]{}()<>/".IndexOf(c) >= 0)
				{
					PDFSeek(-1,PDFObject.current);
					break;
				}
				if (c=='#')
				{
					char c1= PDFGetByte();
					char c2= PDFGetByte();
					// "#xx" is two hex digits naming one byte. For example, "#20" adds a space.
					int v = Convert.ToInt32(new string(new char[2]{c1,c2}),16);
					pName.AddByte((char)v);
				}
				else 
					pName.AddByte(c);
			}
		}

		/// <summary>
		/// Read a string. Strings can be in the form (...) or <...>, where the 
		/// latter is a HEX string. Converts from PDFDocEncoding to UniCode
		/// </summary>
		/// <param name="pString">Where to put stuff</param>
		internal void ReadString(PDFStringObj pString)
		{
			char c;

			StringBuilder codebuf = new StringBuilder(4);
      
			pString.Empty();
			SkipWhiteSpace();

			/////////////////////////
			// -> Literal


			int bracketlevel = 0;
			c = PDFGetByte();
			if (c == '(') 
			{
				while (true)
				{
					c = PDFGetByte();

					if (c == '\\')
					{
						// 14-sep-02: Get second char, and if it's a 7-bit control 
						// char, throw it away - printing the PDF 1.5 spec results 
						// in funny \n\r things happening
						c = PDFGetByte();
						// A backslash followed by a line end is a line continuation and adds
						// nothing. A CR LF pair after the backslash is swallowed whole.
						if (c == '\n' || c == '\r')
						{
							c = PDFGetByte();
							if (c != '\n' && c != '\r')
							{
								PDFSeek(-1, PDFObject.current);
								continue;
							}
						}

						if (c == 'n') pString.AddByte('\n');
						if (c == 'r') pString.AddByte('\r');
						if (c == 't') pString.AddByte('\t');
						if (c == 'b') pString.AddByte('\b');
						if (c == 'f') pString.AddByte('\f');
						if (c == '\\') pString.AddByte('\\');
						if (c == ')') pString.AddByte(')');
						if (c == '(') pString.AddByte('(');
						// An octal escape has one to three digits. For example, "\101" gives 65,
						// which is 'A'. A digit past the third is kept as text.
						if (Char.IsDigit(c))
						{
							codebuf.Length =0;
							codebuf.Append(c);
							c = PDFGetByte();
							if (Char.IsDigit(c)) 
							{
								codebuf.Append(c);
								c = PDFGetByte();
								if (Char.IsDigit(c)) 
								{
									codebuf.Append(c);
								}
								else PDFSeek(-1,PDFObject.current);
							}
							else PDFSeek(-1,PDFObject.current);
						
							int v = Convert.ToInt32(codebuf.ToString(),8);
							pString.AddByte((char) v);
						}
					}

					// just a bracket
					else
					{
						if (c == '(') bracketlevel++;
						// Unescaped brackets must balance. Only the ')' that drops the level below
						// zero closes the string, and it is not stored.
						if (c == ')' && --bracketlevel < 0) break;

						pString.AddByte(c);
					}
				}

			}
        
			/////////////////////////
			// -> HEX String
			else if (c == '<')
			{
				bool inBuf = true;
				while (inBuf) 
				{
					int k = PDFGetHexByte();
					if (k == -1) break;
					// Bit 15 of the returned value marks the last byte before the '>'. The low 8
					// bits still hold data.
					if ((k & 32768) != 0)
					{
						inBuf = false; // more important than break seems to be misinterpreted by the optimiser...
						k &= 255;
					}
					pString.AddByte((char) k);
				}
			}
			else throw new Exception("ReadString: ( or < not found - string expected");


			// Decryption runs on the raw bytes, so it has to come before the Unicode conversion.
			if (DecryptNow)
				pString.DecryptDecodeBuffer((PDFFile) this);

			pString.ConvertToUnicode();
		}

	}
}
