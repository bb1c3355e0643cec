/*
 * Decides whether a given IXDEVO version is supported by checking it against ranges listed in an
 * XML file. IsValid calls ReadRanges, which loads the file through LoadVersions on every call and
 * maps each entry to a Range of Version, with a missing bound treated as open.
 */
using Ellavan.Common.DcLib;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;

namespace Ellavan.O365.Spa.Core.DataClassification.Model
{
    public class IxdevoVersionValidator : IIxdevoVersionValidator
    {
        private readonly string fileName;

        public IxdevoVersionValidator(string fileName)
        {
            this.fileName = Throw.IfNullOrEmptyElseReturn(fileName, nameof(fileName));
        }

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public bool IsValid(Version actualVersion)
        {
            var supportedVersion = ReadRanges() ?? Enumerable.Empty<Range<Version>>();

            // A version passes when a single range satisfies both bounds, inclusive; e.g. with
            // 1.0–2.0 and 3.0–open, 1.5 and 3.2 pass while 2.5 fails. No file or no ranges means
            // nothing passes.
            return supportedVersion.Where(x => x.Min == null || actualVersion.CompareTo(x.Min) >= 0).Any(x => x.Max == null || actualVersion.CompareTo(x.Max) <= 0);
        }

        private IEnumerable<Range<Version>> ReadRanges()
        {
            logger.InfoFormat(CultureInfo.InvariantCulture, "Reading supported versions from {0}...", fileName);

            var versions = LoadVersions(fileName);

            if (versions == null)
                return null;


            // Select is lazy, so a malformed version string in the file throws only when IsValid
            // enumerates the ranges.
            return versions.Versions.Select(
                x => new Range<Version>()
                {
                    Min = ConvertVersionString(x.MinVersionString),
                    Max = ConvertVersionString(x.MaxVersionString)
                });
        }


        private static SupportedIxdevoVersions LoadVersions(string fileName)
        {
            SupportedIxdevoVersions result = null;
            Exception ex = null;

            try
            {
                if (!File.Exists(fileName))
                {
                    logger.Info("File with IXDEVO supported versions wasn't found.");
                }
                else
                {
                    result = XmlUtils.LoadObject<SupportedIxdevoVersions>(fileName);
                }
            }
            catch (IOException e)
            {
                ex = e;
            }
            catch (UnauthorizedAccessException e)
            {
                ex = e;
            }

            if (ex != null)
            {
                logger.Error(string.Format("Access to file with IXDEVO supported versions was denied. Details: {0}", ex));
                return null;
            }

            return result;
        }

        private static Version ConvertVersionString(string versionString)
        {
            return string.IsNullOrEmpty(versionString)
                ? null
                : new Version(versionString);
        }
    }
}
