/*
 * Turns an HTML byte stream into a series of callbacks on a ParseHandler: plain text, tags,
 * attributes, tag ends, comments, and text held inside certain tags. parse binds the stream and
 * the handler. doparse then copies the stream into memory and picks a character set from the HTTP
 * parameter, a meta "text/html" scan or a byte-order mark, and runs a character-driven state
 * machine. Characters reach that machine through three layers: GetByte refills a 128-byte chunk,
 * GetUChar decodes one code point in the selected charset, and nextch folds whitespace and counts
 * lines. returnTag and returnAttribute flush the shared StringBuilders into the handler, and the
 * value returned by the handler's Tag call decides whether following text is buffered as tagged
 * text.
 */
using System;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.IO;

namespace com.belmerix.findex
{
    /// <summary>
    /// All decoding and tag state lives in instance fields that doparse resets, so parse calls on
    /// one instance must not overlap.
    /// </summary>
    public sealed class ParseHTML : fisParser
    {
        /// <summary>
        /// The chunk size also sets how often GetByte checks AbortNow and calls ShowProgress on
        /// every 100th refill, which is every 12,800 bytes at 128.
        /// </summary>
        private static int READ_CHUNK = 128; // length in bytes - make at least 3 so can check first 3 bytes

        /// <summary>
        /// Shared GB2312 table used only by the HZ branch of GetUChar, which gives each two-byte HZ
        /// pair the high bit on both bytes before looking it up here.
        /// </summary>
        static internal MBCharSet cs936 = new CharSet936("gb2312");

        /// <summary>
        /// Refill buffer for GetByte; CurrentLinePos and CurrentLineLen hold the read position and
        /// the count of valid bytes in it.
        /// </summary>
        private byte[] CurrentLine = new byte[READ_CHUNK];
        /// <summary>
        /// Set only while parse runs, and swapped by doparse for an in-memory copy; GetPosition
        /// uses null to tell that no parse is active.
        /// </summary>
        private Stream istr = null;

        /// <summary>
        /// Once an HTTP-supplied charset has been applied, this stops SetCharset and the meta-tag
        /// scan from overriding it. doparse clears it for each document.
        /// </summary>
        private bool charsetFixed = false;

        public string GetPosition()
        {
            // Outside a parse call there is no position to report. Inside one, the line count is
            // the one nextch advances on each decoded line feed.
            if (istr == null)
                return null;
            return "line " + CurrentLineNo;
        }

        public void SetCharset(int charset)
        {
            // Once an HTTP charset has been fixed this is a no-op. The byte-order-mark check in
            // GetByte assigns CharSet directly and is not stopped by the flag.
            if (charsetFixed)
                return;
            // HZ and JIS are stateful encodings, so their shift state is reset here to outside GB
            // mode and ASCII mode before decoding starts.
            if (charset == ScanCharset.CHARSET_HZ_GB_2312)
                m_InGB = false;
            if (charset == ScanCharset.CHARSET_JIS)
                m_JISmode = JIS_ASCII;
            CharSet = charset;
        }

        /**
        ** parse parses the given input and calls the given callback method as it discerns
        ** the records etc within it.
         */
        public int parse(System.IO.Stream _istr, ParseHandler callback, fisParserInformation info)
        {
            // Only FullTextScanner or TextExtractor handlers are served; any other handler gets -1
            // and the stream is left unread.
            if (!(callback is FullTextScanner) && !(callback is TextExtractor))
                return -1;

            istr = _istr;

            UserCallback = callback;
            // Lines are counted from 1. Clearing istr and UserCallback afterwards makes
            // GetPosition return null again between parses.
            CurrentLineNo = 1;
            int iRet = doparse(info);
            istr = null;
            UserCallback = null;
            return iRet;
        }

