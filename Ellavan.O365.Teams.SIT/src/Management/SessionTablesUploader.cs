/*
 * Turns a session's snapshot segments into rows for bulk upload. Azure AD snapshots yield team and
 * user objects, their property values and team memberships. SharePoint Online snapshots yield
 * team, document, permission and principal objects, ACE rows that tie documents to principals, and
 * ownership memberships. Object and property-value ids are assigned here by counting up from the
 * highest ids given to the constructor, so rows carry explicit keys and the counters carry over
 * from segment to segment. Rows collect in in-memory DataTables that go to the bulk operator
 * whenever they pass a size threshold and once more at the end of each pass. Type and property
 * names must be registered before a segment that uses them is uploaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.SIT.Database;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using Ellavan.O365.Teams.Snapshots.SharePointOnline.Model;
using SpoTeam = Ellavan.O365.Teams.Snapshots.SharePointOnline.Model.Team;

namespace Ellavan.O365.Teams.SIT.Management
{
    public class SessionTablesUploader : ISessionTablesUploader
    {
        /// <summary>
        /// Both maps are read with the indexer while rows are built, so a name missing here makes
        /// row building throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, int> _objectTypeIdByName = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _objectPropertyIdByName = new Dictionary<string, int>();
        /// <summary>
        /// Rows bulk-saved per table name since Flush(IEnumerable) last logged that name and reset
        /// it to zero.
        /// </summary>
        private readonly Dictionary<string, int> _totalammounts;

        /// <summary>
        /// Last ids handed out; each new row pre-increments its counter, so with highestObjectId
        /// 100 the first object gets 101. The counters keep running across every segment this
        /// instance uploads.
        /// </summary>
        private int _highestObjectId;
        private int _highestPropertyValueId;

        /// <summary>
        /// Schema template; Clone copies its columns but no rows, giving a fresh empty batch table
        /// each time.
        /// </summary>
        private readonly DataTable _objectTable;

        private readonly IBulkDatabaseOperator _dbBulkOperator;

        private readonly int _sesisonId;

        /// <summary>
        /// New ids continue from the two highest ids given here with no check against the database,
        /// so these must be the session's current maxima for keys to stay unique.
        /// </summary>
        public SessionTablesUploader(
            int sessionId,
            int highestObjectId,
            int highestPropertyValueId,
            IBulkDatabaseOperator dbBulkOperator)
        {
            _totalammounts = new Dictionary<string, int>();
            _sesisonId = sessionId;
            _highestObjectId = highestObjectId;
            _highestPropertyValueId = highestPropertyValueId;
            _dbBulkOperator = dbBulkOperator;
            _objectTable = BuildObjectDataTable();
        }

        /// <summary>
        /// Session ID.
        /// </summary>
        public int SessionId => _sesisonId;

        /// <summary>
        /// Dictionary of object type names and ids that uploader has.
        /// </summary>
        public Dictionary<string, int> ObjectTypeIdByName => _objectTypeIdByName;

        /// <summary>
        /// Dictionary of property names and ids that uploader contain has.
        /// </summary>
        public Dictionary<string, int> ObjectPropertyIdByName => _objectPropertyIdByName;

        /// <summary>
        /// Add object types to uploader. 
        /// </summary>
        /// <param name="objectTypeIdByName">Object types.</param>
        public void AddObjectTypes(IReadOnlyDictionary<string, int> objectTypeIdByName)
        {
            // A name already present has its id replaced; nothing is ever removed.
            foreach (var pair in objectTypeIdByName)
            {
                ObjectTypeIdByName[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Add object properties to uploader.
        /// </summary>
        /// <param name="objectPropertyIdByName">Object properties.</param>
        public void AddObjectProperties(IReadOnlyDictionary<string, int> objectPropertyIdByName)
        {
            foreach (var pair in objectPropertyIdByName)
            {
                ObjectPropertyIdByName[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Upload one segment.
        /// </summary>
        /// <param name="segment">Database segment.</param>
        public void UploadSegment(DbSegment segment)
        {
            // Dispatch goes by the snapshot's runtime type; any other type throws
            // ArgumentException naming that type before any row is written.
            switch (segment.Snapshot)
            {
                case AzureAdSnapshot aadSnapshot:
                    ProcessSnapshot(aadSnapshot, segment.DbItemId, segment.SegmentId);
                    break;

                case SPOSnapshot spoSnapshot:
                    ProcessSnapshot(spoSnapshot, segment.DbItemId, segment.SegmentId);
                    break;

                default: throw new ArgumentException("Unsupported type of snapshot: " + segment.Snapshot.GetType().Name);
            }
        }

        // Upload segment for AAD snapshot.
        private void ProcessSnapshot(AzureAdSnapshot snapshot, int itemId, int segmentId)
        {
            Logger.Info("Processing AzureAD snapshot");

            // Tables for uploading.
            var objectsTable = _objectTable.Clone();
            var propValueTable = BuildPropertyValueDataTable();
            int currentObjectId;
            // Fill Teams object's data.
            foreach (var team in snapshot.Teams.Values)
            {
                // Teams go before users. Each object is followed by one value row per state
                // property, and the combined check runs only after both are added, so an object
                // and its values always land in the same batch.
                currentObjectId = AddObject(team, team.Name, team.Name, "Team", itemId, segmentId, objectsTable);
                AddProperties(team.Properties, currentObjectId, propValueTable);
                Flush(ref objectsTable, ref propValueTable);
            }

            // Fill User's data
            foreach (var user in snapshot.Users.Values)
            {
                // Users put their UPN in the outer path, where teams repeat their name.
                currentObjectId = AddObject(user, user.Name, user.UPN, "User", itemId, segmentId, objectsTable);
                AddProperties(user.Properties, currentObjectId, propValueTable);
                Flush(ref objectsTable, ref propValueTable);
            }

            // Writes the remaining object and value rows, then logs and resets the running totals
            // for both table names.
            Flush(new[] { objectsTable, propValueTable });

            // Fill membership table.
            var membershipTable = BuildMembershipDataTable();
            // Membership rows point at teams and users by their Guid object ids rather than by the
            // numeric ids assigned above, and are written in batches of more than 50000 rows.
            foreach (var membership in snapshot.TeamsMembership)
            {
                AddMembership(membership, itemId, membershipTable);
                Flush(ref membershipTable);
            }

            Flush(new[] { membershipTable });
        }

        // Upload segment for SPO snapshot.
        private void ProcessSnapshot(SPOSnapshot snapshot, int itemId, int segmentId)
        {
            Logger.Info("Processing SharePointOnline snapshot");

            // Save everything.
            ProcessTeams(snapshot, itemId, segmentId);

            // Process ownership.
            ProcessOwnership(snapshot, itemId);
        }

        #region Create DataTables

        /// <summary>
        /// Each table name doubles as the key for its running total, so it is the name shown in the
        /// upload logs.
        /// </summary>
        private static DataTable BuildObjectDataTable()
        {
            return new DataTable("Objects")
            {
                CaseSensitive = true,
                Columns =
                {
                    {"ObjectId", typeof (int)},
                    {"SessionId", typeof (int)},
                    {"ObjectLabelId", typeof (int)},
                    {"ObjectPath", typeof (string)},
                    {"ObjectName", typeof (string)},
                    {"OuterObjectPath", typeof (string)},
                    {"OuterObjectName", typeof (string)},
                    {"ViewOrder", typeof (int)},
                    {"RightViewOrder", typeof (int)},
                    {"PathViewOrder", typeof (int)},
                    {"LookOut", typeof (int)},
                    {"LinkTo", typeof (int)},
                    {"ObjectTypeId", typeof (int)}
                }
            };
        }

        private static DataTable BuildPropertyValueDataTable()
        {
            return new DataTable("ObjectPropertyValues")
            {
                CaseSensitive = true,
                Columns =
                {
                    {"ObjectPropertyValueId", typeof (int)},
                    {"PropertyId", typeof (int)},
                    {"ObjectId", typeof (int)},
                    {"SessionId", typeof (int)},
                    {"Value", typeof (string)},
                    {"ObjectPropertyId", typeof (int)}
                }
            };
        }

        /// <summary>
        /// MembershipId is never set by the row builders, so every membership row leaves it DBNull.
        /// </summary>
        private static DataTable BuildMembershipDataTable()
        {
            return new DataTable("Memberships")
            {
                CaseSensitive = true,
                Columns =
                {
                    {"MembershipId", typeof (int) },
                    {"TeamObjectId", typeof (Guid) },
                    {"TeamRootObjectId", typeof (int) },
                    {"UserObjectId", typeof (Guid) },
                    {"TeamRoleId", typeof (int) },
                    {"MembershipType", typeof (int) },
                    {"LinkTo", typeof (int) },
                    {"SessionId", typeof (int) }
                }
            };
        }

        private static DataTable CreateAceDataTable()
        {
            return new DataTable("ACLs")
            {
                CaseSensitive = true,
                Columns =
                {
                    { "ACLID", typeof(Guid) },
                    { "SessionId", typeof(int) },
                    { "ACLTypeId", typeof(int) },
                    { "Rights", typeof(string) }
                }
            };
        }

        private static DataTable CreatePrincipalToAceTable()
        {
            return new DataTable("PrincipalsToACEs")
            {
                CaseSensitive = true,
                Columns =
                {
                    { "PrincipalID", typeof(int) },
                    { "ACLID", typeof(Guid) },
                    { "SessionId", typeof(int) },
                    { "Inheritance", typeof(bool) }
                }
            };
        }

        private static DataTable CreateAclToObjectTable()
        {
            return new DataTable("ACLsToObjects")
            {
                CaseSensitive = true,
                Columns =
                {
                    { "ObjectID", typeof(Guid) },
                    { "ACLRootId", typeof(Guid) },
                    { "ACLID", typeof(Guid) },
                    { "SessionId", typeof(int) },
                    { "UpdateStatus", typeof(int) },
                    { "UpdateSession", typeof(int) }
                }
            };
        }
        #endregion

        /// <summary>
        /// Adds one row to objectsTable and returns the id it assigned. Callers use that id as the
        /// parent of documents and as the ObjectId of property-value rows.
        /// </summary>
        private int AddObject(TeamsObject teamsObject, string name, string afterName, string objTypeName, int itemId, int segmentId, DataTable objectsTable, int? parentObjectId = null)
        {
            var row = objectsTable.NewRow();

            var currentObjectId = ++_highestObjectId;
            row["ObjectId"] = currentObjectId;
            row["SessionId"] = SessionId;
            // The path column holds the object's own ObjectId as text. The outer path holds
            // afterName, for example a team URL, a user UPN or a document's path in its team.
            row["ObjectPath"] = teamsObject.ObjectId.ToString();
            row["ObjectName"] = name;
            row["OuterObjectPath"] = afterName;
            // The id counter has already moved by the time this lookup runs, so an unregistered
            // type name throws after consuming an id.
            row["ObjectLabelId"] = ObjectTypeIdByName[objTypeName];
            row["OuterObjectName"] = DBNull.Value;
            row["ViewOrder"] = segmentId;
            // Only documents pass a parent, which is their team's object id; for every other
            // object the column is DBNull.
            row["RightViewOrder"] = parentObjectId ?? (object)DBNull.Value;
            row["PathViewOrder"] = DBNull.Value;
            row["LookOut"] = DBNull.Value;
            row["LinkTo"] = itemId;
            row["ObjectTypeId"] = 1;

            objectsTable.Rows.Add(row);
            return currentObjectId;
        }

        /// <summary>
        /// Each property yields one value row, with its value converted by ToString and null passed
        /// through as it is.
        /// </summary>
        private void AddProperties(IEnumerable<StateProperty> properties, int currentObjectId, DataTable valueTable)
        {
            foreach (var prop in properties)
            {
                AddPropValue(prop.InternalName, prop.Value?.ToString(), currentObjectId, valueTable);
            }
        }

        private void AddPropValue(string property, string value, int currentObjectId, DataTable propValueTable)
        {
            var row = propValueTable.NewRow();
            row["ObjectPropertyValueId"] = ++_highestPropertyValueId;
            // Every InternalName reaching here must already be registered through
            // AddObjectProperties, or the indexer throws.
            row["PropertyId"] = ObjectPropertyIdByName[property];
            row["ObjectId"] = currentObjectId;
            row["SessionId"] = SessionId;
            row["Value"] = value;
            row["ObjectPropertyId"] = DBNull.Value;
            propValueTable.Rows.Add(row);
        }

        private void AddMembership(TeamMembership membership, int itemRootId, DataTable membershipTable)
        {
            // Delegates using the role the membership reports through GetRole.
            AddMembership(membership.TeamId, membership.UserId, membership.GetRole(), itemRootId, membershipTable);
        }

        private void AddMembership(Guid teamId, Guid userId, TeamRole role, int itemId, DataTable membershipTable)
        {
            var row = membershipTable.NewRow();

            row["TeamObjectId"] = teamId;
            // Every row built here gets 0 for TeamRootObjectId and 1 for MembershipType; both AAD
            // memberships and SPO ownerships pass through this overload.
            row["TeamRootObjectId"] = 0;
            row["UserObjectId"] = userId;
            row["TeamRoleId"] = (int)role;
            row["MembershipType"] = 1;
            row["LinkTo"] = itemId;
            row["SessionId"] = SessionId;
            membershipTable.Rows.Add(row);
        }

        private void AddAce(Guid aclId, ACLType aclType, DataTable aceTable)
        {
            var row = aceTable.NewRow();
            row["ACLID"] = aclId;
            row["SessionId"] = SessionId;
            row["ACLTypeId"] = (int)aclType;
            // Each ACE row stores its kind only as the enum's integer, with an empty Rights
            // string.
            row["Rights"] = string.Empty;
            aceTable.Rows.Add(row);
        }

        private void AddPrincipalToAce(int principalId, Guid aclId, DataTable principalToAceTable)
        {
            var row = principalToAceTable.NewRow();
            row["PrincipalID"] = principalId;
            row["ACLID"] = aclId;
            row["SessionId"] = SessionId;
            // Inheritance is always written as false.
            row["Inheritance"] = false;
            principalToAceTable.Rows.Add(row);
        }

        private void AddAclToObject(Guid objectId, Guid aclId, Guid aclRootId, DataTable aclToObjTable)
        {
            var row = aclToObjTable.NewRow();
            row["ObjectID"] = objectId;
            row["ACLRootId"] = aclRootId;
            row["ACLID"] = aclId;
            row["SessionId"] = SessionId;
            // Both update columns start at 0 for every link row.
            row["UpdateStatus"] = 0;
            row["UpdateSession"] = 0;
            aclToObjTable.Rows.Add(row);
        }

        /// <summary>
        /// For each team, writes the team object with its original id and email values, then its
        /// documents, then one SharedBy ACE and one Permissions ACE per referenced document, along
        /// with their links. Principals come after all teams. FlushAcls writes all five tables
        /// whenever the ACL tables grow large, and a final flush writes whatever remains.
        /// </summary>
        private void ProcessTeams(SPOSnapshot snapshot, int itemId, int segmentId)
        {
            var objectsTable = _objectTable.Clone();
            var propValueTable = BuildPropertyValueDataTable();
            var aceTable = CreateAceDataTable();
            var principalAceTable = CreatePrincipalToAceTable();
            var aclTable = CreateAclToObjectTable();

            // These maps span the whole snapshot, not one team. rootObjectIds gives a document's
            // numeric object id for principal-to-ACE rows. shareds and permissions keep one ACE id
            // per document for each kind, so later entries reuse it. A document must have come
            // through the document loop before a share or permission names it, or the lookup
            // throws KeyNotFoundException. Adding the same document twice makes Add throw
            // ArgumentException.
            Dictionary<Document, int> rootObjectIds = new Dictionary<Document, int>();
            var shareds = new Dictionary<Document, Guid>();
            var permissions = new Dictionary<Document, Guid>();

            foreach (var team in snapshot.Teams.Values)
            {
                var teamOid = AddObject(team, team.Name, team.Url, "Team", itemId, segmentId, objectsTable);

                AddPropValue(SpoTeam.OriginalIdProperty.Item1, team.OriginalId, teamOid, propValueTable);
                AddPropValue(SpoTeam.EmailProperty.Item1, team.Email, teamOid, propValueTable);

                // Documents
                foreach (var document in team.Documents.Values)
                {
                    var docOid = AddObject(document, document.Name, document.PathInTeam, "Document", itemId, segmentId, objectsTable, teamOid);
                    rootObjectIds.Add(document, docOid);

                    AddPropValue(Document.URLProperty.Item1, document.Url, docOid, propValueTable);
                    // Splits on "; " and drops empty parts, each part becoming its own value row;
                    // "Finance; Legal; " gives two rows, Finance and Legal.
                    foreach (var taxonomy in document.Taxonomies.Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        AddPropValue(Document.TaxonomiesProperty.Item1, taxonomy, docOid, propValueTable);
                    }

                    // Checked after every document, so one team's documents may be spread over
                    // several batches.
                    Flush(ref objectsTable, ref propValueTable);
                }

                Guid aclId;

                foreach (var shared in team.Shareds)
                {
                    // The first share of a document creates its SharedBy ACE and a
                    // principal-to-ACE row holding the document's numeric object id. Later shares
                    // of the same document reuse that ACE id, even when they come from another
                    // team.
                    if (!shareds.TryGetValue(shared.Document, out aclId))
                    {
                        aclId = Guid.NewGuid();
                        AddAce(aclId, ACLType.SharedBy, aceTable);
                        AddPrincipalToAce(rootObjectIds[shared.Document], aclId, principalAceTable);
                        shareds.Add(shared.Document, aclId);
                    }

                    // Each share links the sharing principal's Guid to the ACE with an empty root
                    // id.
                    AddAclToObject(
                        shared.Principal.ObjectId,
                        aclId,
                        Guid.Empty,
                        aclTable);

                    FlushAcls();
                }

                foreach (var permission in team.Permissions)
                {
                    // Each permission is also stored as an object named by its code, with no outer
                    // path.
                    AddObject(permission, permission.Code.ToString(), null, "Permission", itemId, segmentId, objectsTable);
                    Flush(ref objectsTable, ref propValueTable);

                    if (!permissions.TryGetValue(permission.Document, out aclId))
                    {
                        aclId = Guid.NewGuid();
                        AddAce(aclId, ACLType.Permissions, aceTable);
                        AddPrincipalToAce(rootObjectIds[permission.Document], aclId, principalAceTable);
                        permissions.Add(permission.Document, aclId);
                    }

                    // Unlike shares, permission links carry the permission's own ObjectId as their
                    // root id.
                    AddAclToObject(
                        permission.Principal.ObjectId,
                        aclId,
                        permission.ObjectId,
                        aclTable);

                    FlushAcls();
                }
            }

            // Principals are written after all teams, as parentless objects whose outer path is
            // their calculated path.
            foreach (var principal in snapshot.Principals.Values)
            {
                AddObject(principal, principal.Name, principal.CalculatedPath, "Principal", itemId, segmentId, objectsTable);
                Flush(ref objectsTable, ref propValueTable);
            }

            // Writes whatever every table still holds. The locals always point at the current
            // batch, because both FlushAcls and Flush replace them.
            Flush(new[] { objectsTable, propValueTable, aceTable, principalAceTable, aclTable });

            // Local function that captures the method's table variables, so the fresh tables it
            // assigns are the ones the loops go on filling. It fires above 5000 ACE rows, or above
            // 50000 principal-to-ACE plus link rows. It also saves the object and value tables, so
            // the whole pending batch is written together.
            void FlushAcls()
            {
                if (aceTable.Rows.Count > 5000 ||
                    principalAceTable.Rows.Count + aclTable.Rows.Count > 50000)
                {
                    BulkSave(new[] { objectsTable, propValueTable, aceTable, principalAceTable, aclTable });
                    objectsTable = _objectTable.Clone();
                    propValueTable = BuildPropertyValueDataTable();
                    aceTable = CreateAceDataTable();
                    principalAceTable = CreatePrincipalToAceTable();
                    aclTable = CreateAclToObjectTable();
                }
            }
        }

        /// <summary>
        /// Unconditional write used at the end of each pass. BulkSave skips empty tables, then
        /// every table passed here, empty ones included, has its running total logged and reset. If
        /// earlier batches wrote 3000 and 2500 object rows and the last holds 400, it logs 5900 for
        /// Objects.
        /// </summary>
        private void Flush(IEnumerable<DataTable> tables)
        {
            BulkSave(tables);
            foreach (var table in tables)
            {
                var original = _totalammounts.TryGetValue(table.TableName, out var res) ? res : 0;
                Logger.Info($"Was uploaded {original} rows to '{table.TableName}'");
                _totalammounts[table.TableName] = 0;
            }
        }

        /// <summary>
        /// Saves and replaces both tables only once they hold more than 5000 rows together; at
        /// exactly 5000 it waits. The ref parameters hand the caller the new empty tables, because
        /// BulkSave disposes the old ones.
        /// </summary>
        private void Flush(ref DataTable objectsTable, ref DataTable propValueTable)
        {
            if (objectsTable.Rows.Count + propValueTable.Rows.Count > 5000)
            {
                BulkSave(new[] { objectsTable, propValueTable });
                objectsTable = _objectTable.Clone();
                propValueTable = BuildPropertyValueDataTable();
            }
        }

        /// <summary>
        /// Same pattern for memberships, with a threshold of more than 50000 rows.
        /// </summary>
        private void Flush(ref DataTable membershipTable)
        {
            if (membershipTable.Rows.Count > 50000)
            {
                BulkSave(new[] { membershipTable });
                membershipTable = BuildMembershipDataTable();
            }
        }

        /// <summary>
        /// Drops empty tables before the bulk call, adds each remaining table's row count to its
        /// running total, then disposes it. A table must not be filled again after it has been
        /// passed here.
        /// </summary>
        private void BulkSave(IEnumerable<DataTable> tables)
        {
            var lstTables = tables.Where(x => x.Rows.Count > 0).ToList();
            _dbBulkOperator.BulkSave(lstTables);

            foreach (var table in lstTables)
            {
                if (_totalammounts.TryGetValue(table.TableName, out var value))
                {
                    _totalammounts[table.TableName] = value + table.Rows.Count;
                }
                else
                {
                    _totalammounts.Add(table.TableName, table.Rows.Count);
                }
                Logger.Debug($"Bulk save {table.Rows.Count} rows into {table.TableName} table");
                table.Dispose();
            }
        }

        /// <summary>
        /// Each ownership becomes a membership row keyed by the team and principal Guids, with the
        /// default TeamRole value. Rows are written in batches of more than 50000, and a final
        /// flush writes the rest and logs the total.
        /// </summary>
        private void ProcessOwnership(SPOSnapshot snapshot, int itemId)
        {
            var membershipTable = BuildMembershipDataTable();

            foreach (var ownership in snapshot.Ownerships)
            {
                AddMembership(
                    ownership.Team.ObjectId,
                    ownership.Principal.ObjectId,
                    default(TeamRole),
                    itemId,
                    membershipTable);

                Flush(ref membershipTable);
            }

            Flush(new[] { membershipTable });
        }
    }
}
