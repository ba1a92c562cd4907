/*
 * Loads a search index held in many separate files, each fetched by URL, and keeps what queries
 * need in memory. DoReadIndexDb drives the load. ReadSystemFile parses the header, which fixes
 * counts, option flags, field sizes and file sizes and allocates the page, base-URL and anchor
 * arrays. Stop words, fields, the word hash table, pages with names and abstracts and the anchor
 * pointers are then read in that order. The word list, priority list, page list, anchor names and
 * three position files are opened as VirtualDbFile objects for later reads. Progress goes to the
 * Caller as weighted factors.
 */
#pragma warning disable 108,162,169,219

using System;

using System.IO;
using System.Collections;

using com.belmerix.util;

namespace com.belmerix.find
{
public class SearchDb
{
    /// <summary>
    /// Bit flags tested against the attribute byte of the system file.
    /// </summary>
    private static int DATABASE_DIFFERENT_CASES = 1;
    private static int DATABASE_POSITIONS = 2;
    private static int DATABASE_STOP_WORDS = 4;
    /// <summary>
    /// Set when each page record in the pages file carries the extra page information (page
    /// text offset, file size, times and word count), whether or not positions are stored.
    /// </summary>
    private static int DATABASE_PAGEINFO1 = 128;

    /// <summary>
    /// Start of the stored time scale; toNetTime adds stored seconds to it.
    /// </summary>
    private static DateTime JavaTimeStart;

    private Caller caller;

    public String URLNoExt;
    public Uri SystemFileURL;
    public Uri WordHashURL;
    public Uri BaseURLsURL;
    public Uri PageNamesURL;
    public Uri PagesURL;
    public Uri AbstractsURL;
    public Uri AnchorsURL;
    public Uri WordListURL;
    public Uri PriorityListURL;
    public Uri PageListURL;
    public Uri AnchorNameURL;
    public Uri Posn1URL;
    public Uri Posn2URL;
    public Uri Posn4URL;
    public Uri StopWordsURL;
    public Uri FieldsURL;
    public Uri FieldsWordListURL;

    public Uri PageTextURL;

    public String Description;
    public DateTime CreationDate;
	public bool databaseHasPositions;
	public bool databaseHasDifferentCases;
	private bool databaseHasStopWords;
	private bool ExtraPageInfo;

	public int PageCount=0;
	public int BaseUrlCount=0;
	private int AnchorCount=0;
	public int lcWordCount=0;
	internal int hashtableentries=0;
	internal sbyte prionosize;
	internal sbyte plpsize;
	internal sbyte PageNoBytes;
	internal sbyte posn1size;
	internal sbyte posn2size;
	internal sbyte posn4size;

    /// <summary>
    /// Set from the header: true when hash table entries are two bytes, in which case only
    /// ShortWordHashTable is filled, otherwise only IntWordHashTable.
    /// </summary>
    internal bool WordHashTableIsShort;
    internal short[] ShortWordHashTable;
    internal int[] IntWordHashTable;

	/// <summary>
	/// The same choice for anchor pointers: ShortAnchorPtrs holds two-byte values and IntAnchorPtrs
	/// four-byte ones.
	/// </summary>
	private bool AnchorPtrsAreUShort;
	private int[] IntAnchorPtrs;
	private short[] ShortAnchorPtrs;

	public Page[] pages;

	public string[] BaseUrls;

    /// <summary>
    /// Distinct page target names; a page's TargetNo indexes this list.
    /// </summary>
    private ArrayList Targets = new ArrayList();		// target names

    public Hashtable StopWords;
    /// <summary>
    /// Left null, so each stop word is held only as a key.
    /// </summary>
    private Object StopWordValue = null;

    public ArrayList fields;		// of DbField

