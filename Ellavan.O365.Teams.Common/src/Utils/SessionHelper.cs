/*
 * Manages session folders under a working folder; each folder is named by converting its session
 * time to text with a DateTimeConverter. A session starts as a temp folder (that name plus the
 * .temp suffix), FinishSession renames it to the permanent name, and RemoveOrphanedSessions
 * deletes temp folders left behind. The GetSessions overloads read permanent folder names back
 * into times, newest first, and RemoveSessions deletes all but the newest while sparing the
 * current session. Names and times must convert both ways with the same converter for these
 * lookups to match.
 */
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

using IOPath = System.IO.Path;

namespace Ellavan.O365.Teams.Common.Utils
{
    public static class SessionHelper
    {
        public static Session CreateTempSession(DateTime sessionTime, string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter)
        {
            // The path is fixed before the folder exists: working folder W and converted time N
            // give W\N.temp.
            var session = new Session(sessionTime, IOPath.Combine(workingFolder, dateTimeConverter.Convert(sessionTime) + Constants.TempFolderSuffix));
            FileUtil.EnsureFolder(session.Folder, true);
            return session;
        }

        public static bool TryGetSession(DateTime sessionTime, string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter, out Session session)
        {
            // A null conversion becomes an empty name, and combining with an empty name yields the
            // working folder itself.
            var folder = IOPath.Combine(workingFolder, dateTimeConverter.Convert(sessionTime) ?? string.Empty);
            session = null;
            if (System.IO.Directory.Exists(folder))
            {
                session = new Session(sessionTime, folder);
                return true;
            }
            return false;
        }

        public static Session FinishSession(Session session)
        {
            var permanentSession = ToPermanent(session);
            try
            {
                Logger.Info("Renaming sesion folder: " + session.Name + " => " + permanentSession.Name);
                System.IO.Directory.Move(session.Folder, permanentSession.Folder);
            }
            catch (Exception ex)
            {
                Logger.Warning("An exception occurred during the renaming session operation: " + ex.Message + ". Trying to reuse temp session.");
                // If the first move fails, whatever is at the permanent path is deleted
                // recursively and the move is retried; exceptions from this retry are not caught
                // and reach the caller.
                System.IO.Directory.Delete(permanentSession.Folder, true);
                System.IO.Directory.Move(session.Folder, permanentSession.Folder);
            }

            return permanentSession;
        }

        public static bool IsTemp(string name)
        {
            // The match is case-sensitive, so a folder ending in .TEMP is not treated as temp.
            return name.EndsWith(Constants.TempFolderSuffix);
        }

        public static Session ToPermanent(Session session)
        {
            var tempFolder = session.Folder;
            // Replace removes every .temp in the name, not only the trailing one, so a.temp.b.temp
            // becomes a.b; a name without it comes back unchanged.
            var permanentFolder = IOPath.Combine(IOPath.GetDirectoryName(tempFolder),
                IOPath.GetFileName(tempFolder).Replace(Constants.TempFolderSuffix, string.Empty));

            return new Session(session.Time, permanentFolder);
        }

        public static void RemoveOrphanedSessions(string workingFolder)
        {
            try
            {
                // The selector keeps temp names and maps the others to null. The first delete that
                // throws ends the loop, and that exception is only logged at Info level.
                FileUtil.GetFolders(workingFolder, n => IsTemp(n) ? n : null).ToList().ForEach(name =>
                {
                    Logger.Info("Deleting orphaned session: " + name);
                    System.IO.Directory.Delete(IOPath.Combine(workingFolder, name), true);
                });
            }
            catch (Exception ex)
            {
                Logger.Info("An exception occurred while deleting orphaned sessions: " + ex.Message);
            }
        }

        public static IOrderedEnumerable<DateTime> GetSessions(string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter)
        {
            return GetSessions(workingFolder, dateTimeConverter, name => true);
        }

        public static IOrderedEnumerable<DateTime> GetSessions(string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter, bool checkSnapshotExists)
        {
            return GetSessions(workingFolder, dateTimeConverter, name =>
            {
                if (!checkSnapshotExists)
                {
                    return true;
                }

                // A folder is accepted only if it holds a file named after the folder followed by
                // ItemsData.xml, so folder N must contain NItemsData.xml.
                return checkSnapshotExists && System.IO.Directory.GetFiles(IOPath.Combine(workingFolder, name), name + Constants.ItemsDataFile).Any();
            });
        }

        public static IOrderedEnumerable<DateTime> GetSessions(string workingFolder, DateTimeUtil.DateTimeConverter dateTimeConverter, Func<string, bool> accepted)
        {
            return FileUtil.GetFolders(workingFolder, name =>
            {
                // Temp and rejected folders become default(DateTime), the smallest value, so any
                // such entry sorts last in the descending order. The sort runs when the result is
                // enumerated.
                if (IsTemp(name))
                    return default(DateTime);

                if (accepted(name))
                    return dateTimeConverter.Convert(name);

                return default(DateTime);
            }).OrderByDescending(t => t);
        }

        public static void RemovePreviousSessions(string workingFolder, Session currentSession, DateTimeUtil.DateTimeConverter dateTimeConverter, bool isSit)
        {
            int value = isSit ? CollectorSettings.Current.StateInTimeCollectSettings.SessionRetentionCount : CollectorSettings.Current.ChangesCollectSettings.SessionRetentionCount;
            // A retention count of zero or less still keeps one session: 0 or -3 give 1, while 5
            // gives 5.
            int toBeKept = Math.Max(value, 1);
            Logger.Info(string.Format("SessionRetentionCount: {0}. To be kept: {1}.", value, toBeKept));
            RemoveSessions(workingFolder, currentSession, dateTimeConverter, toBeKept);
        }

        public static void RemoveSessions(string workingFolder, Session currentSession, DateTimeUtil.DateTimeConverter dateTimeConverter, int keepCount)
        {
            try
            {
                DateTime startTime = dateTimeConverter.Convert(currentSession.Name);
                Logger.Info(string.Format("Starting removing previous sessions before {0}. To be kept: {1}.", currentSession.Name, keepCount));

                List<DateTime> sessions = FileUtil.GetFolders(workingFolder, name =>
                {
                    if (IsTemp(name))
                        return default(DateTime);

                    return dateTimeConverter.Convert(name);
                }).OrderByDescending(t => t).ToList();

                if (sessions.Count > 0)
                {
                    // If the newest folder is not the current session, only one is kept besides
                    // it. With N5 newest and current N3, the skip keeps N5, the filter spares N3,
                    // and N4, N2 and N1 are deleted.
                    if (sessions.First() != startTime)
                    {
                        Logger.Info("No current session was found in working folder. Keeping at least one most recent session.");
                        keepCount = 1;
                    }

                    // With current N5 newest and keepCount 2, the skip passes over N5 and N4, and
                    // N3, N2 and N1 are deleted.
                    sessions.Skip(keepCount)
                        .Where(s => s != startTime)
                        .ForEach(t =>
                        {
                            var name = dateTimeConverter.Convert(t);
                            Logger.Info("Deleting previous session: " + name);
                            System.IO.Directory.Delete(IOPath.Combine(workingFolder, name), true);
                        });
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining deletions and is only logged as a warning.
                Logger.Warning("An exception occurred while deleting previous sessions: ", ex);
            }
        }
    }
}
