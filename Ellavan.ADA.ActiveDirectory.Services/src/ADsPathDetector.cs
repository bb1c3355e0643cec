namespace Ellavan.ADA.ActiveDirectory.Services {
    using System;
    using System.Diagnostics;
    using System.Text.RegularExpressions;

    public static class ADsPathDetector {
        public static ADsPaths DetectPathFormat(string path) {
            throw new Exception("Not used right now and waiting to be removed");
        }
        
        public static bool IsCanonicalName(string path) {
            string _;
            return IsCanonicalName(path, out _);
        }

        public static bool IsCanonicalName(string path, out string domainPart) {
            domainPart = string.Empty;
            try {
                // The group named "DomainPart" captures the domain before the first '/'; a name with
                // no '/' is not canonical (ADPathConverter cuts at that '/'), a domain root "a.com/" is.
                var regex = new Regex(string.Format(@"^(?<DomainPart>(?:[A-z0-9\-]+\.)+{0})/.*$", "[A-z0-9-]+(?<!\\\\)"));
                var domainPartGroup = regex.Match(path).Groups["DomainPart"];
                domainPart = domainPartGroup.Value;
                return domainPartGroup.Success;
            } catch (ArgumentNullException e) {
                Trace.TraceError("Argument is null: {0}", e.ToString());
            } catch (ArgumentException e) {
                Trace.TraceError("Argument isn't acceptable: {0}", e.ToString());
            }
            return false;
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services
