/*
 * Writes one batch of logon events to an XML file in the repository directory, leaving out events
 * the shared cache has already seen and events the filter rejects. Each kept event is converted to
 * a GraphApiLogonEvent and written to a temporary file. If at least one event was written, the
 * file is renamed to a name built from the batch's sign-in time range. Only after that rename are
 * the raw events committed to the cache and added to the running total. A failure during writing
 * deletes the partial file and rethrows; a batch with nothing written leaves no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    /// <summary>
    /// file term collector
    /// </summary>
    public class GraphApiLogonsFileEventProcessor : ILogonsEventProcessor
    {
        private readonly string _directoryPath;
        private          string _tempFileExt;
        /// <summary>
        /// The same cache instance is used for skipping events here and for recording them later in
        /// CommitLogonsPage, so later batches skip what earlier ones wrote.
        /// </summary>
        private readonly GraphApiLogonsRecentCollectedCache _cache;
        private readonly GraphApiLogonsFilter _filter;

        public GraphApiLogonsFileEventProcessor(string directoryPath, string tempFileExt, GraphApiLogonsRecentCollectedCache cache, GraphApiLogonsFilter filter)
        {
            _directoryPath = directoryPath;
            _cache = cache;
            _filter = filter;
            _tempFileExt = tempFileExt;

        }

        /// <summary>
        /// Running count over every batch this instance has persisted; events from a batch that
        /// threw or wrote nothing are never added.
        /// </summary>
        private int _totalEventWritten;

        public int TotalEventWritten => _totalEventWritten;

        private void SetTotalEventWritten(int val)
        {
            this._totalEventWritten = val;
        }

        public void HandleBatch(IEnumerable<LogonEventRestricted> loginBatch)
        {
            // These start at the extreme values so the first written event sets both; they are
            // only meaningful when totalWritten > 0. For events at 1000 and 3000 ms the range is
            // [1000, 3000].
            long minSignInDateTime = Int64.MaxValue, maxSignInDateTime = Int64.MinValue;
            // The temp file is created in the target directory itself, so the later move to the
            // final name stays inside the same folder.
            var tempFileName = Path.ChangeExtension(FileHelper.CreateTempFileName(_directoryPath), _tempFileExt);

            // Raw events are held back and committed to the cache only after the file is
            // persisted, so a failed write does not mark them as collected.
            var collectedDuringTime = new List<LogonEventRestricted>();
            var totalWritten        = 0;

            try
            {
                using (var fs = File.OpenWrite(tempFileName))
                using (var writer = new XmlWriter<GraphApiLogonEvent>(fs))
                {
                    foreach (var all in loginBatch)
                    {
                        // CheckPresent also increments the cache's hit statistics for every
                        // skipped event.
                        if (IsInCache(all))
                        {
                            continue;
                        }

                        var local = Create(all);

                        // global filter
                        if (_filter.Filter(local))
                        {
                            TraceHelper.TraceVerbose("FILTERED: " + local.Id);
                            continue;
                        }

                        writer.Write(local);

                        totalWritten++;

                        // The raw event is stored instead of the converted one because the cache's
                        // public key builder takes LogonEventRestricted.
                        collectedDuringTime.Add(all);

                        TraceHelper.TraceVerbose("+: " + local.Id);

                        minSignInDateTime = Math.Min(minSignInDateTime, local.SigninDateTimeInMillis);
                        maxSignInDateTime = Math.Max(maxSignInDateTime, local.SigninDateTimeInMillis);
                    }
                }
            }
            catch
            {
                // Removes the partial file; the cache and the total are untouched, and the
                // exception still reaches the caller.
                FileHelper.DeleteFileSafe(tempFileName);
                throw;
            }

            // The writer has been disposed by this point, so the file being moved is complete.
            if (totalWritten > 0)
            {
                var logonFile     = LogonFile.Create(minSignInDateTime, maxSignInDateTime);
                var persistedName = Path.Combine(_directoryPath, logonFile.FileName);
                FileHelper.MoveFileSafe(tempFileName, persistedName);
                // Two events with the same Id in one batch both pass IsInCache, since nothing is
                // committed until here; both are written, and the commit keeps a single key.
                _cache.CommitLogonsPage(collectedDuringTime);
                SetTotalEventWritten(TotalEventWritten + totalWritten);
                System.Diagnostics.Trace.TraceInformation("File " + persistedName + " was persisted");

            }
            else
            {
                // Reached for an empty batch or one where every event was cached or filtered out.
                FileHelper.DeleteFileSafe(tempFileName);
            }
        }

        private bool IsInCache(LogonEventRestricted e)
        {
            return this._cache.CheckPresent(e);
        }

        /// <summary>
        /// DeviceInformation loses leading and trailing semicolons and spaces, e.g. " Win10;; "
        /// becomes "Win10". LoginStatusSuccess is true only for the exact string "Success".
        /// </summary>
        private static GraphApiLogonEvent Create(LogonEvent e)
        {
            var ne = new GraphApiLogonEvent
            {
                AppDisplayName        = e.AppDisplayName,
                DeviceInformation     = e.DeviceInformation?.Trim(';', ' '),
                FailureReason         = e.FailureReason,
                GeoLocationCity       = e.Location.City,
                GeoLocationCountry    = e.Location.Country,
                GeoLocationState      = e.Location.State,
                Id                    = e.Id,
                IpAddress             = e.IpAddress,
                LoginStatusSuccess    = e.LoginStatus == "Success",
                SigninDateTimeInMillis = e.SigninDateTimeInMillis,
                UserDisplayName       = e.UserDisplayName,
                UserPrincipalName     = e.UserPrincipalName,
                SigninErrorCode       = e.SigninErrorCode,
                Latitude              = e.GeoCoordinates?.Latitude,
                Longitude             = e.GeoCoordinates?.Longitude,
                MfaAuthDetail         = e.MfaAuthDetail,
                MfaAuthMethod         = e.MfaAuthMethod,
                MfaResult             = e.MfaResult,
                MfaRequired           = e.MfaRequired
            };

            // A null or unrecognised status string makes TryParse fail, giving
            // LoginStatus.Unknown.
            if (Enum.TryParse(e.LoginStatus, out LoginStatus status))
            {
                ne.LoginStatus = status;
            }
            else
            {
                ne.LoginStatus = LoginStatus.Unknown;
            }

            return ne;

        }
    }
}
