// Stands in for ActiveDs.PathnameClass, the ADSI Pathname COM object (activeds.dll), which is not
// available here. A managed parser of X.500 distinguished names (RFC 4514 escaping) does the work
// behind the IADsPathname members: elements are kept leaf first, as ADSI numbers them.
using System;
using System.Collections.Generic;
using System.Text;

namespace ActiveDs
{
    public class PathnameClass : IADsPathname
    {
        private const int FormatX500Dn = 7;
        private const int FormatX500Parent = 8;
        private const int FormatLeaf = 11;
        private const int DisplayValueOnly = 2;
        private const int EscapedModeOffEx = 4;

        // Characters that must be escaped inside an attribute value (',' '+' '"' '\\' '<' '>' ';'
        // of RFC 4514, '=' and '/' as ADSI does in path form).
        private const string SpecialCharacters = ",+\"\\<>;=/";

        private readonly List<string> elements = new List<string>();
        private int displayType = 1;

        public PathnameClass()
        {
            EscapedMode = 1;
        }

        public int EscapedMode { get; set; }

        public void Set(string bstrADsPath, int lnSetType)
        {
            if (bstrADsPath == null)
                throw new ArgumentNullException("bstrADsPath");
            string dn = bstrADsPath;
            // Full ADs paths (LDAP://server/dn) keep only their DN part.
            int scheme = dn.IndexOf("://", StringComparison.Ordinal);
            if (lnSetType != 4 && scheme >= 0)
            {
                dn = dn.Substring(scheme + 3);
                int slash = dn.IndexOf('/');
                dn = slash >= 0 ? dn.Substring(slash + 1) : string.Empty;
            }
            elements.Clear();
            elements.AddRange(Split(dn));
        }

        public void SetDisplayType(int lnDisplayType)
        {
            displayType = lnDisplayType;
        }

        public string Retrieve(int lnFormatType)
        {
            switch (lnFormatType)
            {
                case FormatLeaf:
                    return elements.Count == 0 ? string.Empty : Format(elements[0]);
                case FormatX500Parent:
                    return Join(1);
                case FormatX500Dn:
                    return Join(0);
                default:
                    throw new ArgumentException("Unsupported format type " + lnFormatType, "lnFormatType");
            }
        }

        public int GetNumElements()
        {
            return elements.Count;
        }

        public string GetElement(int lnElementIndex)
        {
            if (lnElementIndex < 0 || lnElementIndex >= elements.Count)
                throw new ArgumentOutOfRangeException("lnElementIndex");
            return Format(elements[lnElementIndex]);
        }

        public string GetEscapedElement(int lnReserved, string bstrInStr)
        {
            int equals = IndexOfUnescaped(bstrInStr, '=');
            string name = equals < 0 ? string.Empty : bstrInStr.Substring(0, equals + 1);
            string value = equals < 0 ? bstrInStr : bstrInStr.Substring(equals + 1);
            var result = new StringBuilder(name);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    // Already escaped: kept as it is.
                    result.Append(c).Append(value[++i]);
                    continue;
                }
                bool edgeSpace = c == ' ' && (i == 0 || i == value.Length - 1);
                if (SpecialCharacters.IndexOf(c) >= 0 || edgeSpace || (c == '#' && i == 0))
                    result.Append('\\');
                result.Append(c);
            }
            return result.ToString();
        }

        public void AddLeafElement(string bstrLeafElement)
        {
            elements.InsertRange(0, Split(bstrLeafElement));
        }

        private string Join(int start)
        {
            var parts = new List<string>();
            for (int i = start; i < elements.Count; i++)
                parts.Add(EscapedMode == EscapedModeOffEx ? Unescape(elements[i]) : elements[i]);
            return string.Join(",", parts.ToArray());
        }

        private string Format(string element)
        {
            string text = element;
            if (displayType == DisplayValueOnly)
            {
                int equals = IndexOfUnescaped(text, '=');
                if (equals >= 0)
                    text = text.Substring(equals + 1);
            }
            return EscapedMode == EscapedModeOffEx ? Unescape(text) : text;
        }

        private static List<string> Split(string dn)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < dn.Length; i++)
            {
                char c = dn[i];
                if (c == '\\' && i + 1 < dn.Length)
                {
                    current.Append(c).Append(dn[++i]);
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    current.Append(c);
                }
                else if ((c == ',' || c == ';') && !quoted)
                {
                    AddElement(result, current.ToString());
                    current.Length = 0;
                }
                else
                {
                    current.Append(c);
                }
            }
            if (quoted)
                throw new ArgumentException("Unterminated quote in distinguished name: " + dn, "dn");
            AddElement(result, current.ToString());
            return result;
        }

        private static void AddElement(List<string> result, string element)
        {
            string trimmed = element.Trim();
            if (trimmed.Length == 0)
            {
                if (result.Count == 0 && element.Length == 0)
                    return;
                throw new ArgumentException("Empty element in distinguished name.", "element");
            }
            if (IndexOfUnescaped(trimmed, '=') <= 0)
                throw new ArgumentException("Invalid distinguished name element: " + trimmed, "element");
            result.Add(trimmed);
        }

        private static int IndexOfUnescaped(string text, char target)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                    i++;
                else if (text[i] == target)
                    return i;
            }
            return -1;
        }

        private static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[i + 1];
                    if (i + 2 < text.Length && IsHex(next) && IsHex(text[i + 2]))
                    {
                        result.Append((char)Convert.ToInt32(text.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        result.Append(next);
                        i++;
                    }
                }
                else if (c != '"')
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }
}
