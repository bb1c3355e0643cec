/*
 * Builds file names and reshapes strings for display. Event file names join a name with record
 * numbers and converted times in lowercase hex. Semicolon-separated distinguished names are
 * translated to paths, and compound names are split into words. Only GroupMembersDNToPath uses the
 * shared static translator. The two reshaping methods log failures through Trace and return their
 * input unchanged.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellavan.ADA.Common
{
  public class StringFunctions
  {
    /// <summary>
    /// One translator instance serves every GroupMembersDNToPath call.
    /// </summary>
    private static readonly INameTranslator _nameTranslator = new DnToEllavanPathNameTranslator();

    public static string MakeAlertDumpFileName(string s)
    {
      string fileName = s;

      return fileName + ".dump";
    }

    public static string ConstructEventFileName(string dcName, uint startRN, DateTime startDT, uint endRN, DateTime endDT)
    {
        // The result has the form name.startRN.startTime.endRN.endTime.es4, each number in
        // unpadded lowercase hex; for example "srv" with startRN 255 begins "srv.ff".
        string fileName = dcName + "." + startRN.ToString("X").ToLower();
        var startAD = Utils.DateTimeUtils.TimeToDWORD(startDT);

        fileName = fileName + "." + startAD.ToString("X").ToLower();
        fileName = fileName + "." + endRN.ToString("X").ToLower();
        var end = Utils.DateTimeUtils.TimeToDWORD(endDT);

        fileName = fileName + "." + end.ToString("X").ToLower() + ".es4";
        return fileName;
    }

    /// <summary>
    /// Converts Distinguished Name to Ellavan path
    /// </summary>
    public static string GroupMembersDNToPath(string sMembers)
    {
      if(string.IsNullOrEmpty(sMembers))
      {
        // Null or empty input is returned as it is, with no translation.
        return sMembers;
      }

      try
      {
        var arrayOfMembers = sMembers.Split(new[] {';'});
        StringBuilder sb = new StringBuilder(sMembers.Length);
        // The loop stops one element short so the last name is appended without a trailing ';'.
        // For example "A;B" gives translated A, then ";", then translated B. Input with no ';' is
        // handled only by the final append.
        for(int i = 0; i < arrayOfMembers.Length - 1; i++)
        {
          sb.AppendFormat("{0};", _nameTranslator.ConvertName(arrayOfMembers[i]));
        }
        sb.Append(_nameTranslator.ConvertName(arrayOfMembers[arrayOfMembers.Length - 1]));

        return sb.ToString();
      }
      catch(Exception e)
      {
        System.Diagnostics.Trace.TraceError("Failed to translate group memberships [{0}]. {1}", sMembers, e);

        // Any failure returns the whole original string rather than a partly translated one.
        return sMembers;
      }
    }

    /// <summary>
    /// Splits a compound name into space-separated words, keeping runs of capital letters together
    /// </summary>
    public static string CapsWordsParse(string s, bool onlyFirstLetterUpper)
    {
        try
        {
            string res = string.Empty;
            // An alternation matches either a run of two or more capitals not followed by a lowercase
            // letter or one letter followed by lowercase letters. Digits and other characters are dropped at this stage.
            foreach (Match m in Regex.Matches(s, @"(([A-Z]{2,}(?![a-z]))|([a-zA-Z][a-z]*))"))
            {
                // Single-letter matches get no trailing space, so "ADrive" (matched as "A" then
                // "Drive") stays "ADrive", while "GetHTTPResponse" becomes "Get HTTP Response".
                if (m.Value.Length > 1)
                {
                    res = res + m.Value + " ";
                }
                else
                {
                    res += m.Value;
                }
            }
            res = res.Trim();

            if (onlyFirstLetterUpper)
            {
                // The first word keeps its case; later words whose tail is all lowercase lose
                // their capital, e.g. "Get HTTP Response" becomes "Get HTTP response".
                string[] words = res.Split(new[] { ' ' });
                for (int i = 1; i < words.Length; i++)
                {
                    string word = words[i];
                    if (word.Length > 1 && word.Substring(1) == word.Substring(1).ToLower())
                    {
                        words[i] = word[0].ToString().ToLower() + word.Substring(1);
                    }
                }
                res = string.Join(" ", words);
            }

            // The result is discarded when it differs from the input after ignoring case, spaces
            // and dots. For example "Item2Name" yields "Item Name", which loses the digit, so
            // "Item2Name" is returned.
            if (res.ToLower().Replace(" ", string.Empty).Replace(".", string.Empty) != s.ToLower().Replace(" ", string.Empty).Replace(".", string.Empty))
            {
                res = s;
            }
            return res;
        }
        catch (Exception ex)
        {
            // A null input makes Regex.Matches throw, so null is returned after logging.
            Trace.TraceError("Failed to capitalize acronyms in the string: " + s + Environment.NewLine + ex.ToString());
            return s;
        }
    }
  }
}
