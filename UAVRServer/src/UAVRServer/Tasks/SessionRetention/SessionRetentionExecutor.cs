namespace UAVRServer.Tasks.SessionRetention
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    using Ellavan.UAVR.Common;
    using Ellavan.UAVR.Common.EventLog;
    using Ellavan.UAVR.Common.Impersonation;
    using Ellavan.UAVR.ServerLib;

    using UAVR.Common;
    using UAVR.ServerLib;

    /// <summary>
    /// Session retention executor
    /// </summary>
    public class SessionRetentionExecutor
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The session db.
        /// </summary>
        private readonly ISessionDatabase sessionDb;

        /// <summary>
        /// The lts account.
        /// </summary>
        private readonly NetworkCredential ltsAccount;

        /// <summary>
        /// The event logger.
        /// </summary>
        private readonly ILogWriter eventLogger;

        /// <summary>
        /// Checked managed object name.
        /// </summary>
        private readonly string checkedMoName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionRetentionExecutor"/> class
        /// </summary>
        /// <param name="logger">
        /// The logger
        /// </param>
        /// <param name="sessionDb">
        /// The session Db
        /// </param>
        /// <param name="ltsAccount">
        /// The lts Account
        /// </param>
        /// <param name="logWriter">
        /// The event logger
        /// </param>
        /// <param name="moName">
        /// Name of checked managed object
        /// </param>
        public SessionRetentionExecutor(ILogger logger, ISessionDatabase sessionDb, NetworkCredential ltsAccount, ILogWriter logWriter, string moName)
        {
            this._logger = logger;
            this.sessionDb = sessionDb;
            this.ltsAccount = ltsAccount;
            this.eventLogger = logWriter;
            this.checkedMoName = moName;
        }

        /// <summary>
        /// Perform session retention on files.
        /// </summary>
        /// <param name="storagePath">
        /// The storage path.
        /// </param>
        /// <param name="retentionInfo">
        /// The retention info.
        /// </param>
        /// <param name="currentRetentionDate">
        /// The current retention date.
        /// </param>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public static void PerformSessionRetentionOnFiles(string storagePath, Dictionary<string, List<string>> retentionInfo, DateTime currentRetentionDate, ILogger logger)
        {
            foreach (var hostInfo in retentionInfo)
            {
                var rootPath = Path.Combine(storagePath, hostInfo.Key);

                // Backslashes in each stored name become dots to form the folder name, for example
                // "a\b" becomes "a.b".
                var videoDirs = hostInfo.Value.Select(x => Path.Combine(rootPath, x.Replace('\\', '.')));

                foreach (var rootVideoPath in videoDirs)
                {
                    // A listed folder that is missing, such as for a session that never recorded
                    // video, is skipped.
                    if (!Directory.Exists(rootVideoPath))
                    {
                        continue;
                    }

                    string[] dirs = Directory.GetDirectories(rootVideoPath);

                    for (int di = 0; di < dirs.Length; di++)
                    {
                        var dir = dirs[di];

                        logger.Debug("Perform session retention for video directory: {0}", rootVideoPath);

                        if (dir == null)
                        {
                            continue;
                        }

                        // Year folders must have numeric names; any other folder name throws and
                        // stops the run.
                        int year = int.Parse(Path.GetFileName(dir));
                        // Whole years later than the retention date are kept untouched.
                        if (year > currentRetentionDate.Year)
                        {
                            continue;
                        }

                        foreach (var path in Directory.GetDirectories(dir))
                        {
                            var name = Path.GetFileName(path);

                            if (name == null)
                            {
                                continue;
                            }

                            // Day folders are named MMDD, for example "0307" means March 7.
                            int month = int.Parse(name.Substring(0, 2));
                            int day = int.Parse(name.Substring(2));

                            var datePath = new DateTime(year, month, day);

                            // A day that ended more than a day before the cutoff is deleted whole;
                            // example: with a cutoff of 2024-03-10 12:00, the folder for 03-08
                            // goes, since 03-09 00:00 is earlier than the cutoff.
                            if (new DateTime(year, month, day) + new TimeSpan(1, 0, 0, 0) < currentRetentionDate)
                            {
                                try
                                {
                                    Directory.Delete(path, true);
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(string.Format("Old archive folder cannot be deleted: '{0}'.", path), ex);
                                }

                                continue;
                            }

                            // Days on or after the cutoff are kept; the days that remain near the
                            // cutoff are handled one file at a time.
                            if (datePath >= currentRetentionDate)
                            {
                                continue;
                            }

                            foreach (var file in Directory.GetFiles(path))
                            {
                                try
                                {
                                    var fileName = Path.GetFileName(file);

                                    // File names must have their dot at index 11; the two digits
                                    // after it give hundredths of a second.
                                    if (fileName.IndexOf('.') != 11)
                                    {
                                        logger.Error(string.Format("Old archive file cannot be deleted due to incorrect name: '{0}'.", file));
                                        continue;
                                    }

                                    var fileDay = int.Parse(fileName.Substring(0, 2));
                                    var fileMonth = int.Parse(fileName.Substring(2, 2));
                                    var fileYear = int.Parse(fileName.Substring(4, 2));
                                    var fileMs = int.Parse(fileName.Substring(7, 2)) * 10;

                                    // The first six digits are read as hour, minute and second in
                                    // that order, despite the variable names. Example:
                                    // "0930150000.xx" gives 09:30:15.
                                    if (new DateTime(year, month, day, fileDay, fileMonth, fileYear, fileMs) < currentRetentionDate)
                                    {
                                        File.Delete(file);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Warning(string.Format("(UAA activity record {0}) File could not be deleted.", file), ex);
                                }
                            }
                        }

                        // Empty folders are removed from the bottom up, so a day or host folder
                        // that still holds kept files stays.
                        DeleteIfEmpty(dir);
                    }

                    DeleteIfEmpty(rootVideoPath);
                }

                if (Directory.Exists(rootPath))
                {
                    DeleteIfEmpty(rootPath);
                }
            }
        }

        /// <summary>
        /// Perform session retention.
        /// </summary>
        /// <param name="currentRetentionDate">
        /// The current retention date.
        /// </param>
        public virtual void PerformSessionRetention(DateTime currentRetentionDate)
        {
            // The retention info is read before any file is deleted, and the database rows are
            // removed only after the file pass has finished.
            var retentionInfo = this.sessionDb.GetRetentionInfo(currentRetentionDate);

            using (var impersonator = ImpersonatorFactory.CreateLtsImpersonator(this.ltsAccount))
            {
                impersonator.Impersonate();

                PerformSessionRetentionOnFiles(this.sessionDb.StoragePath, retentionInfo, currentRetentionDate, this._logger);
            }

            // This runs outside impersonation; any exception thrown during the file pass skips it,
            // so the rows remain for a later run.
            this.sessionDb.DeleteSessions(currentRetentionDate);
        }

        /// <summary>
        /// Get sessions within date range.
        /// </summary>
        /// <param name="upToDate">
        /// The up to date.
        /// </param>
        /// <returns>
        /// The <see cref="SessionQuery"/>.
        /// </returns>
        private static SessionQuery GetSessionsByDate(DateTime upToDate)
        {
            // The query is given an upper bound in UTC; there is no lower bound, so every older
            // session is returned on each run.
            var query = new SessionQuery { to = upToDate.ToUniversalTime()};

            return query;
        }

        /// <summary>
        /// Performs session retention on video directory.
        /// </summary>
        /// <param name="currentRetentionPeriod">
        /// The current retention period.
        /// </param>
        public virtual void PerformVideoRetention(DateTime currentRetentionPeriod)
        {
            string videoPath;

            foreach (var session in this.sessionDb.GetSessions(GetSessionsByDate(currentRetentionPeriod), true))
            {
                videoPath = session.GetServerFilePath(this.sessionDb.StoragePath, UAVR.Common.Constants.WmvFile);

                try
                {
                    using (var impersonator = ImpersonatorFactory.CreateLtsImpersonator(this.ltsAccount))
                    {
                        impersonator.Impersonate();

                        // A separate impersonator is made for each video, so one failure does not
                        // affect the rest; File.Delete does not throw when the file is already
                        // gone.
                        File.Delete(videoPath);
                    }
                }
                catch (Exception e)
                {
                    this._logger.Error(string.Format("Expired {0} cannot be deleted", videoPath), e);

                    // A failed delete is logged and an event is written, and the loop moves on to
                    // the other videos.
                    this.eventLogger.AppendRecord(EventsHelper.GetCommonWarningWithoutItemEvent(this.checkedMoName, string.Format(StringResources.UnableToDeleteOldVideo, e.Message)));
                }
            }
        }

        /// <summary>
        /// deletes directory only if there are no files and directories anymore.
        /// </summary>
        /// <param name="dir">Path to directory/</param>
        private static void DeleteIfEmpty(string dir)
        {
            // Throws if the folder does not exist, which stops the caller at that point.
            if (Directory.GetFileSystemEntries(dir).Length == 0)
            {
                Directory.Delete(dir);
            }
        }
    }
}
