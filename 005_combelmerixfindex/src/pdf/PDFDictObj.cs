using System;
using System.Collections;

namespace com.belmerix.findex.pdf
{
	/// <summary>
	/// This class represents a PDF dictionary object
	/// If for example an indirect object was expected and the
	/// type if PDFObject is returned, the caller will need
	/// to use gettype and cast the resulting object into the
	/// reqyuired type
	/// 
	/// Only byte strings are supported
	/// 
	/// For possible valid value keys, refer to the PDF specification
	/// </summary>
	public class PDFDictEntry
	{
		public PDFObject GetValue()
		{
			return pValue;
		}
		
		public PDFDictEntry(PDFNameObj k, PDFObject v)
		{
			pKey = k;
			pValue = v;
		}
		
		public PDFDictEntry()
		{
			pKey = null;
			pValue = null;
		}
		
		/// <summary>
		/// This is an exact, case-sensitive match on the stored name. It throws if the entry came
		/// from the empty constructor, because pKey is then null.
		/// </summary>
		public bool IsKey(string s)
		{
			string strpKey = pKey.GetName();
			if (strpKey.Equals(s))
				return true;
			return false;
		}
		
		private PDFNameObj pKey;
		private PDFObject pValue;
	}
	
	/// <summary>
	/// Since in some cases we should return the indirect object
	/// we have our own internal dictionary class
	/// </summary>
	internal class PDFDictionary : ArrayList
	{
		public PDFDictEntry GetAt(int i)
		{
			return (PDFDictEntry) this[i];
		}
		
		public void SetAt(int i, PDFDictEntry pEnt)
		{
			this[i] = pEnt;
		}
		
		/// <summary>
		/// The return value is the count after adding, which is one more than the new entry's
		/// index.
		/// </summary>
		public int Add(PDFDictEntry pEnt)
		{
			base.Add(pEnt);
			return Count;
		}
		
		/// <summary>
		/// This is a linear scan in insertion order, so with duplicate keys the first entry added
		/// wins. It returns null when the key is absent.
		/// </summary>
		internal PDFObject FindValue(string key)
		{
			PDFObject pval = null;
			
			for (int i = 0; i < this.Count; i++)
			{
				PDFDictEntry pEnt = GetAt(i);
				if (pEnt.IsKey(key))
				{
					pval = pEnt.GetValue();
					break;
				}
			}
			return pval;
		}
		
		public PDFObject GetValue(string key)
		{
			return FindValue(key);
		}
		
		/// <param name="key">   Key value for required entry</param>
		/// <returns> An array object
		/// </returns>
		internal PDFArrayObj GetArrayValue(string key)
		{
			// A reference to an array is not followed here, so an indirect array under the key
			// also gives null.
			PDFObject pobj = FindValue(key);
			if (pobj != null && pobj.GetType() != PDFObject.PDFOBJ_ARRAY)
				pobj = null;
			return (PDFArrayObj) pobj;
		}
		
		/// <param name="key">   Key value for required entry
		/// </param>
		/// <param name="pi">    Return parameter for value
		/// </param>
		/// <returns> 
		/// true    Length found and returned
		/// false   Any error
		/// </returns>
		internal bool GetIntValue(string key, cInt pi, PDFFile m_PDFFile)
		{
			PDFObject pobj = FindValue(key);
			if (pobj == null)
				return false;
			int type = pobj.GetType();
			switch (type)
			{
				
				case PDFObject.PDFOBJ_NUMBER: 
					pi.value = ((PDFNumberObj) pobj).GetIntVal();
					return true;
				
				case PDFObject.PDFOBJ_REFERENCE: 
					return ((PDFObjRef) pobj).GetIntValue(pi, m_PDFFile);
				
				default: 
					return false;
				
			}
		}
		
		/// <param name="key">   Key value for required entry
		/// </param>
		/// <param name="pr">    Return parameter for value
		/// </param>
		/// <returns> 
		/// true    Ref found and returned
		/// false   Any error
		/// </returns>
		internal bool GetRefValue(string key, PDFObjRefNos pr)
		{
			// Only a direct reference counts. A direct value under the key gives false, and pr is
			// left untouched.
			PDFObject pobj = FindValue(key);
			if (pobj == null)
				return false;
			int type = pobj.GetType();
			if (type == PDFObject.PDFOBJ_REFERENCE)
			{
				((PDFObjRef) pobj).GetObjRef(pr);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// This is false when the key is absent or its value is not a direct name. A reference to a
		/// name is not followed.
		/// </summary>
		internal bool IsNameValue(string key, string val)
		{
			PDFObject pobj;
			int type;
			bool retval = false;
			pobj = FindValue(key);
			if (pobj != null)
			{
				type = pobj.GetType();
				if (type == PDFObject.PDFOBJ_NAME)
				{
					if (val.Equals(((PDFNameObj) pobj).GetName()))
						retval = true;
				}
			}
			return retval;
		}
		
		internal void  Clear()
		{
			RemoveRange(0, this.Count);
		}
	}
	
	/// <summary>
	/// This class represents the dictionary object in the PDF file
	/// </summary>
	public class PDFDictObj:PDFObject
	{
		private PDFDictionary dict;
		
		/// <summary>
		/// Allow someone to add an entry to the dictionary
		/// this will be required I think for adding our own
		/// encoding details
		/// </summary>
		public void AddEntry(PDFDictEntry pEnt)
		{
			dict.Add(pEnt);
		}
		
		/// <param name="key">   Key value for required entry</param>
		/// <returns> The indirect object. The type must be determined by the caller
		/// </returns>
		public PDFObject GetValue(string key)
		{
			return dict.GetValue(key);
		}
		
		/// <param name="key">   Key value for required entry</param>
		/// <returns> An array object
		/// </returns>
		public PDFArrayObj GetArrayValue(string key)
		{
			return dict.GetArrayValue(key);
		}
		
		/// <param name="key">   Key value for required entry
		/// 
		/// </param>
		/// <param name="pi">    Return parameter for value
		/// </param>
		/// <returns> 
		/// true    Length found and returned
		/// false   Any error
		/// </returns>
		public bool GetIntValue(string key, cInt pi, PDFFile m_PDFFile)
		{
			return dict.GetIntValue(key, pi, m_PDFFile);
		}
		
		/// <param name="key">   Key value for required entry
		/// </param>
		/// <param name="pr">    Return parameter for value
		/// </param>
		/// <returns> 
		/// true    Ref found and returned
		/// false   Any error
		/// </returns>
		public bool GetRefValue(string key, PDFObjRefNos pr)
		{
			return dict.GetRefValue(key, pr);
		}
		
		public bool IsNameValue(string key, string val)
		{
			return dict.IsNameValue(key, val);
		}

		public void Clear()
		{
			dict.Clear();
		}
		
		public PDFDictObj()
		{
			dict = new PDFDictionary();
			type = PDFOBJ_DICTIONARY;
		}
		
		/// <summary>
		/// The value is returned as is when it already has ReqdType. Otherwise only a reference is
		/// followed, one level deep, through m_PDFFile. Any other mismatch gives null.
		/// </summary>
		public PDFObject GetTypedValue(string key, int ReqdType, PDFFile m_PDFFile)
		{
			PDFObject ret;
			PDFObject obj = dict.GetValue(key);
			if (obj == null)
				return null;
			int type = obj.GetType();
			if (type == ReqdType)
				return obj;
			if (type == PDFObject.PDFOBJ_REFERENCE)
			{
				ret = m_PDFFile.DerefTypedObj(obj, ReqdType);
				if (ret != null)
					return ret;
			}
			return null;
		}
	}
}
