/*
 * Loads a SharePoint Online snapshot from a zip named after the session. Load groups the zip
 * entries by top-level folder. It reads the common folder first, filling teams, principals and
 * ownerships. It then treats every other folder as one team's id and reads that team's documents,
 * shared-by rows and permissions, which refer back to those dictionaries by integer key. ParseFile
 * skips each file's header and passes the split rows to a callback. Format and index failures are
 * turned into TeamsCollectorException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;

#region

#endregion

namespace Ellavan.O365.Teams.Snapshots.SharePointOnline
{
    public class SPOSnapshotStorage : ISnapshotStorage<SPOSnapshot>
    {
        private readonly string filePath;
        private readonly Session session;

        public SPOSnapshotStorage(Session session)
        {
            this.session = session;
            // Folder f and session name n give f combined with "n.zip"; a missing file stops
            // construction, not Load.
            this.filePath = Path.Combine(session.Folder, session.Name + ".zip");
            if (!File.Exists(this.filePath))
            {
                throw new TeamsCollectorException(
                    $"Wrong TeamsSnapshot file inside folder: {session.Name}. Unable to find the file: {session.Name}.",
                    null);
            }
        }

        public SPOSnapshot Load()
        {
            Logger.Info("Loading SPO snapshot data from " + this.session.Folder);
            // The archive is read inside the using blocks and only parsed values are kept, so the
            // zip is closed by the time the snapshot is returned.
            var snapshot = new SPOSnapshot(this.session);
            using (var file = File.OpenRead(this.filePath))
            {
                using (var zip = new ZipArchive(file, ZipArchiveMode.Read))
                {
                    // Only entries exactly one folder deep are kept: "common/team" stays, while
                    // "readme" and "7/a/b" are dropped. A directory entry such as "common/" also
                    // stays, with an empty file name that never matches a required file.
                    var folderGroups = zip.Entries
                        .Select(z => new { split = z.FullName.Split('/'), entry = z })
                        .Where(f => f.split.Length == 2)
                        .Select(f => (folder: f.split[0], file: f.split[1], entry: f.entry))
                        .GroupBy(f => f.folder)
                        .ToList();

                    // Throws when there is no common folder; it must load before the team folders,
                    // whose names are looked up among the loaded teams.
                    var common = GetFolder(folderGroups, SPOConstants.CommonFolder);
                    LoadCommon(snapshot, common);

                    // Every folder other than common is loaded as a team folder, in the order the
                    // zip lists them.
                    foreach (var folderGroup in folderGroups.Where(f =>
                        f.Key != SPOConstants.CommonFolder))
                    {
                        LoadTeamsDetail(snapshot, folderGroup);
                    }
                }
            }

            return snapshot;
        }

        private static void LoadCommon(SPOSnapshot snapshot, IGrouping<string, (string folder, string file, ZipArchiveEntry entry)> folder)
        {
            Logger.Info("Loading common snapshot data");
            // Teams and principals must be loaded before ownerships, because ownership rows index
            // both dictionaries.
            var teams = GetFile(folder, SPOConstants.TeamsFile);
            LoadTeams(snapshot, teams.entry);
            var principals = GetFile(folder, SPOConstants.PrincipalsFile);
            LoadPrincipals(snapshot, principals.entry);
            var ownerships = GetFile(folder, SPOConstants.OwnershipFile);
            LoadOwnerships(snapshot, ownerships.entry);
        }

        private static void LoadTeamsDetail(SPOSnapshot snapshot, IGrouping<string, (string folder, string file, ZipArchiveEntry entry)> folder)
        {
            // A folder named "7" needs a team stored under key 7; any other top-level folder that
            // holds files fails the whole load.
            if (!Int32.TryParse(folder.Key, out int teamId) || !snapshot.Teams.TryGetValue(teamId, out Team team))
            {
                throw new TeamsCollectorException("Invalid folder name inside snapshot data: " + folder.Key + " Expected value must be an integer and refer to some team id.");
            }

            // Documents come first, because shared-by rows index them and permission rows look
            // them up.
            var documents = GetFile(folder, SPOConstants.DocumentsFile);
            LoadDocuments(snapshot, documents.entry, team);
            var shared = GetFile(folder, SPOConstants.SharedByFile);
            LoadSharedBy(snapshot, shared.entry, team);
            var permissions = GetFile(folder, SPOConstants.PermissionsFile);
            LoadPermissions(snapshot, permissions.entry, team);
        }

        private static void LoadPrincipals(SPOSnapshot snapshot, ZipArchiveEntry entry)
        {
            ParseFile(entry, 6,
                tabs =>
                {
                    // Column 1 must be a Guid and column 3 an integer; a bad value surfaces from
                    // ParseFile as "Invalid column type", and a duplicate key as "Invalid data".
                    var principal = new Principal(System.Guid.Parse(tabs[1]), tabs[0], null, 0, 0);
                    snapshot.Principals.Add(int.Parse(tabs[3]), principal);
                });
            Logger.Info($"Principals loaded {snapshot.Principals.Count}");
        }

        private static void LoadTeams(SPOSnapshot snapshot, ZipArchiveEntry entry)
        {
            ParseFile(entry, 5, tabs =>
            {
                // When column 4 parses as true, column 0 is the original id and column 8 the
                // email; otherwise column 7 is the original id and column 0 the email. A row too
                // short for the index read is reported as invalid data.
                var isEmail = Boolean.TryParse(tabs[4], out bool result) && result;
                var team = new Team(
                    System.Guid.Parse(tabs[3]), tabs[2], tabs[1], isEmail ? tabs[0] : tabs[7], isEmail ? tabs[8] : tabs[0]);
                snapshot.Teams.Add(int.Parse(tabs[5]), team);
            });
            Logger.Info($"Teams loaded {snapshot.Teams.Count}");
        }

        private static void LoadOwnerships(SPOSnapshot snapshot, ZipArchiveEntry entry)
        {
            ParseFile(entry, 2, tabs =>
            {
                // The dictionary indexers throw KeyNotFoundException for an unknown team or
                // principal key; ParseFile's filters do not catch that type, so it propagates as
                // is.
                var ownership = new Ownership(snapshot.Teams[int.Parse(tabs[0])], snapshot.Principals[int.Parse(tabs[1])]);
                snapshot.Ownerships.Add(ownership);
            });
            Logger.Info($"Ownership loaded {snapshot.Ownerships.Count}");
        }

        private static void LoadDocuments(SPOSnapshot snapshot, ZipArchiveEntry entry, Team team)
        {
            ParseFile(entry, 4, tabs =>
            {
                // Column 4 is optional and becomes an empty string when the row has only four
                // columns.
                var doc = new Document(System.Guid.Parse(tabs[3]), tabs[2], tabs[1], tabs.Length >= 5 ? tabs[4] : string.Empty);
                team.Documents.Add(Int32.Parse(tabs[0]), doc);
            });
            Logger.Info($"Documents for team name={team.Name} loaded {team.Documents.Count}");
        }

        private static void LoadSharedBy(SPOSnapshot snapshot, ZipArchiveEntry entry, Team team)
        {
            ParseFile(entry, 2, tabs =>
            {
                // Document keys resolve only among this team's documents, and principal keys among
                // the common principals.
                var shared = new SharedBy(team.Documents[int.Parse(tabs[0])], snapshot.Principals[int.Parse(tabs[1])]);
                team.Shareds.Add(shared);
            });
            Logger.Info($"SharedBy for team name={team.Name} loaded {team.Shareds.Count}");
        }

        private static void LoadPermissions(SPOSnapshot snapshot, ZipArchiveEntry entry, Team team)
        {
            ParseFile(entry, 3, tabs =>
            {
                // Each load gives a permission a new random Guid. Column 2 yields a document only
                // when it parses as an integer and names one of this team's documents, and null
                // otherwise. An unparsable column 1 becomes 0, but column 0 must resolve to a
                // known principal.
                var permission = new Permission(
                    System.Guid.NewGuid(),
                    int.TryParse(tabs[2], out int docId) && team.Documents.TryGetValue(docId, out Document doc) ? doc : null,
                    snapshot.Principals[int.Parse(tabs[0])],
                    long.TryParse(tabs[1], out long code) ? code : 0
                );
                team.Permissions.Add(permission);
            });
            Logger.Info($"Permissions for team name={team.Name} loaded {team.Permissions.Count}");
        }

        private static void ParseFile(ZipArchiveEntry entry, int filterCount, Action<string[]> add)
        {
            using (var stream = entry.Open())
            using (var reader = new StreamReader(stream))
            {
                // The first line is a header and is discarded; a completely empty file adds
                // nothing.
                var header = reader.ReadLine();
                if (header == null)
                {
                    return;
                }

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        var tabs = CsvHelper.Split(line, filterCount);
                        add(tabs);
                    }
                    catch (Exception ex) when ((ex is ArgumentException) || (ex is IndexOutOfRangeException))
                    {
                        Logger.Debug(ex.ToString());
                        throw new TeamsCollectorException("Invalid data in file: " + entry.FullName +
                                                  ".");
                    }
                    catch (Exception ex) when ((ex is FormatException) || (ex is OverflowException))
                    {
                        Logger.Debug(ex.ToString());
                        throw new TeamsCollectorException("Invalid column type in file: " + entry.FullName +
                                                  ".");
                    }
                }
            }
        }

        private static IGrouping<string, (string folder, string file, ZipArchiveEntry entry)> GetFolder(
            IEnumerable<IGrouping<string, (string folder, string file, ZipArchiveEntry entry)>> folders, string folder)
        {
            // Folder names are matched exactly and case-sensitively, unlike file names in GetFile.
            var first = folders.FirstOrDefault(f => f.Key == folder);
            if (first == null)
            {
                throw new TeamsCollectorException("Wrong TeamsSnapshot file, Directory not found. Directory: " + folder + ".");
            }

            return first;
        }

        private static (string folder, string file, ZipArchiveEntry entry) GetFile(IGrouping<string, (string folder, string file, ZipArchiveEntry entry)> folder,
            string file)
        {
            foreach (var f in folder)
            {
                // Matching ignores case but compares the whole name, so "Team" matches "team" and
                // "team.csv" does not; the first match wins.
                if (string.Equals(f.file, file, StringComparison.OrdinalIgnoreCase))
                {
                    return f;
                }
            }

            throw new TeamsCollectorException("Wrong TeamsSnapshot file, required file not found.File: " + file +
                                              ", folder:" + folder.Key + ".");
        }
    }
}
