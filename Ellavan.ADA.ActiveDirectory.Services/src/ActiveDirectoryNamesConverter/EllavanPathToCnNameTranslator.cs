/*
 * Rewrites a backslash-separated path whose first segments are the configured domain's labels in
 * reverse order into canonical form "domain/container/...", and returns any other path unchanged.
 * The constructor splits the domain once. ConvertName rejects null and falls back to the input on
 * any exception.
 */
namespace Ellavan.ADA.ActiveDirectory.Services.ActiveDirectoryNamesConverter {
    using System;
    using System.Linq;

    public class EllavanPathToCnNameTranslator : INameTranslator {
        /// <summary>
        /// Domain labels in their written order, e.g. corp.example.com gives [corp, example, com].
        /// </summary>
        private readonly string[] _domainNameParts;
        private readonly int _domainPartsCount;

        public EllavanPathToCnNameTranslator(string domainName) {
            if (domainName == null) {
                throw new ArgumentNullException("domainName");
            }

            _domainNameParts = SplitDomainToParts(domainName);
            _domainPartsCount = _domainNameParts.Length;
        }

        private string[] SplitDomainToParts(string domain) {
            return domain.Split('.');
        }

        public string ConvertName(string ellavanPath) {
            if (ellavanPath == null) {
                throw new ArgumentNullException("ellavanPath");
            }


            string path;
            try {
                path = ConvertEllavanPathToObject(ellavanPath);
            } catch (Exception e) {
                var message = string.Format(@"Can't convert ellavan path [{0}] style name - leave name as is. [{1}]", 0, 1);
                System.Diagnostics.Trace.TraceError(message,
                    ellavanPath, e);
                path = ellavanPath;
            }

            return path;
        }


        private string ConvertEllavanPathToObject(string path) {
            // Empty segments are dropped, so doubled or leading backslashes don't count. Example
            // with domain corp.example.com: com\example\corp\Users\Bob takes [com, example, corp],
            // which reversed is [corp, example, com]; that matches, so the result is
            // corp.example.com/Users/Bob.
            var nameParts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            var domainParts = nameParts.Take(_domainPartsCount);
            var domainPartsReversed = domainParts.Reverse().ToArray();

            // A path with fewer segments than the domain has labels fails the length check and is
            // returned as is.
            if (!PartsEquals(domainPartsReversed, _domainNameParts)) {
                return path;
            }

            var domainAddress = string.Join(".", domainPartsReversed);
            var objectContainerName = string.Join("/", nameParts.Skip(_domainPartsCount));

            var netbiosObjectName = domainAddress + "/" + objectContainerName;

            return netbiosObjectName;
        }

        private bool PartsEquals(string[] parts1, string[] parts2) {
            if (parts1.Length != parts2.Length) {
                return false;
            }
            for (var i = 0; i < parts1.Length; i++) {
                if (!parts1[i].Equals(parts2[i], StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }
            }
            return true;
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services.ActiveDirectoryNamesConverter
