/*
 * Escapes chosen characters by putting an escape symbol before them, and reverses that. Escape
 * uses only the given set. Unescape also accepts the escape symbol after itself, so a doubled
 * symbol unescapes to a single one.
 */
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Common.Services
{
    public class CommonEscaper
    {
        private char mEscapeSymbol;
        private HashSet<char> mCharactersToEscape;
        private HashSet<char> mCharactersToUnescape;

        public CommonEscaper(char escapeSymbol, IEnumerable<char> charactersToEscape)
        {
            EscapeSymbol = escapeSymbol;
            CharactersToEscape = new HashSet<char>(charactersToEscape);
            CharactersToUnescape = new HashSet<char>(charactersToEscape) {escapeSymbol};
        }

        public string Unescape(string source)
        {
            var unescapedSb = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                // The escape symbol is dropped only when a character from the unescape set follows
                // it. Example with '\' and {','}: "a\,b" becomes "a,b", while "a\xb" and a
                // trailing '\' are copied unchanged.
                if (source[i] == EscapeSymbol && i + 1 < source.Length && CharactersToUnescape.Contains(source[i+1]))
                {
                    unescapedSb.Append(source[i + 1]);
                    i++;
                }
                else
                {
                    unescapedSb.Append(source[i]);
                }
            }
            return unescapedSb.ToString();
        }

        public string Escape(string source)
        {
            var sb = new StringBuilder();
            foreach (var c in source)
            {
                // Example with '\' and {','}: "a,b" becomes "a\,b". A lone '\' passes through
                // without a prefix unless '\' is itself in the set.
                if (CharactersToEscape.Contains(c))
                {
                    sb.Append(EscapeSymbol);
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public char EscapeSymbol
        {
            get { return mEscapeSymbol; }
            private set { mEscapeSymbol = value; }
        }

        public HashSet<char> CharactersToEscape
        {
            get { return mCharactersToEscape; }
            private set { mCharactersToEscape = value; }
        }

        public HashSet<char> CharactersToUnescape
        {
            get { return mCharactersToUnescape; }
            private set { mCharactersToUnescape = value; }
        }
    }
}
