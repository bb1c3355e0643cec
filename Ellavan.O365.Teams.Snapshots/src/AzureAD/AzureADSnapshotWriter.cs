/*
 * Turns a sequence of team nodes into an in-memory snapshot of teams, users and memberships, then
 * writes that snapshot as a zip archive holding three CSV entries. Store(nodes) first runs
 * SnapshotFromNode. That builds one Team per node from the team mapping table and hands the node's
 * owners and users child nodes, when present, to ProcessMemberships. The private Store then writes
 * the archive through the stream source and CSV writer factories. The public constructor ties
 * those to a file in the session folder, while the internal one takes all four delegates as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.Properties;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    public partial class AzureADSnapshotWriter
    {
        private readonly Session session;
        private readonly Func<StreamWriter, string[], CsvWriter> teamCsvWriter;
        private readonly Func<StreamWriter, string[], CsvWriter> userCsvWriter;
        private readonly Func<StreamWriter, string[], CsvWriter> membershipCsvWriter;
        private readonly Func<Stream> getSnapshotStream;

        /// <summary>
        /// The archive path is the permanent session's name plus a fixed suffix. The file is only
        /// opened when Store asks for the stream, and FileMode.Create truncates any archive already
        /// at that path, so each Store replaces the previous snapshot.
        /// </summary>
        public AzureADSnapshotWriter(Session session)
        {
            this.session = session;
            FileUtil.EnsureFolder(session.Folder, false);
            var fileName = Path.Combine(session.Folder, $"{SessionHelper.ToPermanent(session).Name}{Y00Y.DecryptString(770229506)}");
            teamCsvWriter = CreateMembershipCsvWriter;
            userCsvWriter = CreateMembershipCsvWriter;
            membershipCsvWriter = CreateMembershipCsvWriter;
            getSnapshotStream = () =>  File.Open(fileName, FileMode.Create);
        }

        /// <summary>
        /// Takes the three CSV writer factories and the stream source directly, leaving session
        /// unset, so the archive can go to any stream rather than a file in a session folder.
        /// </summary>
        internal AzureADSnapshotWriter(Func<StreamWriter, string[], CsvWriter> teamCsvWriter, Func<StreamWriter, string[], CsvWriter> userCsvWriter, Func<StreamWriter, string[], CsvWriter> membershipCsvWriter, Func<Stream> getSnapshotStream)
        {
            this.teamCsvWriter = teamCsvWriter;
            this.userCsvWriter = userCsvWriter;
            this.membershipCsvWriter = membershipCsvWriter;
            this.getSnapshotStream = getSnapshotStream;
        }

        /// <summary>
        /// The whole snapshot is built before the archive stream is requested, so if reading the
        /// nodes throws, no file is created or truncated.
        /// </summary>
        public void Store(IEnumerable<IACNode> nodes)
        {
            Store(SnapshotFromNode(nodes));
        }

        private AzureAdSnapshot SnapshotFromNode(IEnumerable<IACNode> latestData)
        {
            var snapshot = new AzureAdSnapshot(this.session);
            var teamsWithoutOwners = new List<string>();
            Logger.Info(Y00Y.DecryptString(770230269));

            foreach (var teamNode in latestData)
            {
                // Dumping is gated on both the collector setting and debug logging, so the
                // potentially large text presentation is only built when it will be logged.
                if (CollectorSettings.Current.StateInTimeCollectSettings.DumpAzureADSitObjects
                    && Logger.IsEnabledForDebug())
                {
                    Logger.Debug(teamNode.ToStringPresentation(true));
                }

                // The team's key in Teams is a fresh random Guid rather than the id read from the
                // node, so keys differ between runs; this generated id is what ProcessMemberships
                // receives for the team.
                var id = Guid.NewGuid();

                var displayName = teamNode.CheckAttribute(Y00Y.DecryptString(770229383))?.GetString();
                var email = teamNode.CheckAttribute(Y00Y.DecryptString(770229397))?.GetString();

                // Every TeamMapping entry yields a property. A missing child or attribute gives an
                // empty-string value rather than dropping the property.
                var properties = GetPropertiesFromNode(MappingContainer.TeamMapping, teamNode);

                var team = new Team(id, displayName, email);
                snapshot.Teams[id] = team;
                team.AddProperties(properties);

                // Two mapped properties are overwritten after the fact: one with the Guid
                // attribute read from the node, the other with the generated id. First throws
                // InvalidOperationException if the team's properties hold no entry with either
                // internal name.
                var teamId = teamNode.GetAttributeGuid(Y00Y.DecryptString(770229620));
                team.Properties.First(_ => _.InternalName == Y00Y.DecryptString(486)).Value = teamId;
                team.Properties.First(_ => _.InternalName == Y00Y.DecryptString(462)).Value = id;

                // A team with no owners child is warned about individually and its display name,
                // possibly null, is kept for the summary warning; processing still goes on to its
                // users child.
                var ownersNode = teamNode.CheckChildByName(Y00Y.DecryptString(770230044));
                if (ownersNode != null)
                {
                    ProcessMemberships(ownersNode, snapshot, id);
                }
                else
                {
                    teamsWithoutOwners.Add(displayName);
                    Logger.Warning($"{Y00Y.DecryptString(770230057)}{displayName}{Y00Y.DecryptString(770230083)}");
                }

                var usersNode = teamNode.CheckChildByName(Y00Y.DecryptString(770230096));
                if (usersNode != null)
                {
                    ProcessMemberships(usersNode, snapshot, id);
                }
                else
                {
                    Logger.Warning($"{Y00Y.DecryptString(770230114)}{displayName}{Y00Y.DecryptString(770230083)}");
                }
            }


            // The summary gives the full count but names at most the first 10 teams, e.g. 25
            // ownerless teams are reported as 25 with ten names joined.
            if (teamsWithoutOwners.Count > 0)
            {
                Logger.Warning(Resources.TeamsWithoutOwners.AsFormat(teamsWithoutOwners.Count, string.Join(Y00Y.DecryptString(770230133), teamsWithoutOwners.Take(10))));
            }

            Logger.Info(string.Format(Y00Y.DecryptString(770229890), snapshot.Teams.Count, snapshot.Users.Count));

            return snapshot;
        }

        private void Store(AzureAdSnapshot snapshot)
        {
            // In Create mode ZipArchive allows only one open entry at a time, so each entry's
            // stream and writer are disposed before the next CreateEntry. Disposing the archive
            // writes the zip directory and closes the stream returned by getSnapshotStream.
            using (var archive = new ZipArchive(getSnapshotStream(), ZipArchiveMode.Create))
            {
                // Team headers are the FriendlyName of each TeamMapping entry in table order; each
                // row writes a team's property values in the order its Properties set enumerates
                // them.
                var teamMappings = MappingContainer.TeamMapping.Select(_ => _.FriendlyName).ToArray();
                using (var teamStream = archive.CreateEntry(Y00Y.DecryptString(770229604)).Open())
                {
                    using (var teamWriter = teamCsvWriter(new StreamWriter(teamStream), teamMappings))
                    {
                        foreach (var team in snapshot.Teams.Values)
                        {
                            teamWriter.WriteRow(team.Properties.Select(_ => _.Value));
                        }
                    }
                }

                // Same layout for users, with headers from UserMapping and one row for whatever
                // the Users dictionary holds at this point.
                var userMappings = MappingContainer.UserMapping.Select(_ => _.FriendlyName).ToArray();
                using (var userStream = archive.CreateEntry(Y00Y.DecryptString(770229502)).Open())
                {
                    using (var usersWriter = userCsvWriter(new StreamWriter(userStream), userMappings))
                    {
                        foreach (var user in snapshot.Users.Values)
                        {
                            usersWriter.WriteRow(user.Properties.Select(_ => _.Value));
                        }
                    }
                }

                // Membership rows have three fixed columns, filled with team id, user id and role
                // in that order; Role is written as null if it was never set.
                var teamMembershipMappings = new[] { Y00Y.DecryptString(770230162), Y00Y.DecryptString(770230175), Y00Y.DecryptString(770230184) };
                using (var membershipsStream = archive.CreateEntry(Y00Y.DecryptString(770229364)).Open())
                {
                    using (var membershipWriter = membershipCsvWriter(new StreamWriter(membershipsStream), teamMembershipMappings))
                    {
                        foreach (var membership in snapshot.TeamsMembership)
                        {
                            membershipWriter.WriteRow(new object[] { membership.TeamId, membership.UserId, membership.Role });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a lazy sequence, so each mapping is resolved against the node only when the
        /// caller enumerates it.
        /// </summary>
        private IEnumerable<StateProperty> GetPropertiesFromNode(IReadOnlyCollection<PropertyMapping> mappings, IACNode node)
        {
            return mappings.Select(_ => GetPropertyFromNode(_, node));
        }

        /// <summary>
        /// All path items but the last name a chain of child nodes, and the last names an
        /// attribute. For items a, b, c it walks to child a, then its child b, and reads attribute
        /// c there. If a or b is missing, or c is absent, the property still comes back with an
        /// empty-string value. A one-item path skips the walk and reads the attribute on the node
        /// itself.
        /// </summary>
        private StateProperty GetPropertyFromNode(PropertyMapping mapping, IACNode node)
        {
            var path = mapping.PathItems;

            for (var i = 0; i < path.Length - 1; i++)
            {
                var child = node.CheckChildByName(path[i]);
                if (child != null)
                {
                    node = child;
                }
                else
                {
                    return new StateProperty(mapping.InnerName, string.Empty);
                }
            }

            var attribute = node.CheckAttribute(path.Last());

            if (attribute != null)
            {
                return new StateProperty(mapping.InnerName, GetValueFromAttribute(attribute));
            }
            return new StateProperty(mapping.InnerName, string.Empty);
        }

        /// <summary>
        /// GUID-typed attributes keep their Guid value; every other type is read as a string.
        /// </summary>
        private object GetValueFromAttribute(IACNodeAttribute attribute)
        {
            if (attribute.GetValueType() == AttributeType.GUID)
            {
                return attribute.GetGuid();
            }
            return attribute.GetString();
        }

        /// <summary>
        /// The public constructor uses this for all three CSV writers.
        /// </summary>
        private CsvWriter CreateMembershipCsvWriter(StreamWriter writer, string[] mappings)
        {
            return new CsvWriter(writer, mappings);
        }
    }
}