    internal VirtualDbFile WordList = null;
    internal VirtualDbFile PriorityList = null;
    internal VirtualDbFile PageList = null;
    internal VirtualDbFile AnchorNameFile = null;
    internal VirtualDbFile Posn1 = null;
    internal VirtualDbFile Posn2 = null;
    internal VirtualDbFile Posn4 = null;
    internal VirtualDbFile FieldsWordListFile=null;
    public String defaultTarget;
    public String BaseUrl0;

    /// <summary>
    /// Sizes taken from the system file; all stay 0 when that part of the header cannot be read,
    /// which DoReadIndexDb then treats like a memory database.
    /// </summary>
    private int WordHashFileSize = 0;
    private int WordListFileSize = 0;
	private int PriorityListFileSize = 0;
	private int PageListFileSize = 0;
	private int PagesFileSize = 0;
	private int PageNamesFileSize = 0;
	private int BaseUrlsFileSize = 0;
	private int AbstractsFileSize = 0;
	private int AnchorsFileSize = 0;
	private int AnchorNamesFileSize = 0;
	private int Posn1FileSize = 0;
	private int Posn2FileSize = 0;
	private int Posn4FileSize = 0;

    static SearchDb()
    {
        JavaTimeStart = new System.DateTime(1970,1,1);
    }

