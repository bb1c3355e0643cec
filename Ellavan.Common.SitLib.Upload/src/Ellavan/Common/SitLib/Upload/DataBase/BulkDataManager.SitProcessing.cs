// The members 163 (Ellavan.Vma.SitProcessing) writes through, which stand only in 162's copy of
// BulkDataManager (kept out of the build): item ids, privileges and roles, nested sets. Copied from
// there onto this class's fields (_operator, _objectPrimaryKeys, _invokeInSessionCreationContext,
// WriteDataToDatabase for 162's dataBaseOperator, indexes, bulkOperationMethod, SendRow).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public partial class BulkDataManager
    {
        private string privilegesTableName = "Privileges";

        private int privilegesMaskLength = 24;

        private List<NestedSetsInfo> nestedSetsList = new List<NestedSetsInfo>();

        private class NestedSetsInfo
        {
            public int itemId;
            public int treeId;
            public int objectId;
            public int leftIndex;
            public int rightIndex;
            public int level;
        }

        /// <summary>
        /// The id of the item in the current session; the same job as GetConfObjectItemId, under the
        /// name 162's callers use.
        /// </summary>
        public int GetItemId(string item)
        {
            return GetConfObjectItemId(item);
        }

        /// <summary>
        /// Fill Privileges values in the table
        /// </summary>
        /// <param name="privilegesNameList">List of privileges</param>
        /// <param name="itemId">item id</param>
        public void FillPrivileges(ICollection<PrivilegeInfo> privilegesNameList, int itemId)
        {
            using (PrivilegesTable table = new PrivilegesTable(privilegesNameList, this))
            {
                _invokeInSessionCreationContext(delegate
                {
                    string tempTableName = table.ExecuteCommand();
                    _operator.AddPrivileges(tempTableName, _objectPrimaryKeys.GetSessionId(), itemId, privilegesTableName);
                });
            }
        }

        /// <summary>
        /// Writes the roles with ids following the item's highest privilege id; returns the first id
        /// and the number of rows written.
        /// </summary>
        public (int, int) FillRoles(List<PrivilegeInfo> roleList, int itemId)
        {
            int lastBitsCount;
            // An empty list returns (0, 0) before the session check, so it is accepted even when
            // no session is initialized.
            if (roleList.Count == 0)
            {
                return (0, 0);
            }
            AssertSessionId();

            DataRow row;
            DataTable roles = CreatePrivilegeTable(false);

            int[] privileges;
            int itemIndex;
            bool isAll;
            int privilege;

            long tableRowsBefore;
            this.TableRows.TryGetValue(roles.TableName, out tableRowsBefore);

            // The word count comes from the first role's bit length and is shared by all roles. A
            // 40-bit mask gives 40 / 32 = 1 full word plus 1 for the 8 remaining bits, so 2 words.
            // A longer mask in a later role would make CopyTo throw.
            int capacity32 = roleList.First().Mask.Length / 32;
            int capacityRemainder = roleList.First().Mask.Length % 32;
            lastBitsCount = capacityRemainder;
            int capacity;
            if (lastBitsCount > 0)
            {
                capacity = 1;
            }
            else
            {
                capacity = 0;
            }

            privileges = new int[capacity32 + capacity];
            // The table only has privilegesMaskLength (24) privilege columns, so a mask needing
            // more words is rejected before any row is built.
            if (privileges.Length > this.privilegesMaskLength)
            {
                throw new Exception(string.Format("Mask length is {0} however {1} allowed", privileges.Length, this.privilegesMaskLength));
            }

            privilege = _operator.GetPrivilegesMaxId(_objectPrimaryKeys.GetSessionId(), itemId, roles.TableName);
            // New ids continue after the highest id already stored for this session and item. The
            // pre-incremented value is returned as the first id of this batch.
            int i = ++privilege;

            foreach (var role in roleList)
            {
                row = roles.NewRow();

                row["PrivilegesID"] = i++;
                row["sessionID"] = _objectPrimaryKeys.GetSessionId();
                row["itemID"] = itemId;
                row["roleType"] = role.PrivilegeType;
                row["Name"] = role.Name;
                role.Mask.CopyTo(privileges, 0);
                isAll = true;

                for (itemIndex = 0; itemIndex < privileges.Length; itemIndex++)
                {
                    row[string.Format("Privileges{0}", itemIndex)] = privileges[itemIndex];
                    // A role counts as "all privileges" when every full 32-bit word is -1 and the
                    // last word has exactly its lastBitsCount low bits set.
                    isAll &= privileges[itemIndex] ==
                             (itemIndex < privileges.Length - 1 || lastBitsCount == 0 ? -1 : (1 << lastBitsCount) - 1);
                }

                if (isAll)
                {
                    // A role with all privileges is marked by writing -1 into the last column
                    // (Privileges23), beyond the words the mask itself uses.
                    row[string.Format("Privileges{0}", this.privilegesMaskLength - 1)] = -1;
                }

                roles.Rows.Add(row);
            }

            WriteDataToDatabase(new[] { roles }, new[] { roles.TableName });

            long newRoles;

            this.TableRows.TryGetValue(roles.TableName, out newRoles);

            // The number of rows added is the difference between the per-table counters before and
            // after the write.
            return (privilege, (int)(newRoles - tableRowsBefore));
        }

        /// <summary>
        /// Creates nested sets for confrep
        /// </summary>
        /// <param name="itemId">The item id</param>
        /// <param name="treeId">The tree id =objectId of security container (SITs only)</param>
        /// <param name="objectId">The id of current object</param>
        /// <param name="leftIndex">Left index</param>
        /// <param name="rightIndex">Right index</param>
        /// <param name="level">The level in tree (start with 0)</param>
        public void WriteNestedSets(int itemId, int treeId, int objectId, int leftIndex, int rightIndex, int level)
        {
            NestedSetsInfo nestedSetsInfo = new NestedSetsInfo
            {
                itemId = itemId,
                objectId = objectId,
                treeId = treeId,
                leftIndex = leftIndex,
                rightIndex = rightIndex,
                level = level
            };

            this.nestedSetsList.Add(nestedSetsInfo);
            FlushIfNeeded();
        }

        /// <summary>
        /// Builds nested sets of all objects of the current session.
        /// </summary>
        public void BuildNestedSets()
        {
            AssertSessionId();
            _invokeInSessionCreationContext(() => _operator.BuildNestedSets(_objectPrimaryKeys.GetSessionId()));
        }

        /// <summary>Writes the queued nested-set rows (after the objects they name) and empties the queue.</summary>
        private void FlushNestedSets()
        {
            if (!nestedSetsList.Any())
            {
                return;
            }
            FlushConfObjects();

            using (DataTable confObjectsNestedSets = CreateNestedSetsTable())
            {
                foreach (NestedSetsInfo o in nestedSetsList)
                {
                    DataRow row = confObjectsNestedSets.NewRow();

                    row["sessionID"] = _objectPrimaryKeys.GetSessionId();
                    row["itemID"] = o.itemId;
                    row["treeID"] = o.treeId;
                    row["objID"] = o.objectId;
                    row["leftIndex"] = o.leftIndex;
                    row["rightIndex"] = o.rightIndex;
                    row["levelID"] = o.level;

                    confObjectsNestedSets.Rows.Add(row);
                }

                WriteDataToDatabase(new[] { confObjectsNestedSets }, new[] { confObjectsNestedSets.TableName });
            }
            nestedSetsList.Clear();
        }

        private static DataTable CreateNestedSetsTable()
        {
            return new DataTable("confObjectNestedSets")
            {
                CaseSensitive = true,
                Locale = CultureInfo.InvariantCulture,
                Columns =
                    {
                        { "confObjectNestedSetsID", typeof(Int32) },
                        { "sessionID", typeof(Int32) },
                        { "itemID", typeof(Int32) },
                        { "treeID", typeof(Int32) },
                        { "objID", typeof(Int32) },
                        { "leftIndex", typeof(Int32) },
                        { "rightIndex", typeof(Int32) },
                        { "levelID", typeof(Int32) }
                    }
            };
        }

        private DataTable CreatePrivilegeTable(bool temporaryTable)
        {
            DataTable privileges = temporaryTable ? new DataTable() : new DataTable(this.privilegesTableName);

            privileges.CaseSensitive = true;
            privileges.Locale = CultureInfo.InvariantCulture;

            privileges.Columns.Add("PrivilegesID", typeof(Int32));
            // The temporary table has no session or item columns, because those are passed
            // separately to AddPrivileges.
            if (!temporaryTable)
            {
                privileges.Columns.Add("sessionID", typeof(Int32));
                privileges.Columns.Add("itemID", typeof(Int32));
            }

            privileges.Columns.Add("roleType", typeof(Int32));
            privileges.Columns.Add("Name", typeof(string));

            for (int i = 0; i < this.privilegesMaskLength; i++)
            {
                privileges.Columns.Add(new DataColumn(string.Format("Privileges{0}", i), typeof(Int32)) { DefaultValue = 0 });
            }

            return privileges;
        }

        /// <summary>
        ///     Temporary table with privileges (162's PrivilegesTableHolder).
        /// </summary>
        private sealed class PrivilegesTable : TableBuilder
        {
            private ICollection<PrivilegeInfo> privileges;
            private int[] mask;

            public PrivilegesTable(ICollection<PrivilegeInfo> privileges, BulkDataManager owner)
                : base(owner)
            {
                this.privileges = privileges;
                // The mask size is taken from the first entry, so an empty collection makes First
                // throw.
                int maskLength = privileges.First().Mask.Length;
                this.mask = new int[maskLength / 32 + (maskLength % 32 > 0 ? 1 : 0)];
            }

            public override string ExecuteCommand()
            {
                owner.AssertSessionId();
                table = owner.CreatePrivilegeTable(true);

                int id = 0;
                foreach (PrivilegeInfo privilege in this.privileges)
                {
                    DataRow row = table.NewRow();
                    row["PrivilegesID"] = id++;
                    row["roleType"] = privilege.PrivilegeType;
                    row["Name"] = privilege.Name;
                    privilege.Mask.CopyTo(this.mask, 0);

                    for (int i = 0; i < this.mask.Length; i++)
                    {
                        row[string.Format("Privileges{0}", i)] = this.mask[i];
                    }

                    table.Rows.Add(row);
                }

                SetTableName(owner.GetZeroSessionGuid());
                owner._operator.CreateTablePrivileges(GetTableName());
                tableFilled = true;
                table.TableName = GetTableName();
                owner.WriteDataToDatabase(new DataTable[] { table }, new string[] { GetTableName() });
                return GetTableName();
            }
        }
    }
}
