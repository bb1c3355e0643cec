/*
 * Decides whether a version falls inside an allowed range read from a settings file in the
 * executing assembly's directory. The constructor loads the bounds at once, so IsValid can be
 * called right after construction. A bound that is missing or fails to parse stays null and leaves
 * that side of the range open, and without the file every version passes.
 */
using Ellavan.Common.DcLib;
using Ellavan.SQLA.Common.LogUtils;
using System;
using System.IO;
using System.Reflection;

namespace Ellavan.SQLA.DataClassification
{
    sealed class VersionValidator : IIxdevoVersionValidator
    {
        readonly string _versionFileName = "StrDisco.Ixdevo.MsSql.st";
        readonly CollectLogger _logger;

        Version _fromVersion;
        Version _toVersion;

        public VersionValidator(CollectLogger logger)
        {
            _logger = logger;
            LoadVersions();
        }

        public void LoadVersions()
        {
            string versionFilePath = default;
            try
            {
                string versionFilePath4Tests = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _versionFileName);

                versionFilePath = versionFilePath4Tests;

                if (File.Exists(versionFilePath))
                {
                    string[] versionLines = File.ReadAllLines(versionFilePath);

                    // Each line is checked against both prefixes, so when a prefix appears on
                    // several lines the last parseable one wins. The fields are not cleared
                    // beforehand, so calling LoadVersions again keeps bounds the file no longer
                    // sets.
                    foreach (string line in versionLines)
                    {
                        if (line.StartsWith("fromVersion") && Version.TryParse(line.Replace("fromVersion", string.Empty), out Version fromVersion))
                        {
                            _fromVersion = fromVersion;
                        }
                        if (line.StartsWith("toVersion") && Version.TryParse(line.Replace("toVersion", string.Empty), out Version toVersion))
                        {
                            _toVersion = toVersion;
                        }
                    }
                }
                _logger.TraceInformation(string.Format("IXDEVO versions - fromVersion: {0}, toVersion: {1}", _fromVersion, _toVersion));
            }
            catch (Exception ex)
            {
                // Failures here are logged as a warning rather than thrown, leaving whatever
                // bounds were already loaded.
                _logger.TraceWarning(string.Format("Error occured during validating file include versions: {0}", ex));
            }
        }

        /// <summary>
        /// Both bounds are inclusive: with fromVersion 1.2 and toVersion 2.0, version 1.1 fails,
        /// 2.0 passes and 2.0.1 fails, because the extra component makes it compare greater than
        /// 2.0. A null version always passes.
        /// </summary>
        public bool IsValid(Version ixdevoVersion)
        {
            if (ixdevoVersion == null)
                return true;

            if ((_fromVersion != null && ixdevoVersion.CompareTo(_fromVersion) < 0))
                return false;

            if (_toVersion != null && ixdevoVersion.CompareTo(_toVersion) > 0)
                return false;

            return true;
        }
    }
}