        private int doparse(fisParserInformation info)
        {
            // Every per-document field is reset here, so the result depends only on the current
            // stream and the HTTP parameter.
            dotno = 0;
            CurrentLinePos = 0;
            CurrentLineLen = 0;
            lastch = -1;
            bytesScanned = 0;
            ReadFirstChunk = false;

            // CharSet 0 selects the first single-byte table in GetUChar, unless the HTTP
            // parameter, the meta scan or a byte-order mark replaces it.
            CharSet = 0;
            charsetFixed = false;
            m_InGB = false; // Chinese HZ GB2312 extension used?
            m_JISmode = JIS_ASCII; // JIS mode - ASCII or DOUBLE byte?

            if (info != null)
            {
                string httpCharSet = info.GetParam("HTTP_HTMLCharSet");

                // A value of exactly "text/html" carries no charset and is skipped. An
                // unrecognised name keeps the default and still allows the meta scan below.
                if (httpCharSet != null && httpCharSet != "text/html")
                {
                    int httpCS = ScanCharset.GetHTMLCharSet(httpCharSet);
                    if (httpCS != ScanCharset.NO_CHARSET)
                    {
                        // SetCharset must run before charsetFixed is raised, or it would ignore
                        // this call.
                        SetCharset(httpCS);
                        charsetFixed = true;
                    }
                }
            }

            // With no stream, only the reset above has happened, and 0 bytes are reported.
            if (istr == null)
                return 0;

            // The whole stream is copied into memory so that the charset scan can inspect raw
            // bytes before any are decoded; GetByte then reads the copy through istr.
            MemoryInputStream memstr = new MemoryInputStream();

            memstr.ReadStreamIntoMemory(istr);

            istr = memstr;

            if (!charsetFixed)
            {
                // now scan contents of memstr to find HTML Charset tag before we start parsing it
                QuickFindByteCharset(memstr.GetBuffer(), (int)memstr.Length); // cannot use Read() as would add to position
            }

            // The buffers are recreated for each document; returnTag and returnAttribute empty
            // them by setting Length to zero after each callback.
            bufAttName = new StringBuilder();
            bufAttText = new StringBuilder();
            bufTaggedText = new StringBuilder();
            bufTag = new StringBuilder();
            bufPlainText = new StringBuilder();
            XMLClosingTag = null;

            bufComment = new StringBuilder();

            // The two skip modes are checked before the state machine runs. x1, x2 and x3 keep the
            // previous three characters from nextch, after whitespace folding, so "<!--" and "-->"
            // are matched across them.
            bool doing_comment = false;
            bool doing_aspcshtml = false;
            gettingTaggedText = 0;
            int state = STATE_PLAIN_TEXT;
            char QuoteChar = '\0';
            char x1 = '\0', x2 = '\0', x3 = '\0', thisch = '\0';

            while (true)
            {
                // The history shifts before the read, so when thisch is tested, x1 is the
                // character just before it.
                x3 = x2;
                x2 = x1;
                x1 = thisch;
                int nextchi = nextch();

                if (nextchi == -1)
                    break;

                thisch = (char)nextchi;

                // Inside a comment every character is buffered, including the closing "-->". On a
                // '>' after two '-', the last three characters are cut off and Comment receives
                // the rest. Any plain text gathered earlier is sent first so callbacks follow
                // document order.
                if (doing_comment)
                {
                    bufComment.Append(thisch);
                    if (thisch == '>')
                    {
                        if (x1 == '-')
                        {
                            if (x2 == '-')
                            {
                                if (bufComment.Length >= 3)
                                    bufComment.Length -= 3;

                                if (bufPlainText.Length > 0)
                                {
                                    UserCallback.PlainText(bufPlainText.ToString());
                                    bufPlainText.Length = 0;
                                }
                                UserCallback.Comment(bufComment.ToString());
                                doing_comment = false;
                            }
                        }
                    }
                    continue;
                }

                // After "<%", everything up to "%>" is dropped without any callback.
                if (doing_aspcshtml) {
                    if (thisch == '>') {
                        if (x1 == '%') {
                            doing_aspcshtml = false;
                        }
                    }
                    continue;
                }

                // This test runs before the tagged-text check below, so a '<' followed by a letter
                // inside script-like content still opens a tag.
                if (thisch == '<' && state == STATE_PLAIN_TEXT) {
                    state = STATE_TAG_START;
                    continue;
                }

                // '>' ends a tag in every state except plain text and quoted attribute text, so a
                // quoted value may contain '>'. Example "<br/>": the '/' reports Tag("br"); the
                // '>' then sends TagEnd, rebuilds bufTag as "/br", reports Tag("/br") and sends a
                // second TagEnd.
                if (thisch == '>' && state != STATE_PLAIN_TEXT && state != STATE_ATT_QUOTED_TEXT) {
                    if (state == STATE_XML_CLOSING_SLASH_FOUND) {
                        UserCallback.TagEnd();
                        bufTag = new StringBuilder(XMLClosingTag);
                    }
                    if (bufTag.Length > 0)
                        returnTag();
                    if (bufAttName.Length > 0)
                        returnAttribute();
                    UserCallback.TagEnd();
                    state = STATE_PLAIN_TEXT;
                    continue;
                }

                if (state != STATE_PLAIN_TEXT) {
                    // By the time the second '-' of "<!--" arrives, "!-" is already in bufTag,
                    // which is why bufTag is cleared here.
                    if (thisch == '-' && x1 == '-' && x2 == '!' && x3 == '<') { // <!--
                        doing_comment = true;
                        bufComment.Length = 0;
                        bufTag.Length = 0;
                        state = STATE_PLAIN_TEXT;
                    }
                    else if (thisch == '%' && x1 == '<') { // <%
                        doing_aspcshtml = true;
                        bufTag.Length = 0;
                        state = STATE_PLAIN_TEXT;
                    }
                    else switch (state) {
                        // Only '/', '!', '?' or an ASCII letter after '<' makes a tag. Anything
                        // else, as in "<3" or "< b", goes back into plain text along with its '<'.
                        case STATE_TAG_START:
                            if (thisch == ' ') { // Found tag start followed by space, so just treat as normal text
                                bufPlainText.Append('<');
                                bufPlainText.Append(thisch);
                                state = STATE_PLAIN_TEXT;
                                continue;
                            }
                            bool b = (thisch == '/' || thisch == '!' ||
                                (thisch >= 'A' && thisch <= 'Z') || (thisch >= 'a' && thisch <= 'z') || thisch == '?');
                            if (!b) { // not a tag in actual fact so just treat as normal text
                                bufPlainText.Append('<');
                                bufPlainText.Append(thisch);
                                state = STATE_PLAIN_TEXT;
                                continue;
                            }
                            state = STATE_TAG;

                      // Falls through so that the first character is handled as part of the tag
                      // name.
                      goto case STATE_TAG;
                        // A space ends the name and reports it. A '/' after at least one name
                        // character reports the name and waits for '>'. A leading '/', as in
                        // "</p>", stays in the name and gives Tag("/p").
                        case STATE_TAG:
                            if (thisch == ' ') {
                                if (bufTag.Length > 0)
                                    returnTag();
                                state = STATE_ATT_NAME;
                                continue;
                            }
                            if (thisch == '/' && bufTag.Length > 0) {
                                returnTag();
                                state = STATE_XML_CLOSING_SLASH_FOUND;
                                continue;
                            }
                            bufTag.Append(thisch);
                            continue;
                        // Reached after a name followed by a space. An '=' moves on to the value.
                        // Any other character means the attribute had no value: it is reported
                        // with empty text and the character is processed again as the start of the
                        // next name.
                        case STATE_ATT_EQUALS:
                            if (thisch == '=') {
                                state = STATE_ATT_TEXT_START;
                                continue;
                            }
                            returnAttribute(); // no text, 
                            state = STATE_ATT_NAME;

                      goto case STATE_ATT_NAME;
                        // A '<' inside the attribute list closes the current tag with TagEnd and
                        // starts a new tag. A '/' reports any pending attribute and waits for '>'.
                        case STATE_ATT_NAME:
                            if (thisch == '<') {
                                if (bufAttName.Length > 0)
                                    returnAttribute();
                                UserCallback.TagEnd();
                                state = STATE_TAG_START;
                                continue;
                            }

                            if (thisch == '/') {
                                if (bufAttName.Length > 0)
                                    returnAttribute();
                                state = STATE_XML_CLOSING_SLASH_FOUND;
                                continue;
                            }

                            // A space after a name waits for a possible '=', while an '=' goes
                            // straight to the value. Both are ignored while the name is still
                            // empty, so "a = b" and "a=b" give the same result.
                            if ((thisch == ' ') || (thisch == '=')) { // MAN OF LA MANCHA type (QuotePar="male 'chauvinist' pig")
                                if (bufAttName.Length > 0)  { // 'male chauvinist pig"'
                                    // Turkish scripts are written legally as eg <\u003cimg src..>
                                    // so ignore the spaces it seems. Therefore MAN OF LA MANCHA type doesn't apply 
                                    // if white space encountered eg: <script><!--\u000d\u000aif\u0028window==window.top...
                                    // Think we can return this way anyway - we'll deal with get non quoted text
                                    state = (thisch == ' ' ? STATE_ATT_EQUALS : STATE_ATT_TEXT_START);
                                }
                                continue;
                            }

                            bufAttName.Append(thisch);
                            continue;
                        // Spaces before the value are skipped. A quote selects quoted mode and
                        // records which quote must close it; any other character starts an
                        // unquoted value.
                        case STATE_ATT_TEXT_START:
                            if (thisch == ' ') // contine as we might be busy with "U2=" <SCRIPT LANGUAGE="JavaScript1.1" SRC="http://www.macromedia.com//mm/director/conductor/junket.js" TYPE = "text / javascript">document.write(U2);</ SCRIPT >
                                continue;
                            if ((thisch == '"') || (thisch == '\'')) {
                                state = STATE_ATT_QUOTED_TEXT;
                                QuoteChar = thisch;
                                continue;
                            }
                            state = STATE_ATT_TEXT;

                      goto case STATE_ATT_TEXT;
                        // An unquoted value ends at a space, or at '>' through the check above.
                        // For example, target=_blank> gives Attribute("target","_blank").
                        case STATE_ATT_TEXT:
                            if (thisch == ' ') { // Allow unquoted att text to be abc=def
                                    returnAttribute();
                                state = STATE_ATT_NAME;
                                    continue;
                            }

                            bufAttText.Append(thisch);
                            continue;
                        // Only the quote that opened the value closes it, so single quotes inside
                        // a double-quoted value stay in the text. The attribute is reported as
                        // soon as the closing quote arrives.
                        case STATE_ATT_QUOTED_TEXT:
                            // if not inside quotes (eg MAN DE LA MANCHA type with "male chauvinist pig" 
                            // will discard the single or double quote - oops.
                            // <script ...> document.write("<form action=\"...\" method=\"post\">");'. 
                            // also <META NAME="KeyWords3" Scheme="Keywords" CONTENT="<b><%=strkw%></b>">
                            if (thisch == QuoteChar) {
                                    returnAttribute();
                                state = STATE_ATT_QUOTED_TEXT_AFTER;
                                    continue;
                            }
                            bufAttText.Append(thisch);
                            continue;
                        // After a closing quote, a space moves on to the next name and a '/' waits
                        // for '>'. Any other character is discarded.
                        case STATE_ATT_QUOTED_TEXT_AFTER:
                            if (thisch == ' ') {
                                state = STATE_ATT_NAME;
                            }
                            else {
                                if (thisch == '/') {
                                    state = STATE_XML_CLOSING_SLASH_FOUND;
                                }
                            }
                            continue;
                    }
                    // Characters that no case consumes, such as anything other than '>' after a
                    // closing '/', are dropped here.
                    continue;
                }

                // Tagged text is handed over only by returnTag when the Tag result changes. Text
                // still held here at end of input is not reported.
                if (gettingTaggedText > 0) { // all text does not count: data between <script and </script> etc say...
                    bufTaggedText.Append(thisch);
                    continue;
                }

                bufPlainText.Append(thisch);
            }

            // At end of input only plain text is flushed. An unterminated comment or a pending tag
            // name produces no callback.
            if (bufPlainText.Length > 0) {
                UserCallback.PlainText(bufPlainText.ToString());
            }

            // The count is of raw bytes read, including any byte-order mark, not of decoded
            // characters.
            return bytesScanned;
        }

