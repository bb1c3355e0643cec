/*
 * Turns an Active Directory canonical name such as a.com/Users into a string built from "DC="
 * segments; input that ADsPathDetector does not accept as canonical is returned unchanged.
 */
namespace Ellavan.ADA.ActiveDirectory.Services {
    using System;
    using System.Collections.Generic;
    
    using Ellavan.Common.Services;
    
    public static class ADPathConverter {
        public static string ConvertCNToObjectPath(string canonicalName) {
            ThrowHelper.ThrowIfNull(canonicalName, "canonicalName");
            var result = string.Empty;
            if (ADsPathDetector.IsCanonicalName(canonicalName)) {
                // The domain before the first '/' is split on dots and then reversed, and
                // string.Join uses "DC=" as its separator, so each label gets a prefix but no
                // commas are added.
                var parts = new List<string>(canonicalName.Substring(0, canonicalName.IndexOf('/')).Split('.'));
                var relativePath = canonicalName.Substring(canonicalName.IndexOf('/'));
                if (relativePath == "/") {
                    relativePath = string.Empty;
                }
                parts.Reverse();
                result = "DC=" + string.Join("DC=", parts.ToArray());
                for (var i = 0; i <= relativePath.Length - 1; i++) {
                    // A backslash copies the next character as is, so an escaped '/' never starts
                    // a new segment; a lone trailing backslash is dropped.
                    if (relativePath[i] == '\\') {
                        if ((i = i + 1) <= relativePath.Length - 1) {
                            result += relativePath[i].ToString();
                        }
                    } else if (relativePath[i] == '/') {
                        result += "DC=";
                    } else {
                        result += relativePath[i].ToString();
                    }
                }
            } else {
                result = canonicalName;
            }
            return result;
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services
