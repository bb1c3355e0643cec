// Stand-in for System.Management.Automation.Language.CodeGeneration: escaping text for a
// single-quoted PowerShell string, as PowerShell does it.
using System.Text;

namespace System.Management.Automation.Language
{
    public static class CodeGeneration
    {
        public static string EscapeSingleQuotedStringContent(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                sb.Append(c);
                // PowerShell takes the typographic single quotes as quotes too; each is doubled.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201a' || c == '\u201b')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