        internal int GetByte()
        {
            int x;

            // Each refill first asks AbortNow, so an abort takes effect only at chunk boundaries
            // and looks to the caller like end of input.
            if (CurrentLinePos >= CurrentLineLen)
            {
                if (UserCallback.AbortNow())
                    return -1;
                CurrentLinePos = 0;
                try
                {
                    if ((++dotno) % 100 == 0)
                        UserCallback.ShowProgress();

                    CurrentLineLen = istr.Read(CurrentLine, 0, CurrentLine.Length);

                    if (CurrentLineLen <= 0)
                        return -1;

                    bytesScanned += CurrentLineLen;

                    // Only the first chunk is checked for a byte-order mark. A UTF-16 or UTF-8
                    // mark selects the charset and is skipped by moving CurrentLinePos past it;
                    // for bytes EF BB BF 3C, decoding starts at the 3C.
                    if (!ReadFirstChunk ) 
                    {
                        //BOM:
                        //"EF BB BF" = UTF-8,
                        //"FF FE" = UTF-16, little endian
                        //"FE FF" = UTF-16, big endian
                        if (CurrentLine[0] == 0xFE && CurrentLine[1] == 0xFF)
                        {
                            CharSet = ScanCharset.CHARSET_UNICODEFEFF;
                            CurrentLinePos = 2;
                        }
                        else if (CurrentLine[0] == 0xFF && CurrentLine[1] == 0xFE)
                        {
                            CharSet = ScanCharset.CHARSET_UNICODE;
                            CurrentLinePos = 2;
                        }
                        else if (CurrentLine[0] == 0xEF
                            && CurrentLine[1] == 0xBB
                            && CurrentLine[2] == 0xBF)
                        {
                            CharSet = ScanCharset.CHARSET_UTF8;
                            CurrentLinePos = 3;
                        }

                        ReadFirstChunk = true;
                    }
                }
                catch (IOException e)
                {
                    // An IOException is reported through the handler and then treated as end of
                    // stream.
                    UserCallback.ReportError(e.Message);
                    return -1;
                }
            }

            x = (int)CurrentLine[CurrentLinePos++];
            if (x < 0)
                x &= 0xFF;
            return x;
        }

