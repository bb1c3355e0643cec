/*
 * Decides for each item whether its AzureAD and SPO snapshots are newer than a saved baseline, and
 * saves a new baseline. The baseline is an XML array of ZeroSessionInfo stored in
 * Working/zeroSessions.xml under the monitoring plan folder. Item snapshots are looked up in
 * subfolders of that same Working folder. GetLatestSession reads the baseline and builds a
 * SitSession; SaveZeroSession writes that session's snapshot times back, so the next run treats
 * only snapshots newer than them as New.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.Snapshots.Sessions
{
    using DateTimeConverter = DateTimeUtil.DateTimeConverter;

    public class SitSessionsStorage : ISitSessionsStorage
    {
        private readonly string _baseDirectory;

        private readonly string _zeroSessionsFilePath;

        private readonly DateTimeConverter _formater;

        public SitSessionsStorage(string monitoringPlanFolder)
        {
            _baseDirectory = Path.Combine(monitoringPlanFolder, "Working");
            // Handed to SessionHelper.GetSessions when session times are read from an item's
            // folder.
            _formater = new DateTimeConverter("yyyy-MM-dd-HH-mm-ss");
            _zeroSessionsFilePath = Path.Combine(_baseDirectory, "zeroSessions.xml");
        }

        public SitSession GetLatestSession(IEnumerable<string> itemIds)
        {
            if (!Directory.Exists(_baseDirectory) || !File.Exists(_zeroSessionsFilePath))
            {
                // With no baseline file, every item is compared against DateTime default. Any
                // existing snapshot therefore counts as New.
                return new SitSession(default, itemIds.Select(GenerateSitSession));
            }

            var zeroSessions = GetZeroSessions();

            var itemSessions = itemIds.Select(id => GenerateSitSession(id, zeroSessions));
            // The last upload time is the latest AzureAD time in the baseline. SPO times do not
            // count, and an empty baseline gives the default.
            var lastUploadTime = zeroSessions.Length > 0 ? zeroSessions.Max(m => m.AzureADSession) : default;

            return new SitSession(lastUploadTime, itemSessions);
        }

        public void SaveZeroSession(SitSession sitSession)
        {
            SaveZeroSession(sitSession.SessionsPerItem);
        }

        private SitItemSession GenerateSitSession(string itemId, ZeroSessionInfo[] zeroSessions)
        {
            // An item missing from the baseline gets default times, so any snapshot it has counts
            // as New.
            var session = zeroSessions.FirstOrDefault(s => s.ItemId == itemId);
            if (session == null)
            {
                session = new ZeroSessionInfo { ItemId = itemId };
            }

            return new SitItemSession(itemId, 
                GetFragment(session.AzureADSession, itemId, "AzureAD"), 
                GetFragment(session.SPOSession, itemId, "SPO"));
        }

        /// <summary>
        /// Empty fragments store the default time. The file is overwritten, and the Working folder
        /// must already exist. Any failure, including a missing folder, is rethrown as
        /// TeamsCollectorException.
        /// </summary>
        private void SaveZeroSession(IEnumerable<SitItemSession> sitItemSessions)
        {
            Logger.Info("Saving zero session information");

            var zeroSession = sitItemSessions.Select(s => new ZeroSessionInfo
            {
                ItemId = s.ItemId,
                AzureADSession = s.AzureAdSession.SnapshotTime,
                SPOSession = s.SPOSession.SnapshotTime
            }).ToArray();

            try
            {
                using (var writer = new StreamWriter(_zeroSessionsFilePath))
                {
                    new XmlSerializer(typeof(ZeroSessionInfo[])).Serialize(writer, zeroSession);
                }
            }
            catch (Exception e)
            {
                throw new TeamsCollectorException("Failed to save session info to xml file: " + _zeroSessionsFilePath +
                                                  ". Please check file ownership.", e);
            }
        }

        private SitSessionFragment GetFragment(DateTime sessionTime, string itemId, string subSessionId)
        {
            // The item folder is the first subfolder whose full path ends with the item id; no
            // such folder, or no Working folder, gives Empty.
            var directory = Directory.Exists(_baseDirectory)
                ? Directory.GetDirectories(_baseDirectory).FirstOrDefault(d => d.EndsWith(itemId))
                : null;

            if (string.IsNullOrEmpty(directory))
            {
                return SitSessionFragment.Empty;
            }

            // Only the first time that SessionHelper.GetSessions returns for the AzureAD or SPO
            // subfolder is compared, and a default time means there is no snapshot.
            var lastSnapshotTime = SessionHelper.GetSessions(Path.Combine(directory, subSessionId), _formater).FirstOrDefault();
            if(!lastSnapshotTime.Equals(default))
            {
                // A snapshot is New only when it is strictly newer than the baseline. An equal
                // time still counts as Old.
                return new SitSessionFragment {State = lastSnapshotTime > sessionTime ? SessionState.New : SessionState.Old,
                    SnapshotTime = lastSnapshotTime
                };
            }

            return SitSessionFragment.Empty;
        }

        private ZeroSessionInfo[] GetZeroSessions()
        {
            try
            {
                using (var reader = new StreamReader(_zeroSessionsFilePath))
                {
                    // Any read or XML error is wrapped in TeamsCollectorException.
                    return (ZeroSessionInfo[])new XmlSerializer(typeof(ZeroSessionInfo[])).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                throw new TeamsCollectorException("Failed to read session info from xml file: " + _zeroSessionsFilePath +
                                                  ". Please check file exist and has prper format. You may re-initiate this collector to fix the problem", e);
            }
        }

        /// <summary>
        /// Runs the same lookup against an empty baseline, so every snapshot found is compared with
        /// the default time.
        /// </summary>
        private SitItemSession GenerateSitSession(string itemId)
        {
            return GenerateSitSession(itemId, new ZeroSessionInfo[0]);
        }
    }
}