    /// <summary>
    /// Only the stop-word, field and page-text URLs may be null; any other missing URL fails the
    /// load before anything is read.
    /// </summary>
    public bool DoReadIndexDb(Caller _caller)
    {
	    caller = _caller;
	    if(      SystemFileURL == null
		    ||	WordHashURL == null
		    ||	BaseURLsURL == null
		    ||	PageNamesURL == null
		    ||	PagesURL == null
		    ||	AbstractsURL == null
		    ||	AnchorsURL == null
		    ||	WordListURL == null
		    ||	PriorityListURL == null
		    ||	PageListURL == null
		    ||	AnchorNameURL == null
		    ||	Posn1URL == null
		    ||	Posn2URL == null
		    ||	Posn4URL == null) return false;


	    if (!ReadSystemFile())
	    {
		    String err = URLNoExt + ": could not read System file.";
		    caller.ReportError(err);
		    return false;
	    }

        // Progress weights start from header counts. With 5000 hash entries, 300 pages, 2000
        // anchors, 4000 words and every other weight 1, the weights are 500, 150, 150, 20 and
        // 4000, for a total of 4826.
        int hashtableFactor = hashtableentries / 10;
        int pagesFactor = PageCount / 2;
        int abstractsFactor = PageCount / 2;
        int anchorsFactor = AnchorCount / 100;
        int lcWordListFactor = lcWordCount;	// dbsrc lcwordlist is a bit bigger
        int priorityListFactor = 1;
        int pageListFactor = 1;
        int anchorNamesFactor = 1;
        int posn1Factor = 1;
        int posn2Factor = 1;
        int posn4Factor = 1;

        // A zero Posn4FileSize keeps the count-based weights, and a nonzero one switches to file
        // sizes; the per-file weights beyond 1 apply only when the caller keeps databases in
        // memory.
        if(Posn4FileSize==0) // memory database
        {
            if(caller.DbsAreInMemory())
            {
                priorityListFactor = lcWordCount/2;
                pageListFactor = lcWordCount*2;
                posn2Factor = lcWordCount*2;
                posn4Factor = lcWordCount;
            }
        }
        else
        if(Posn4FileSize!=0) // disk_database (or wap_database)
        {
            hashtableFactor = WordHashFileSize;
            pagesFactor = PagesFileSize + PageNamesFileSize;
            abstractsFactor = AbstractsFileSize;
            anchorsFactor = AnchorsFileSize;
            lcWordListFactor = WordListFileSize;

            if(caller.DbsAreInMemory())
            {
                priorityListFactor = PriorityListFileSize;
                pageListFactor = PageListFileSize;
                anchorNamesFactor = AnchorNamesFileSize;
                posn1Factor = Posn1FileSize;
                posn2Factor = Posn2FileSize;
                posn4Factor = Posn4FileSize;
            }
        }

        int factorBeforeStopWords = hashtableFactor + pagesFactor + abstractsFactor + anchorsFactor + lcWordListFactor;
        int totalFactor = factorBeforeStopWords + priorityListFactor + pageListFactor +
                anchorNamesFactor + posn1Factor + posn2Factor + posn4Factor;
        // SetTotalFactors has to come before the AddFactor calls, which report each finished part
        // against this total.
        caller.SetTotalFactors(totalFactor);

        // Stop words are read only when the database has none built in. The results of this call
        // and of ReadFields are not checked, so a failure in either does not stop the load.
        if(!databaseHasStopWords && StopWordsURL!=null)
            ReadStopWords();

        if(FieldsURL!=null && FieldsWordListURL!=null)
            ReadFields();

        if(!ReadWordHashTable())
        {
            caller.ReportError(URLNoExt + ": could not read Word Hash Table");
            return false;
        }

        caller.AddFactor(hashtableFactor);

        // ReadPages adds pagesFactor itself between the page records and the abstracts, so only
        // the abstracts weight is added after it.
        if(!ReadPages(pagesFactor))
        {
            caller.ReportError(URLNoExt + ": could not read Pages");
            return false;
        }

        caller.AddFactor(abstractsFactor);

        if(!ReadAnchors())
        {
            caller.ReportError(URLNoExt + ": could not read Anchors");
            return false;
        }

        caller.AddFactor(anchorsFactor);

        try
        {
            // Each file is announced with its weight and size before it is opened; the word list
            // always goes into a MemoryDbFile, while the other files use whatever DbFile the
            // caller makes.
            caller.SetFactorForDbFileLoad(lcWordListFactor,WordListFileSize);
            WordList	= new VirtualDbFile(new MemoryDbFile(caller), WordListURL);
            caller.AddFactor(lcWordListFactor);

            caller.SetFactorForDbFileLoad(priorityListFactor,PriorityListFileSize);

            PriorityList	    = new VirtualDbFile(caller.MakeDbFile(),PriorityListURL);
            caller.AddFactor(priorityListFactor);

            caller.SetFactorForDbFileLoad(pageListFactor,PageListFileSize);

            PageList		    = new VirtualDbFile(caller.MakeDbFile(),PageListURL);
            caller.AddFactor(pageListFactor);

            caller.SetFactorForDbFileLoad(anchorNamesFactor,AnchorNamesFileSize);

            AnchorNameFile	    = new VirtualDbFile(caller.MakeDbFile(),AnchorNameURL);
            caller.AddFactor(anchorNamesFactor);

            caller.SetFactorForDbFileLoad(posn1Factor,Posn1FileSize);

            Posn1			    = new VirtualDbFile(caller.MakeDbFile(),Posn1URL);
            caller.AddFactor(posn1Factor);

            caller.SetFactorForDbFileLoad(posn2Factor,Posn2FileSize);

            Posn2			    = new VirtualDbFile(caller.MakeDbFile(),Posn2URL);
            caller.AddFactor(posn2Factor);

            caller.SetFactorForDbFileLoad(posn4Factor,Posn4FileSize);

            Posn4			    = new VirtualDbFile(caller.MakeDbFile(),Posn4URL);
            caller.AddFactor(posn4Factor);
        }
        catch (System.IO.IOException ex)
        {
        	caller.ReportError(URLNoExt + ": could not read the search database "+ex);
        	return false;
        }

        if( WordList==null || PriorityList==null || PageList==null || AnchorNameFile==null
            || Posn1==null || Posn2==null || Posn4==null)
        {
            String err = URLNoExt + ": could not open the search database";
            caller.ReportError(err);
            return false;
        }

        // dont need anymore

        SystemFileURL = null;
        WordHashURL = null;
        BaseURLsURL = null;
        PageNamesURL = null;
        PagesURL = null;
        AbstractsURL = null;
        AnchorsURL = null;
        WordListURL = null;
        PriorityListURL = null;
        PageListURL = null;
        AnchorNameURL = null;
        Posn1URL = null;
        Posn2URL = null;
        Posn4URL = null;

        GC.Collect();

        return true;
    }