        internal int GetUChar()
        {
            int x;

            // Any -1 returned from here is taken by nextch and doparse as end of input, so a
            // decoding failure ends the document at that point. Some branches substitute a space
            // for bytes outside their tables instead.
            x = GetByte();
            if (x == -1)
                return -1;

            // A non-negative CharSet indexes the single-byte tables. Bytes below 127 pass through
            // unchanged, and a byte x from 127 up maps to entry x-127, so 0xA0 reads entry 33.
            // Because this test comes first, the named branches below run only when CharSet is
            // negative.
            if (CharSet >= 0)
            {
                if (x >= 127)
                {
                    char[] chararray = (char[])(ScanCharset.CharSets[CharSet][0]);
                    x = chararray[x - 127];
                }

                return x;
            }

            // In UTF-8, the position of the first 0 bit after the leading "11" sets how many
            // continuation bytes follow. For C3 A9, the mask 0x20 is clear at i=1, so x becomes 3,
            // and the continuation byte gives (3<<6)+0x29 = 233. A zero byte, a bare continuation
            // byte or a bad continuation returns -1. Lead bytes FC to FF match no mask and are
            // returned as their own value.
            if (CharSet == ScanCharset.CHARSET_UTF8)
            {
                if (x == 0) // corruption in utf-8 data? Make sure we return -1 ON EOF
                    return -1;
                if ((x & 0x80) != 0)
                {
                    if ((x & 0x40) == 0)
                        return -1;
                    int mask = 0x20;
                    int amask = 31;
                    for (int i = 1; i < 5; i++)
                    {
                        if ((x & mask) == 0)
                        {
                            x &= amask;
                            for (int j = 0; j < i; j++)
                            {
                                int a = GetByte();
                                if (a == -1)
                                    return -1;
                                if (a == 0 || (a & 0xC0) != 0x80)
                                    return -1;
                                x = (x << 6) + (a & 0x3F);
                            }
                            break;
                        }
                        mask >>= 1;
                        amask >>= 1;
                    }
                }
            }
            else if (CharSet == ScanCharset.CHARSET_HZ_GB_2312)
            {
                // Outside GB mode, "~{" enters GB mode and "~" followed by a line feed is a line
                // continuation; carriage returns after the '~' are skipped. With any other
                // following byte, the '~' is dropped and that byte is returned as is.
                if (!m_InGB && x == '~')
                {
                    //move to inside GB
                    while ((x = GetByte()) == 13)
                        ;
                    if (x == -1)
                        return -1;
                    if (x == '{')
                    {
                        m_InGB = true;
                        return GetUChar();
                    }
                    else if (x == 10)
                        return GetUChar();
                }
                // Inside GB mode, "~}" leaves it and '~' with any other byte is skipped. A lead
                // byte 0x21..0x77 and a trail byte 0x21..0x7E are packed and given the high bit on
                // both, so 52 3B becomes 0xD2BB, which is then looked up in cs936 as a two-byte
                // code. Out-of-range bytes are skipped by reading on.
                if (m_InGB)
                {
                    if (x == '~')
                    {
                        //move to outside GB
                        x = GetByte();
                        if (x == -1)
                            return -1;
                        if (x == '}')
                        {
                            //move to outside GB
                            m_InGB = false;
                            return GetUChar();
                        }
                        else if (x == 10)
                            //only a linebreak
                            return GetUChar();
                        else
                            return GetUChar();
                    }

                    if (x < 33 || x > 0x77)
                    {
                        return GetUChar();
                    }

                    int x0 = GetByte();
                    if (x0 == -1)
                        return -1;
                    if (x0 < 33 || x0 > 0x7E)
                    {
                        return GetUChar();
                    }

                    x = (x << 8) + x0;
                    x = x | 0x8080;

                    x = TranslateFromMultiByteCharSet(cs936, x, true);
                    if (x == -1)
                        return -1;
                }
            }
            else if (CharSet == ScanCharset.CHARSET_JIS)
            {
                // ESC sequences switch mode through JIS_Mode. In ASCII or shift mode an unknown
                // sequence returns -1, whereas double mode yields a space. Shift modes map each
                // byte through JIS_I or JIS_J, and ASCII mode passes bytes through.
                switch (m_JISmode)
                {
                    case JIS_ASCII:
                    case JIS_SHIFT_I:
                    case JIS_SHIFT_J:
                        if (x == ESC)
                        {
                            x = GetByte();
                            if (x == -1)
                                return -1;
                            short i = JIS_Mode(x);
                            if (i != -1)
                            {
                                m_JISmode = i;
                                return GetUChar();
                            }
                            return -1;
                        }
                        else if (m_JISmode == JIS_SHIFT_I)
                        {
                            x = CharSetJIS.JIS_I[x];
                        }
                        else if (m_JISmode == JIS_SHIFT_J)
                        {
                            x = CharSetJIS.JIS_J[x];
                        }
                        break;
                    // Double mode reads two bytes, each in 0x21..0x7E, as a row and a column, so
                    // 30 22 reads row 15, column 1. A missing row gives a fixed substitute code,
                    // and an out-of-range pair gives a space.
                    case JIS_DOUBLE:
                        {
                            int x0 = GetByte();
                            if (x0 == -1)
                                return -1;

                            short i;

                            if (x == ESC)
                            {
                                if (x0 == '(' || x0 == '$')
                                {
                                    i = JIS_Mode(x0);
                                    if (i != -1)
                                    {
                                        m_JISmode = i;
                                        return GetUChar();
                                    }
                                    return 0x20;
                                }
                            }

                            if (x < 0x21 || x > 0x7E || x0 < 0x21
                                || x0 > 0x7E)
                                return 0x20;

                            char[] chararray = CharSetJIS.JIS[x - 0x21];
                            if (chararray == null)
                            {
                                x = 0x30FB;
                            }
                            else
                                x = chararray[x0 - 0x21];
                            break;
                        }
                    default:
                        // unknown jis mode?
                        return 0x20;
                }

                return x;
            }
            else if (CharSet == ScanCharset.CHARSET_EUC)
            {
                // For EUC, 0x8E takes one byte 0xA1..0xFD through JIS0201 and 0x8F takes two bytes
                // through JIS0212. Leads 0xA1..0xFE take one trail byte through JIS0208, 0xA0
                // becomes '?', and all other bytes pass unchanged. Out-of-range follow bytes and
                // missing rows give a space.
                if (x == 0x8E)
                {
                    x = GetByte();
                    if (x == -1)
                        return -1;
                    if (x < 0xA1 || x >= 0xFE)
                        return 0x20;

                    x = CharSetEUC.JIS0201[x - 0xA1];
                }
                else if (x == 0x8F)
                {
                    x = GetByte();
                    if (x == -1)
                        return -1;
                    if (x < 0xA1 || x >= 0xFE)
                        return 0x20;

                    int x0 = GetByte();
                    if (x0 == -1)
                        return -1;

                    if (x0 < 0xA1 || x0 >= 0xFE)
                        return 0x20;

                    char[] chararray = CharSetEUC.JIS0212[x - 0xA1];
                    if (chararray == null)
                        x = 0x20;
                    else
                        x = chararray[x0 - 0xA1];
                }
                else if (x == 0xA0)
                {
                    x = 0x3F;
                }
                else if (x >= 0xA1 && x <= 0xFE)
                {
                    int x0 = GetByte();
                    if (x0 == -1)
                        return -1;

                    if (x0 < 0xA1 || x0 > 0xFE)
                        return 0x20;

                    char[] chararray = CharSetEUC.JIS0208[x - 0xA1];
                    if (chararray == null)
                        x = 0x20;
                    else
                        x = chararray[x0 - 0xA1];
                }

                return x;
            }
            else if (CharSet == ScanCharset.CHARSET_UNICODE)
            {
                // Little-endian UTF-16: the first byte is the low byte, so 41 00 gives 0x0041.
                // Each 16-bit unit is returned on its own.
                int x0 = GetByte();
                if (x0 == -1)
                    return -1;
                x = ((x0 << 8) + x);

                return x;
            }
            else if (CharSet == ScanCharset.CHARSET_UNICODEFEFF)
            {
                // Big-endian UTF-16: the first byte is the high byte, so 00 41 gives 0x0041.
                int x0 = GetByte();
                if (x0 == -1)
                    return -1;
                x = ((x << 8) + x0);

                return x;
            }
            else
            {
                // Any other negative CharSet selects a multi-byte table at index -1 - CharSet, so
                // -1 uses entry 0 and -2 uses entry 1.
                int i0 = -1 - CharSet;
                x = TranslateFromMultiByteCharSet(ScanCharset.MultiByteCharSets[i0], x);
                if (x == -1)
                    return -1;
            }

            return x;
        }

