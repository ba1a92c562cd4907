namespace com.belmerix.findinsite
{
    /// <summary>
    /// The check ASP.NET's request validation makes: text is dangerous when a '&lt;' starts a tag,
    /// a comment, a closing tag or a processing instruction, or an '&amp;' starts a character
    /// reference ("&amp;#").
    /// </summary>
    public static class CrossSiteScriptingValidation
    {
        private static readonly char[] StartingChars = { '<', '&' };

        public static bool IsDangerousString(string s, out int matchIndex)
        {
            matchIndex = 0;
            for (int i = 0; ; )
            {
                int n = s.IndexOfAny(StartingChars, i);
                if (n < 0 || n == s.Length - 1)
                    return false;
                matchIndex = n;
                char next = s[n + 1];
                if (s[n] == '<' && (char.IsLetter(next) || next == '!' || next == '/' || next == '?'))
                    return true;
                if (s[n] == '&' && next == '#')
                    return true;
                i = n + 1;
            }
        }
    }
}