    /// <summary>
    /// The first byte picks the record layout. 0 means two-byte page and anchor counts. 1 means
    /// four-byte counts plus an anchor pointer size and two skipped dwords. Larger values are
    /// refused. Any exception outside the optional tail returns false.
    /// </summary>
    public bool ReadSystemFile()
    {
    	try
    	{
    		int b;
        	VirtualDbFile f = new VirtualDbFile(new MemoryDbFile(),SystemFileURL);

        	b = f.ReadByte();
        	bool smallServerRecords = (b==0);
        	if(b>1) return false;	// unsupported
        	sbyte attribs = f.ReadByte();

        	if((attribs & DATABASE_POSITIONS)!=0)
        		databaseHasPositions = true;

        	if((attribs & DATABASE_DIFFERENT_CASES)!=0)
        		databaseHasDifferentCases = true;

        	if((attribs & DATABASE_STOP_WORDS)!=0)
        		databaseHasStopWords = true;

        	if((attribs & DATABASE_PAGEINFO1)!=0)
        		ExtraPageInfo = true;

        	if(smallServerRecords)
        	{
            	PageCount = f.ReadUnsignedInt(2);
            }
            else
            {
                PageCount = f.ReadUnsignedInt(4);
		}

        	BaseUrlCount = (f.ReadByte() & 0xff);

        	if(smallServerRecords)
            	AnchorCount = f.ReadUnsignedInt(2);
            else
            	AnchorCount = f.ReadUnsignedInt(4);

		// 2 selects two-byte hash table entries; any other value gives four-byte entries.
		sbyte hashTableShorts = f.ReadByte();

 		lcWordCount = f.ReadDword();
 		hashtableentries = f.ReadDword();
		// A table with no entries cannot be used, so the header is refused.
		if(hashtableentries==0) return false;

 		prionosize = f.ReadByte();
 		plpsize = f.ReadByte();
 		PageNoBytes = f.ReadByte();
 		posn1size = f.ReadByte();
 		posn2size = f.ReadByte();
 		posn4size = f.ReadByte();

		// Small-record headers carry no size field and always use two-byte anchor pointers.
		sbyte anchorPtrSize = 2;
		if(!smallServerRecords)
		{	// long file format
		    anchorPtrSize = f.ReadByte();
		    f.ReadDword();
		    f.ReadDword();
		}

		Description = f.ReadString();
		f.ReadString();

		// This tail is optional, and most of it is read only to step past it. If any read throws,
		// every file size goes back to 0 and the header still counts as read. CreationDate keeps
		// its earlier value if the throw comes before it.
		try {

		    f.ReadString();
		   f.ReadByte();
		    f.ReadString();
		    f.ReadByte();
		    f.ReadString();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();

		    f.ReadDword();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();
		    f.ReadByte();

		    f.ReadString();
		    f.ReadString();
		    f.ReadString();

		    f.ReadByte();

		    f.ReadString();

		    CreationDate = toNetTime(f.ReadDword());
		    f.ReadDword();

		    WordHashFileSize = f.ReadDword();
		    f.ReadDword();

		    WordListFileSize = f.ReadDword();
		    f.ReadDword();

		    PriorityListFileSize = f.ReadDword();
		    f.ReadDword();

		    PageListFileSize = f.ReadDword();
		    f.ReadDword();

		    PagesFileSize = f.ReadDword();
		    f.ReadDword();

		    PageNamesFileSize = f.ReadDword();
		    f.ReadDword();

		    BaseUrlsFileSize = f.ReadDword();
		    f.ReadDword();

		    AbstractsFileSize = f.ReadDword();
		    f.ReadDword();

		    AnchorsFileSize = f.ReadDword();
		    f.ReadDword();

		    AnchorNamesFileSize  = f.ReadDword();
		    f.ReadDword();

		    Posn1FileSize = f.ReadDword();
		    f.ReadDword();

		    Posn2FileSize = f.ReadDword();
		    f.ReadDword();

		    Posn4FileSize = f.ReadDword();
		}
		catch (Exception){
		    WordHashFileSize = 0;
		    WordListFileSize = 0;
		    PriorityListFileSize = 0;
		    PageListFileSize = 0;
		    PagesFileSize = 0;
		    PageNamesFileSize = 0;
		    BaseUrlsFileSize = 0;
		    AbstractsFileSize = 0;
		    AnchorsFileSize = 0;
		    AnchorNamesFileSize = 0;
		    Posn1FileSize = 0;
		    Posn2FileSize = 0;
		    Posn4FileSize = 0;
        }

        WordHashTableIsShort = hashTableShorts==2; // false means 4 bytes per entry

        pages = new Page[PageCount];
        if(pages==null)
        {
            return false;
        }

        if(BaseUrlCount>0)
        {
            BaseUrls = new String[BaseUrlCount];
            if(BaseUrls==null)
            {
               return false;
            }
        }

        // Only 2 and 4 are accepted as anchor pointer sizes.
        if(anchorPtrSize==2)
            AnchorPtrsAreUShort = true;
        else
        if(anchorPtrSize==4)
            AnchorPtrsAreUShort = false;
        else
            return false;

        if(AnchorPtrsAreUShort)
            ShortAnchorPtrs = new short[AnchorCount];
        else
            IntAnchorPtrs = new int[AnchorCount];

        if(ShortAnchorPtrs==null && IntAnchorPtrs==null)
        {
            return false;
        }
    	}
    	catch (Exception)
    	{
    		return false;
	    }

        return true;
    }