        /// <summary>
        /// Reads the byte after the '(' or '$' of an escape. "(B", "(I" and "(J" select ASCII and
        /// the two shift modes, while "$@" and "$B" return 1, which equals JIS_DOUBLE. Any other
        /// byte, or end of stream, gives -1.
        /// </summary>
        internal short JIS_Mode(int chi)
        {
            if (chi == '(')
            {
                chi = GetByte();
                if (chi == -1)
                    return -1;
                if (chi == 'B')
                    return JIS_ASCII;
                if (chi == 'I')
                    return JIS_SHIFT_I;
                if (chi == 'J')
                    return JIS_SHIFT_J;
            }
            else if (chi == '$')
            {
                chi = GetByte();
                if(chi == -1)
                    return -1;
                if (chi == '@' || chi == 'B')
                    return 1;
            }
            // unknown JIS mode we admit defeat
            return -1;
        }

        /// <summary>
        /// Used for a lead byte just read; if the table needs a trail byte, it is read from the
        /// stream.
        /// </summary>
        internal int TranslateFromMultiByteCharSet(MBCharSet mbCS, int chi)
        {
            return TranslateFromMultiByteCharSet(mbCS, chi, false);
        }

        /// <summary>
        /// A null lead entry means a single-byte character, returned unchanged, and a nonzero
        /// Translated replaces that value. Trailers means a trail byte of 0x40 or above follows and
        /// indexes entry trail-0x40, so trail 0x41 reads entry 1. A packed pair
        /// (lead&lt;&lt;8|trail) gives -1 on a null entry or a Translated value. A trail below
        /// 0x40, including -1 at end of stream, also gives -1.
        /// </summary>
        internal int TranslateFromMultiByteCharSet(MBCharSet mbCS, int chi, bool Got2BytesAlready)
        {
            int trail = 0;
            int ch = chi;
            if (Got2BytesAlready)
            {
                trail = chi & 0xFF;
                chi >>= 8;
            }
            LeadBytes lb = mbCS.csLeadBytes[chi];
            if (lb != null)
            {
                if (lb.Translated != 0)
                {
                    if (Got2BytesAlready)
                        return -1;
                    ch = lb.Translated;
                }
                if (lb.Trailers != null)
                {
                    if (!Got2BytesAlready)
                        trail = GetByte();
                    if (trail < 0x40)
                        return -1;
                    ch = lb.Trailers[trail - 0x40];
                }
            }
            else
            {
                if (Got2BytesAlready)
                    return -1;
            }
            return ch;
        }

