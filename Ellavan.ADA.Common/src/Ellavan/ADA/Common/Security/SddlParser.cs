/*
 * Rewrites SID aliases inside an SDDL string into full SID strings through an injected alias
 * resolver. ReplaceSidStrings scans each parenthesised entry and reads its fifth and sixth
 * semicolon-separated fields. The fifth field decides how the sixth is handled. Short sixth fields
 * are resolved as aliases, and compound object entries are parsed again with regexMidAce. Text
 * outside the matches is copied through unchanged, so only the sixth field of a matched entry can
 * change.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellavan.ADA.Common.Security {

    public class SddlParser : ISddlParser
    {
        /// <summary>
        /// Group 1 is the text between the fourth and fifth semicolons after "(", and group 2 runs
        /// from there to the next ")".
        /// </summary>
        static readonly Regex regexSidPrefix = new Regex(@"\(.*?;.*?;.*?;.*?;(.*?);(.*?)\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Groups: 1 is the "A;;", "D;;" or "OA;x;{GUID};;" prefix, 3 is the GUID, and 4 is the
        /// text from "S-" up to the next ")" or ";".
        /// </summary>
        static readonly Regex regexMidAce = new Regex(@"(A;;|D;;|OA;(\w|\w\w);{([A-Fa-f0-9]{8}-(?:[A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12})};;)(S-.*?)(\)|;)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        ISidAliasResolver resolver;

        public SddlParser(ISidAliasResolver resolver)
        {
            this.resolver = resolver;
        }

        public override string ReplaceSidStrings(string sddl)
        {
            var match = regexSidPrefix.Match(sddl);
            if (!match.Success)
            {
                // With no entry matched, the input string itself is returned.
                return sddl;
            }
            StringBuilder resultSddl = new StringBuilder();
            int last = 0;
            for (; match.Success; match = match.NextMatch())
            {
            // Copies the text between the previous match and this one, then moves last past this
            // match.
            resultSddl.Append(sddl, last, match.Index - last);
            last = match.Index + match.Length;
            int index = -1;
            // Each match is one ACE, so each group has one capture and the loop runs once.
            foreach (Capture capture in match.Groups[1].Captures)
            {
                index++;
                string relativeAceType = match.Groups[1].Captures[index].Value;
                string aceType = match.Groups[2].Captures[index].Value;
                string sid = string.Empty;

                // Only these field values are rewritten; any other value keeps the ACE as it
                // is.
                switch (relativeAceType.ToUpperInvariant())
                {
                    case "CA":
                    case "CASTAG":
                        {
                            if (this.ResolveObjectSID(aceType, out sid))
                            {
                                aceType = sid;
                            }
                            // Rebuilds the entry as its text up to group 2, then the possibly
                            // replaced value, then the closing parenthesis. For example,
                            // "(a;b;c;d;CA;BA)" becomes "(a;b;c;d;CA;" plus the resolver's SID
                            // plus ")".
                            resultSddl.Append(sddl, match.Index, match.Groups[2].Index - match.Index).Append(aceType).Append(')');
                        }
                        break;
                    case "OA":
                    case "SP":
                        {
                            if (this.ResolveCompoundObjectSID(aceType, out sid))
                            {
                                aceType = sid;
                            }
                            resultSddl.Append(sddl, match.Index, match.Groups[2].Index - match.Index).Append(aceType).Append(')');
                        }
                        break;
                    default:
                        resultSddl.Append(match.Value);
                        break;
                }
            }
            }
            // Copies whatever follows the final match.
            resultSddl.Append(sddl, last, sddl.Length - last);
            return resultSddl.ToString();
        }

        /// <summary>
        /// Values of at most two characters are treated as aliases. Longer values are returned
        /// as-is with success, so the caller writes them back unchanged.
        /// </summary>
        private bool ResolveObjectSID(string aceType, out string sid)
        {
            sid = null;
            if (aceType.Length <= 2)
            {
                return ResolveRootSid(aceType, out sid);
            }
            else
            {
                sid = aceType;
                return true;
            }
        }

        /// <summary>
        /// On success sid holds only the rebuilt span from the regexMidAce prefix through the SID,
        /// and the caller writes that span in place of the whole field. Returning false leaves the
        /// caller's field untouched.
        /// </summary>
        private bool ResolveCompoundObjectSID(string aceType, out string sid)
        {
            sid = null;
            Match match = regexMidAce.Match(aceType);
            if (!match.Success)
            {
                return false;
            }
            StringBuilder bufactype = new StringBuilder();

            int index = -1;
            bufactype.Append(match.Groups[1]);

            foreach (Capture capture in match.Groups[4].Captures)
            {
                index++;
                string tmpAceType = capture.Value;
                string rightsType = match.Groups[3].Value;
                string aceTypeMid = match.Groups[4].Captures[index].Value;
                if (aceTypeMid.Length > 2)
                {
                    bufactype.AppendFormat(tmpAceType);
                }
                else
                {
                    string sidObj;
                    if (ResolveRootSid(aceTypeMid, out sidObj))
                    {
                        // A resolved short value is written as the GUID followed directly by the
                        // resolved SID.
                        bufactype.AppendFormat("{0}{1}", rightsType, sidObj);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            sid = bufactype.ToString();
            return true;
        }

        private bool ResolveRootSid(string aceType, out string sid)
        {
            // A null from the resolver means the alias is unknown or has no form for this
            // resolver.
            sid = resolver.Resolve(aceType);
            return sid != null;
        }
    }
}
