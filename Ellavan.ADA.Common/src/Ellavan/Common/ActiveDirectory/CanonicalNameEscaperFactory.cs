/*
 * Builds a CommonEscaper that escapes '/' with a backslash, the form canonical names use for a
 * slash inside a name part.
 */
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.Common.ActiveDirectory
{
    public class CanonicalNameEscaperFactory
    {
        //special symbol for \ and /
        public static readonly char EscapeSymbol = '\\';
        public static readonly HashSet<char> CharactersToEscape = new HashSet<char>() { '/' };

        public static CommonEscaper Create()
        {
            return new CommonEscaper(EscapeSymbol, CharactersToEscape);
        }
    }
}
