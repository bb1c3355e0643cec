/*
 * Turns a distinguished name into the DC= string form produced by ADPathConverter. It first tries
 * the DsCrackNames-based DnToCnNameTranslator. If that result still isn't canonical,
 * TrimDistinguishedName rebuilds a canonical-style name by hand before the final conversion.
 */
namespace Ellavan.ADA.ActiveDirectory.Services {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Ellavan.Common.Services;

    public class DnToEllavanPathNameTranslator : INameTranslator {
        private DnToCnNameTranslator _forwardTranslator = new DnToCnNameTranslator();

        public string ConvertName(string name) {
            ThrowHelper.ThrowIfNullOrEmpty(name, "name");
            var canonical = _forwardTranslator.ConvertName(name);
            if (!ADsPathDetector.IsCanonicalName(canonical)) {
                canonical = TrimDistinguishedName(canonical);
            }
            return ADPathConverter.ConvertCNToObjectPath(canonical);
        }

        private static string TrimDistinguishedName(string temp) {
            if (!String.IsNullOrEmpty(temp)) {
                try {
                    var splitter = '\\';
                    var commonOrganizationNames = new List<string>();
                    var separator = "/";
                    // Splits on each comma not directly preceded by a backslash; j starts at 1, so
                    // a comma at index 0 is never a split point.
                    var prev = temp[0];
                    var i = 0;
                    var j = 1;
                    while (j < temp.Length) {
                        if (temp[j] == ',' && prev != splitter) {
                            commonOrganizationNames.Add(temp.Substring(i, j - i));
                            i = j + 1;
                        }
                        prev = temp[j];
                        j++;
                    }
                    // With no split point the whole string is one part; a string ending in a split
                    // comma adds no empty last part.
                    if (i == 0) {
                        commonOrganizationNames.Add(temp);
                    }
                    if (i > 0 && i < temp.Length) {
                        commonOrganizationNames.Add(temp.Substring(i, temp.Length - i));
                    }
                    if (commonOrganizationNames.Count > 0) {
                        var org = string.Empty;
                        // Trailing parts that start with "CN=" (case-sensitive) become dotted
                        // domain labels, walked right to left. Example: OU=Sales,CN=corp,CN=com
                        // gives parts [OU=Sales, CN=corp, CN=com]; org becomes "com." and then
                        // "corp.com.", and the trailing dot is removed to give "corp.com".
                        for (var k = commonOrganizationNames.Count - 1; k >= 0
                            && commonOrganizationNames[k].StartsWith("CN="); k--) {
                            org = commonOrganizationNames[k].Substring(3) + "." + org;
                            commonOrganizationNames.RemoveAt(k);
                        }
                        if (org.EndsWith(".")) {
                            org = org.Remove(org.Length - 1);
                        }
                        // Remaining parts are appended right to left as "/value", so the example
                        // ends as corp.com/Sales; a part with no '=' past its first character
                        // makes the method return the whole input instead.
                        if (commonOrganizationNames.Count > 0) {
                            for (var k = commonOrganizationNames.Count - 1; k >= 0; k--) {
                                var dc = commonOrganizationNames[k];
                                var n = dc.IndexOf('=');
                                if (n > 0) {
                                    org += separator + dc.Substring(n + 1);
                                } else {
                                    Trace.TraceWarning("Not able to parse distinguished name part [{0}]", temp);
                                    org = temp;
                                    break;
                                }
                            }
                        } else {
                            // If every part started with CN=, the input is returned unchanged.
                            Trace.TraceWarning("DN behind commonOrganizationNames [{0}]", temp);
                            org = temp;
                        }
                        return org;
                    } else {
                        return temp;
                    }
                } catch (Exception e) {
                    // Any exception also yields the input unchanged.
                    Trace.TraceWarning("Failed to translate into canonical name [{0}] [{1}]", temp, e.ToString());
                    return temp;
                }
            } else {
                return temp;
            }
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services