        /// <summary>
        /// Folds tab, CR and LF to a space and drops any space that follows another, so "a\r\n b"
        /// yields 'a', ' ', 'b'. Line feeds count lines even when their space is dropped. lastch
        /// starts at -1 for each document, so a leading space is kept.
        /// </summary>
        internal int nextch()
        {
            int i;

            while (true)
            {
                i = GetUChar();
                if (i == -1)
                    return -1;

                if (i == ' ' && lastch == ' ') //discard consecutive spaces
                    continue;
                else if (i == 10)
                {
                    ++CurrentLineNo;
                    i = ' ';
                    if (lastch == ' ') //discard consecutive spaces
                        continue;
                }
                else if (i == 9 || i == 13)
                {
                    i = ' ';
                    if (lastch == ' ') //discard consecutive spaces
                        continue;
                }

                break;
            }

            lastch = i;
            return i;
        }

        internal void returnTag()
        {
            // Holds "/name" for each tag reported, so that a later "/>" can emit a matching
            // closing Tag.
            XMLClosingTag = "/"; // in case xml form "/>" so have something to give for MODE_ALL so Tag Ends match OK
            XMLClosingTag += bufTag.ToString();
            // Plain text is flushed before the tag so that callbacks stay in document order.
            if (bufPlainText.Length > 0)
            {
                UserCallback.PlainText(bufPlainText.ToString());
                bufPlainText.Length = 0;
            }
            // gettingTaggedText holds the previous Tag result. A 2 sends the buffered text before
            // this tag is reported; a 1 sends it afterwards, unless this tag also returns 1. Any
            // positive result makes doparse buffer later text instead of treating it as plain
            // text.
            int wasgettingTaggedText = gettingTaggedText;
            if (wasgettingTaggedText == 2)
            {
                UserCallback.TaggedText(bufTaggedText.ToString());
                bufTaggedText.Length = 0;
            }
            gettingTaggedText = UserCallback.Tag(bufTag.ToString());
            bufTag.Length = 0;

            if (wasgettingTaggedText == 1 
                && gettingTaggedText != 1)
            {
                // we were getting text until close of current tag by a next tag (eg <option> return by a next <option> or </select> enclosing it).
                UserCallback.TaggedText(bufTaggedText.ToString());
                bufTaggedText.Length = 0;
            }
        }