    /// <summary>
    /// Each string is lowercased and stored as a key until EndOfStreamException ends the file; any
    /// other error returns false, with the words read so far kept.
    /// </summary>
    private bool ReadStopWords()
    {
        StopWords = new Hashtable();

        try
        {
            VirtualDbFile f = new VirtualDbFile(new MemoryDbFile(),StopWordsURL);
            while(true)
            {
                String sw = f.ReadString(true);
                sw = CharSet.ToUnicodeLowerCase(sw);
                StopWords[sw] = StopWordValue;
            }
        }
        catch(System.IO.EndOfStreamException ex) {}
        catch (System.Exception)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Reads exactly hashtableentries values of the size the header chose; a short file throws,
    /// which returns false.
    /// </summary>
    private bool ReadWordHashTable()
    {
        if(WordHashTableIsShort)
        {
            ShortWordHashTable = new short[hashtableentries];
            if(ShortWordHashTable==null)
            {
               return false;
            }
        }
        else
        {
            IntWordHashTable = new int[hashtableentries];
            if(IntWordHashTable==null)
            {
               return false;
            }
        }

        try
        {
            VirtualDbFile f = new VirtualDbFile(new MemoryDbFile(),WordHashURL);

            for(int i=0; i<hashtableentries; i++)
            {
                if(WordHashTableIsShort)
                {
                    short thisWord = f.ReadWord();
                    ShortWordHashTable[i] = thisWord;
                }
                else
                {
                    int thisWord = f.ReadDword();
                    IntWordHashTable[i] = thisWord;
                }
            }


            f = null;
        }
        catch(Exception ex)
        {
            return false;
        }

        return true;
    }

    private bool ReadPages(int beforeAbstractsFactor)
    {
    	try
    	{
    	    int i;
        	VirtualDbFile f = new VirtualDbFile(new MemoryDbFile(),BaseURLsURL);

	        // The format byte is consumed so that the base URLs start after it.
	        sbyte format = f.ReadByte();

            i=0;
            try
            {
                // Strings are read until a read throws, normally at end of file; the number read
                // must then equal BaseUrlCount exactly.
                while(true)
                {
                    String BaseUrl = f.ReadString();
                    if(i>BaseUrlCount) return false;	// too many
                    BaseUrls[i++] = BaseUrl;
                }
            }
            catch(System.Exception ex)
            {
           	}
            if(i!=BaseUrlCount) return false;	// too few


	        f = null;

        	VirtualDbFile g = new VirtualDbFile(new MemoryDbFile(),PagesURL);
        	VirtualDbFile h = new VirtualDbFile(new MemoryDbFile(),PageNamesURL);

                // The pages file and the names file are read in step, one record each per page;
                // the anchor base has the same width as the anchor pointers.
                for(i=0; i<PageCount; i++)
                {

                    Page p = new Page();
                    if(p==null) return false;

                    p.AnchorBaseNo = g.ReadUnsignedInt(AnchorPtrsAreUShort?2:4);

                    p.BaseUrlNo = g.ReadByte();

                    p.RevisionNo = g.ReadByte();


                    // Both branches read the name and title alike; only the record from the pages
                    // file differs.
                    if(ExtraPageInfo)
                    {
                    	p.PageTextOffset = g.ReadLong();
                    	p.FileSize = g.ReadDword();
                    	p.LastModifiedTime = toNetTime(g.ReadDword());
                    	p.IndexTime = toNetTime(g.ReadDword());

                    	p.WordCount = g.ReadDword();

                        p.Name = h.ReadString();

                    	p.Title = h.ReadString();
                    }
                    else
                    {
                        p.Name = h.ReadString();

                    	p.Title = h.ReadString();
                    }

                    String target = h.ReadString();
                    // An empty target becomes -1, which getTarget maps to the default; other names
                    // become shared indexes through TargetNo.
                    p.TargetNo = (target.Length==0) ? (short)-1 : TargetNo(target);

                    pages[i] = p;
                }

                g = null;
                h = null;



        caller.AddFactor(beforeAbstractsFactor);

                VirtualDbFile abstractsFile = new VirtualDbFile(new MemoryDbFile(),AbstractsURL);


                for(i=0; i<PageCount; i++)
                {

                    Page p = pages[i];
                    String abstr = abstractsFile.ReadString();

                    // Each newline becomes an HTML line break, so "a\nb" is stored as "a<BR>b".
                    while(true)
                    {
                        int posn = abstr.IndexOf('\n');
                        if(posn==-1) break;
                        abstr=abstr.Substring(0,posn)+"<BR>"+abstr.Substring(posn+1);
                    }

                    p.Abstract = abstr;
                }

                abstractsFile = null;
    	}
    	catch (Exception)
    	{
    		return false;
	    }

        return true;
    }

    /// <summary>
    /// Stored values are seconds since 1 January 1970, and 0 maps to DateTime tick 0 instead of to
    /// 1970. Multiplying by 1000L widens to long first, so the int input cannot overflow: 86400
    /// gives 86,400,000 ms, which is 864,000,000,000 ticks after the start, or 2 January 1970.
    /// </summary>
    private DateTime toNetTime(int db_time)
    {
        if(db_time==0) return new DateTime(0);

        long java_t = db_time*1000L;
        return new DateTime(JavaTimeStart.Ticks + java_t*10000L);
    }

    private bool ReadAnchors()
    {
    	try
    	{
        	VirtualDbFile f = new VirtualDbFile(new MemoryDbFile(),AnchorsURL);

        	if(f==null) return false;

        	// Reads exactly AnchorCount pointers; two-byte values above 32767 become negative
        	// shorts, and AnchorName turns them back.
        	for(int i=0; i<AnchorCount; i++)
            	if(AnchorPtrsAreUShort)
            	    ShortAnchorPtrs[i] = (short)f.ReadUnsignedInt(2);
                else
            	    IntAnchorPtrs[i] = f.ReadUnsignedInt(4);

        	f = null;
    	}
    	catch (Exception)
	    {
            return false;
	    }


        return true;
    }

    /// <summary>
    /// A linear search; an unseen name is appended and gets the next index, so equal names always
    /// share one number.
    /// </summary>
    private short TargetNo(String target)
    {
        short n = (short)Targets.Count;
        for(short i=0; i<n; i++)
        {
            if(((String)Targets[i]).Equals(target)) return i;
        }

        Targets.Add(target);

        return n;	// new
    }

    public String getTarget(short TargetNo)
    {
        // -1 from an empty page target, or any other index outside the list, falls back to
        // defaultTarget, or to "_self" when that is null.
        if(TargetNo<0 || TargetNo>=Targets.Count)
        {
            if(defaultTarget==null) return "_self";
            return defaultTarget;
        }

        return (String)Targets[TargetNo];
    }

    /// <summary>
    /// Returns null on any failure, including an out-of-range anchor number. startUsing and
    /// stopUsing bracket the seek and read on the shared file, also when the read throws.
    /// </summary>
    public String AnchorName(int AnchorNo)
    {
	   try
	   {
            int off;
            if(AnchorPtrsAreUShort)
            {
                off = ShortAnchorPtrs[AnchorNo];
                // Restores the unsigned value of a two-byte pointer: a stored 40000 reads back as
                // -25536, and (-25536 & 0x7fff) + 32768 gives 40000 again.
                if(off<0) off = (off&0x7fff)+32768;	// make unsigned short into int
            }
            else
            {
                off = IntAnchorPtrs[AnchorNo];

            }

            AnchorNameFile.startUsing();
            AnchorNameFile.moveTo(off);
            String AnchorName = AnchorNameFile.ReadString();
            AnchorNameFile.stopUsing();
            return AnchorName;
        }
        catch (Exception)
        {
            AnchorNameFile.stopUsing();
            return null;
        }
    }

    /// <summary>
    /// Only the low byte of each character counts. Strings under 16 characters hash every character
    /// with multiplier 37, so "ab" gives 97*37+98 = 3687. Longer strings sample every len/8-th
    /// character from index 0 with multiplier 39, so a 20-character string samples indexes 0, 2,
    /// ..., 18. Overflow wraps, and the final mask clears the sign bit so the result is never
    /// negative.
    /// </summary>
    public static int stringHashCode(String val)
    {
        int hashCode = 0;
        int off = 0;

        int len = val.Length;

        if(len<16)
        {
            for(int j=0; j<len; j++)
            {
                int c = val[j]&0xFF;
                hashCode=hashCode*37+c;
            }
        }
        else
        {
            int step = len/8;
            int j = len;
            while(j>0) {
                int c = val[off]&0xFF;
                hashCode=hashCode*39+c;
                j-=step;
                off+=step;
            }
        }

        hashCode = hashCode & 0x7fffffff;

        return hashCode;
    }

    public static bool isAbsoluteURL(String URL)
    {	// simplistic
        int n = URL.Length;
        for(short i=0; i<n; i++)
        {
            char ch = URL[i];
            if(ch==':')
                return true;
            if(   !(ch>='a' && ch<='z')
               && !(ch>='A' && ch<='Z'))
                break;
        }

        return false;
    }

    /// <summary>
    /// Reads pairs of a string and a dword into DbField objects until EndOfStreamException;
    /// FieldsWordListFile stays in its field for later use, and any other error returns false with
    /// the fields read so far kept.
    /// </summary>
    private bool ReadFields()
    {
    	try
    	{
        	VirtualDbFile fieldFile = new VirtualDbFile(new MemoryDbFile(false), FieldsURL);
        	FieldsWordListFile = new VirtualDbFile(new MemoryDbFile(), FieldsWordListURL);

        	fields = new ArrayList(10);

        	while(true)
        	{
        		String s = fieldFile.ReadString(false);
        		int i = fieldFile.ReadDword();
        		DbField f = new DbField(s,i);
                fields.Add(f);
        	}
        }
        catch(System.IO.EndOfStreamException e) {
            // normal EOF exception
        }
        catch(System.Exception e)
        {
            return false;
        }

        return true;
    }
}

}
