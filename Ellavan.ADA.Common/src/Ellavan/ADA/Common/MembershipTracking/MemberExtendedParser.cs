/*
 * Converts between extended member attribute text and principal objects. ConvertTo formats each
 * GUID and SID pair as <GUID=...;SID=...>, escapes it and joins the entries with semicolons. The
 * parse methods split on semicolons, unescape each piece and read the value after '=' with any
 * trailing '>' removed. A malformed entry is traced as a warning and skipped without failing the
 * whole parse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class MemberExtendedParser
    {
        public static IList<SecurityPrincipal> ParseSecurityPrincipals(string memberExtended)
        {
            var retVal = new List<SecurityPrincipal>();
            if (string.IsNullOrEmpty(memberExtended)) return retVal;

            foreach (var attrValue in memberExtended.Split(';'))
            {
                // Example: an unescaped piece <GUID=g;SID=s> splits into <GUID=g and SID=s>,
                // giving g and s after the '=' split and trim.
                var attrValueParsed = CharacterEscaper.UnescapeString(attrValue).Split(';');

                // Pieces without a non-empty second part are skipped without a warning.
                if (attrValueParsed.Length >= 2 && !string.IsNullOrEmpty(attrValueParsed[1]))
                {
                    var guid = attrValueParsed[0].Split('=');
                    try
                    {
                        var objectGuid = GuidServices.TryParse(guid[1].TrimEnd('>'), out Guid actualGuid);

                        var sid = attrValueParsed[1].Split('=');

                        // A missing '=' throws IndexOutOfRangeException, and an invalid SID string
                        // makes the SecurityIdentifier constructor throw; both are caught below
                        // and drop only this entry.
                        retVal.Add(new SecurityPrincipal
                        {
                            Sid = new SecurityIdentifier(sid[1].TrimEnd('>')),
                            Guid = actualGuid
                        });
                    }
                    catch (Exception ex)
                    {
                        // The warning logs the whole attribute text, not only the failing entry.
                        Trace.TraceWarning($"Invalid SecurityPrincipal entry [{{0}}]. Error: [{{1}}]",
                            memberExtended, ex);
                    }
                }
            }

            return retVal;
        }

        public static IEnumerable<Guid> ParseObjectGuids(string memberExtended)
        {
            var retVal = new List<Guid>();
            if (string.IsNullOrEmpty(memberExtended)) return retVal;

            foreach (var attrValue in memberExtended.Split(';'))
            {
                var attrValueParsed = CharacterEscaper.UnescapeString(attrValue).Split(';');

                if (attrValueParsed.Length > 0 && !string.IsNullOrEmpty(attrValueParsed[0]))
                {
                    var guid = attrValueParsed[0].Split('=');
                    try
                    {
                        var objectGuid = GuidServices.TryParse(guid[1].TrimEnd('>'), out Guid actualGuid);

                        // Only GUIDs that parse are added here, and no SID part is required.
                        if (objectGuid)
                            retVal.Add(actualGuid);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning($"Invalid SecurityPrincipal entry [{{0}}]. Error: [{{1}}]",
                            memberExtended, ex);
                    }
                }
            }

            return retVal;
        }

        public static string ConvertTo(IEnumerable<Tuple<Guid, string>> principals)
        {
            // Each pair is formatted and escaped on its own before joining, so escaping never
            // touches the separating semicolons.
            return string.Join(';'.ToString(),
                principals.Select(ConvertTo).ToArray());
        }

        public static string ConvertTo(Tuple<Guid, string> principal)
        {
            return CharacterEscaper.EscapeString(string.Format("<GUID={0};SID={1}>", principal.Item1, principal.Item2));
        }
    }
}