        internal void returnAttribute()
        {
            // The name and text are sent as they stand. The text may be empty, as for a="" or a
            // bare name. Both are then cleared for the next attribute.
            UserCallback.Attribute(bufAttName.ToString(), bufAttText.ToString());
            bufAttName.Length = 0;
            bufAttText.Length = 0;
        }

        private void QuickFindByteCharset(byte[] ba, int balen)
        {
            if (ba == null)
                return;
            try
            {
                // Finds the first "text/html" in any ASCII case, then reads on to the first '"',
                // '\'' or '>' and passes that span, decoded as UTF-8, to GetHTMLCharSet. A '<'
                // found first abandons the search. For content="text/html; charset=utf-8", the
                // span is "text/html; charset=utf-8".
                int i = ByteMemCmpLC(ba, balen, "text/html");
                if (i == -1)
                    return;

                for (int j = 0; j < balen; j++)
                {
                    byte b = ba[i + j];
                    if (b == '"' || b == '\'' || b == '>')
                    {
                        char[] charArray = System.Text.Encoding.UTF8.GetChars(ba, i, j);
                        string s = new string(charArray);

                        int cs = ScanCharset.GetHTMLCharSet(s);
                        if (cs != ScanCharset.NO_CHARSET)
                        {
                            SetCharset(cs);
                        }

                        break;
                    }

                    if (b == '<')
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception leaves the charset as it was.
                ; //It's just a failed heuristic test, we don't care
            }
            return;
        }

        // Use: lookfor - to look for something expected to be in the lower case byte array passed
        // returning an int pointer to it's start within the byte array if found
        internal static int ByteMemCmpLC(byte[] ba, int balen, String lookfor)
        {
            // The pattern, truncated to the low byte of each character, and the data are both
            // lowercased for ASCII letters only, so "TEXT/HTML" matches "text/html"; all other
            // bytes must match exactly. Returns the index of the first match, or -1 for null,
            // empty or too-short input.
            if (ba == null || lookfor == null)
                return -1;

            int lflen = lookfor.Length;
            if (balen == 0 || lflen == 0 || lflen > balen)
                return -1;

            byte[] lfmc = new byte[lflen];
            int i;
            byte b;
            for (i = 0; i < lflen; i++)
            {
                b = (byte)(lookfor[i] & 0xFF);
                lfmc[i] = ASCIILowerCase(b);
            }
            byte lf0 = lfmc[0];

            // Every start position up to balen-lflen is tried in turn, so "text/html" in a 20-byte
            // buffer is tried at positions 0 to 11.
            for (i = 0; i <= balen - lflen; i++)
            {
                b = ASCIILowerCase(ba[i]);
                if (b == lf0)
                {
                    int found = i;
                    for (int j = 1; j < lflen; j++)
                    {
                        b = ASCIILowerCase(ba[i + j]);
                        if (b != lfmc[j])
                        {
                            found = -1;
                            break;
                        }
                    }
                    if (found != -1)
                        return found;
                }
            }

            return -1;
        }

        private static byte ASCIILowerCase(byte b)
        {
            // Only 'A'..'Z' are shifted by 0x20; bytes above 0x7F are never altered.
            if (b >= (byte)'A' && b <= (byte)'Z')
                return (byte)(b+0x20);
            return b;
        }

        // here because treat like XML
        private const int STATE_PLAIN_TEXT = 0;
        /// <summary>
        /// States of the tag machine in doparse. In every state except 0 and quoted text, '&gt;'
        /// ends the tag.
        /// </summary>
        private const int STATE_TAG_START = 1;
        private const int STATE_TAG = 2;
        private const int STATE_ATT_NAME = 3;
        private const int STATE_ATT_EQUALS = 4;
        private const int STATE_ATT_TEXT_START = 5;
        private const int STATE_ATT_TEXT = 6;
        private const int STATE_ATT_QUOTED_TEXT = 7;
        private const int STATE_ATT_QUOTED_TEXT_AFTER = 8;
        private const int STATE_XML_CLOSING_SLASH_FOUND = 9;

        /// <summary>
        /// JIS_Mode returns the literal 1 for double-byte escapes, so JIS_DOUBLE must keep that
        /// value.
        /// </summary>
        internal const short JIS_ASCII = 0;
        internal const short JIS_DOUBLE = 1;
        internal const short JIS_SHIFT_I = 2;
        internal const short JIS_SHIFT_J = 3;
        /// <summary>
        /// The ASCII escape byte that starts JIS shift sequences.
        /// </summary>
        private const int ESC = 27;

        /// <summary>
        /// The handler for the current parse; null between parse calls.
        /// </summary>
        private ParseHandler UserCallback;
        /// <summary>
        /// dotno counts chunk refills for the ShowProgress call on every 100th refill.
        /// </summary>
        private int CurrentLineNo, dotno;

        /// <summary>
        /// A negative value selects a multi-byte decoder in GetUChar, and a non-negative value
        /// selects a single-byte table. doparse resets it to 0.
        /// </summary>
        int CharSet;

        /// <summary>
        /// True between "~{" and "~}" in HZ text.
        /// </summary>
        bool m_InGB;
        /// <summary>
        /// One of the JIS_* constants; it keeps the shift state between GetUChar calls.
        /// </summary>
        short m_JISmode;

        private int CurrentLinePos, CurrentLineLen;

        /// <summary>
        /// The last character given out by nextch, used to drop repeated spaces.
        /// </summary>
        int lastch;

        int bytesScanned;

        /// <summary>
        /// Limits the byte-order-mark check to the first chunk read.
        /// </summary>
        bool ReadFirstChunk;

        private StringBuilder bufAttName;
        private StringBuilder bufAttText;
        private StringBuilder bufTaggedText;
        private StringBuilder bufTag;
        /// <summary>
        /// "/" plus the last tag name reported; null until the first tag.
        /// </summary>
        private String XMLClosingTag;

        /// <summary>
        /// The result of the last Tag callback. Positive values route text into bufTaggedText.
        /// </summary>
        private int gettingTaggedText;

        private StringBuilder bufPlainText;

        private StringBuilder bufComment;
    }
}
