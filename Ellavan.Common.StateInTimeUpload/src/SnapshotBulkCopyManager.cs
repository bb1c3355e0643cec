/*
 * Buffers snapshot objects, their property values, referenced principals, security descriptors,
 * ACE entries, group memberships and flattened hierarchical data as rows in in-memory DataTables,
 * then writes them all to the database in one bulk save. Callers first run
 * InitializeDatabaseStoringSession to build the tables and load the object type and property
 * lookups. The first Append then creates the database session and loads the current maximum ids,
 * and object and property-value ids are assigned locally by incrementing those seeds. Item, object
 * type, property and permission ids are cached in dictionaries and inserted into the database on a
 * miss, so the connection is used during Append and not only at Commit. Security descriptors,
 * permission collections and principal-group pairs are deduplicated through dictionaries that
 * survive Commit. Commit sends every table and then empties their rows, keeping the schemas and
 * caches.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Derives from ConfRepGeneralWorkflow and overrides its DatabaseOperator property and both
    /// SaveSnapshotToDatabase overloads.
    /// </summary>
    public class SnapshotBulkCopyManager : ConfRepGeneralWorkflow
    {
        /// <summary>
        /// Last object id handed out. It is -1 until the first Append loads the database maximum;
        /// AssignIdToObject pre-increments it, so a loaded value of 41 gives the first new object
        /// 42.
        /// </summary>
        private int confRepObjectsIdSeed = -1;
        /// <summary>
        /// Last property-value row id. It is loaded alongside the object seed and pre-incremented
        /// for each value row written.
        /// </summary>
        private int confRepObjectsPropertiesIdSeed = -1;
        /// <summary>
        /// -1 means no database session exists yet. Append uses that to trigger session creation,
        /// and InitializeDatabaseStoringSession sets it back so the next Append opens a new
        /// session.
        /// </summary>
        private int sessionId = -1;
        /// <summary>
        /// Passed to AddSessionReturnId and set only by InitializeDatabaseStoringSession.
        /// </summary>
        private int productId;
        /// <summary>
        /// Item id of the latest hierarchical Append, stamped onto every row that call produces.
        /// </summary>
        private int hierarchicalSessionItemId = -1;
        /// <summary>
        /// Starts at -1 and grows by one per hierarchical Append. InitializeDatabaseStoringSession
        /// does not reset it.
        /// </summary>
        private int hierarchicalDataIdSeed = -1;
        private Guid _managedObjectId;
        private DatabaseOperator databaseOperator;
        private IImpersonator impersonator;
        /// <summary>
        /// Maps an item name to its database item id. Names that differ only in letter case share
        /// one id; the map is cleared per storing session.
        /// </summary>
        private Dictionary<string, int> confRepItems = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private DataTable confRepObjectsDataTable;
        private DataTable confRepObjectPropertiesDataTable;
        /// <summary>
        /// These tables, like the two above, are created by InitializeDataTables and stay null
        /// until it runs. ClearDataInBulkSaveStore dereferences all of them.
        /// </summary>
        private DataTable Security_Objects_Acl_Id_DataTable;
        private DataTable Security_Descriptors_DataTable;
        private DataTable Security_AceEntries_DataTable;
        private DataTable Security_DataTable;
        private DataTable Security_Principals_Members_DataTable;
        private DataTable ConfRepObjects_ReferencedPropertyValues_DataTable;
        private DataTable Security_Objects_Data_DataTable;
        /// <summary>
        /// Maps an object type name to its id, using the default case-sensitive string comparer,
        /// unlike confRepItems.
        /// </summary>
        private Dictionary<string, int> objectTypes;
        /// <summary>
        /// Maps an original property name to its database row. GetObjectTypes fills it, and both
        /// GetPropertyValueId overloads extend it on a miss.
        /// </summary>
        private Dictionary<string, ConfObjectPopertyRow> objectProperties;
        private NodeFlattener dataSplitter = new NodeFlattener(1);
        /// <summary>
        /// Maps a descriptor plus object type to the ACL id first assigned to it. Only Refresh
        /// replaces it, so repeats are detected across Commit calls and storing sessions.
        /// </summary>
        private StrongTypedSecurityDescriptorDictionary<Guid> securityDescriptors = new StrongTypedSecurityDescriptorDictionary<Guid>();
        /// <summary>
        /// Maps a permission collection to its generated ACE-entries id. It is never cleared, so a
        /// collection equal to one seen earlier in this manager's lifetime writes no new ACE rows.
        /// </summary>
        private Dictionary<IConfRepPermissionCollection, Guid> aceDictionary = new Dictionary<IConfRepPermissionCollection, Guid>();
        /// <summary>
        /// Maps an object GUID and permission type to the id returned by AddSecurityPermission. It
        /// is never cleared.
        /// </summary>
        private Dictionary<PermissionPropertyType, int> permissionGuidCache = new Dictionary<PermissionPropertyType, int>();
        /// <summary>
        /// Maps a principal GUID to the group GUIDs already written as membership rows for it. It
        /// is never cleared.
        /// </summary>
        private VisitedGroupMap securityPrincipalExclusiveGroupMemberships = new VisitedGroupMap();

        /// <summary>
        /// Nothing here calls OpenConnection; the connection is opened later, on demand.
        /// </summary>
        public SnapshotBulkCopyManager(string ConnectionString, string ManagedObject, Guid managedObjectId, IImpersonator impersonator)
            : base(ManagedObject, managedObjectId)
        {
            this.databaseOperator = DatabaseToolsFactory.GetDatabaseOperator(SQLProvider.sProvider, ConnectionString, new ConnectionTimeoutSettings());
            this.impersonator = impersonator;
            this._managedObjectId = managedObjectId;
        }

        /// <summary>
        /// Every access checks the connection and opens it if needed before handing out the
        /// operator.
        /// </summary>
        public override DatabaseOperator DatabaseOperator
        {
            get
            {
                this.OpenConnection();

                return this.databaseOperator;
            }
        }

        /// <summary>
        /// Opens only when ConnectionOpened reports false, so repeated calls cost one check. The
        /// open itself runs through ImpersonatorInvoker with the supplied impersonator; later
        /// operations on the connection are called directly.
        /// </summary>
        protected void OpenConnection()
        {
            if (!databaseOperator.ConnectionOpened)
            {
                ImpersonatorInvoker.Impersonate(new Action(databaseOperator.OpenConnection), impersonator);
            }
        }

        /// <summary>
        /// Begins the general bulk operation on the operator; pair it with CompleteBulkOperation.
        /// </summary>
        public void PrepareBulkOperation()
        {
            this.OpenConnection();
            this.databaseOperator.InitBulkOperation();
        }

        /// <summary>
        /// Begins the general bulk operation first and then the permissions one.
        /// </summary>
        public void PreparePermissionBulkOperation()
        {
            this.OpenConnection();
            this.databaseOperator.InitBulkOperation();
            this.databaseOperator.InitPermissionsBulkOperation();
        }

        /// <summary>
        /// Ends the operation begun by PrepareBulkOperation. Nothing here calls Commit, so buffered
        /// rows must be committed separately.
        /// </summary>
        public void CompleteBulkOperation()
        {
            this.OpenConnection();
            this.databaseOperator.EndBulkOperation();
        }

        /// <summary>
        /// Ends the general bulk operation before the permissions one, in the same order
        /// PreparePermissionBulkOperation started them.
        /// </summary>
        public void CompletePermissionBulkOperation()
        {
            this.OpenConnection();
            this.databaseOperator.EndBulkOperation();
            this.databaseOperator.EndPermissionsBulkOperation();
        }

        /// <summary>
        /// Append ConfRepObject to Bulk operation
        /// </summary>
        /// <param name="obj"></param>
        public void Append(IConfRepObject obj)
        {
            this.OpenConnection();

            // The first object after InitializeDatabaseStoringSession creates the session from
            // this object's Session and loads both id seeds. The seeds are queried with sessionId,
            // so they must be loaded after it is set.
            if (this.sessionId == -1)
            {
                var session = obj.Session;
                this.sessionId = this.databaseOperator.AddSessionReturnId(session, this.sManagedObject, this.productId, this._managedObjectId);
                GetObjectsMaxIds();
                GetPropertyValuesMaxIds();
            }

            // GetItemId may insert the item, and that insert uses sessionId, so it must come after
            // session creation.
            var item = obj.Item;
            var itemId = this.GetItemId(item);

            // Order matters: AssignIdToObject advances confRepObjectsIdSeed, and
            // Add_ConfRep_ObjectProperties_DataRow reads that seed as the owning object id rather
            // than obj.ObjectId.
            AssignIdToObject(obj);
            Add_ConfRep_Objects_DataRow(obj, this.sessionId, itemId);
            Add_ConfRep_ObjectProperties_DataRow(obj.PropertyValues);
            Add_ConfObject_ReferencedPropertyValues_DataRow(obj, this.sessionId, itemId);
        }

        public void Append(HierarchicalData data)
        {
            this.OpenConnection();

            // The hierarchical path creates the session and loads the max-id seeds, so objects
            // appended later in the same session continue from the current database maxima.
            if (this.sessionId == -1)
            {
                var session = data.Session;
                this.sessionId = this.databaseOperator.AddSessionReturnId(session, this.sManagedObject, this.productId, this._managedObjectId);
                GetObjectsMaxIds();
                GetPropertyValuesMaxIds();
            }

            // Each call replaces the item id used for this call's rows.
            this.hierarchicalSessionItemId = this.GetItemId(data.Item);

            Save_HierarchicalDataset_To_BulkOperation(data);
        }

        /// <summary>
        /// Append ConfRepSecurityObject to Bulk operation
        /// </summary>
        /// <param name="obj"></param>
        public void Append(IConfRepSecurityObject obj)
        {
            // The security object is first written as a plain object, which assigns the ObjectId
            // and session id that the ACL rows below reference.
            this.Append((IConfRepObject)obj);

            // Objects without a descriptor get no ACL, ACE, security or membership rows.
            if (obj.SecurityDescriptor != null)
            {
                Add_Security_Objects_Acl_Id_To_ConfRepSecurityObject(obj);
            }
        }

        /// <summary>
        /// Commit bulk opperation
        /// </summary>
        public void Commit()
        {
            // The rows are sent in the order of the tables in this array, and each table is paired
            // with the name at the same index, so the two arrays must stay aligned.
            Trace.TraceInformation("Inserting {0} objects to server", new object[] { confRepObjectsDataTable.Rows.Count });
            var tables = new DataTable[]
            {
                confRepObjectsDataTable,
                confRepObjectPropertiesDataTable,
                Security_Descriptors_DataTable,
                Security_Objects_Acl_Id_DataTable,
                Security_AceEntries_DataTable,
                Security_DataTable,
                Security_Principals_Members_DataTable,
                ConfRepObjects_ReferencedPropertyValues_DataTable,
                Security_Objects_Data_DataTable
            }.ToArray();
            var tableNames = new string[]
            {
                "CONF_REP_OBJECTS",
                "CONF_REP_OBJECT_PROPERTY_VALUES",
                "SECURITY_DESCRIPTORS",
                "SECURITY_OBJECTS_ACL_ID",
                "SECURITY_PRINCIPALS_ACL_ENTRIES",
                "[SECURITY]",
                "SECURITY_PRINCIPALS_NesteD_EntrieS",
                "CONF_REP_OBJECTS_REFERENCED_PROPERTY_VALUES",
                "HIERARCHICAL_OBJECTS_DATA",
            }.ToArray();
            // If BulkSave throws, the clearing below is skipped and the rows stay buffered.
            this.DatabaseOperator.BulkSave(tables, tableNames);
            // Only rows are dropped. The tables, seeds, session and caches stay, so further
            // Appends continue the same session with increasing ids.
            this.ClearDataInBulkSaveStore();
            // Forces a garbage collection after the row data has been released.
            GC.Collect();
        }

        #region IDisposable Members        
        /// <summary>
        /// Closes the connection only; rows still buffered are not committed.
        /// </summary>
        public void Dispose()
        {
            this.databaseOperator.CloseConnection();
        }
        #endregion IDisposable Members

        #region Bulk Copy

        /// <summary>
        /// Appends each object, checks for cancellation after each one, then commits once. A
        /// cancellation throws before Commit and leaves the appended rows buffered; the session and
        /// items already inserted into the database are not undone here.
        /// </summary>
        public override void SaveSnapshotToDatabase(List<IConfRepSecurityObject> ObjectsList, ICancellationToken cancellationToken = null)
        {
            foreach (IConfRepSecurityObject securityObject in ObjectsList)
            {
                this.Append(securityObject);

                if (cancellationToken != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            this.Commit();
        }

        /// <summary>
        /// Same flow as the security overload, but it writes no ACL, ACE or membership rows.
        /// </summary>
        public override void SaveSnapshotToDatabase(List<IConfRepObject> ObjectsList, ICancellationToken cancellationToken = null)
        {
            foreach (IConfRepObject confRepObject in ObjectsList)
            {
                this.Append(confRepObject);

                if (cancellationToken != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            this.Commit();
        }

        /// <summary>
        /// Looks the name up first. On a miss it inserts the item for the current session and
        /// caches the new id, so "Item" and "ITEM" both map to whichever was registered first.
        /// </summary>
        private int GetItemId(IConfRepItem item)
        {
            int id;
            if (!confRepItems.TryGetValue(item.Name, out id))
            {
                id = this.databaseOperator.AddItem(item.Name, sessionId);
                confRepItems.Add(item.Name, id);
            }

            return id;
        }

        #region Common bulk operations
        /// <summary>
        /// Must run before any Append, because it builds the DataTables and loads the type and
        /// property lookups. It resets both seeds and sessionId so the next Append starts a new
        /// session, and it clears cached item ids. The descriptor, permission and membership caches
        /// and hierarchicalDataIdSeed are left as they are.
        /// </summary>
        public void InitializeDatabaseStoringSession(int productId)
        {
            confRepObjectsIdSeed = -1;
            confRepObjectsPropertiesIdSeed = -1;
            sessionId = -1;

            this.productId = productId;

            confRepItems.Clear();
            InitializeDataTables();
            GetObjectTypes();
        }

        /// <summary>
        /// The row writers below fill these columns by name, so a renamed column has to be changed
        /// in both places.
        /// </summary>
        private void InitializeConfRep_Objects_DataTable()
        {
            confRepObjectsDataTable = new DataTable("CONF_REP_OBJECTS") { CaseSensitive = true };
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("S_SESSION_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_TYPE_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_GUID", typeof(string));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_NAME", typeof(string));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_PATH", typeof(string));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_SID", typeof(string));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_SIZE", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_CONTAINER_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_DISPLAY_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_OBJECT_OWNER_ID", typeof(Int32));
            confRepObjectsDataTable.Columns.Add("OO_CONF_REP_ITEM_ID", typeof(Int32));
        }

        /// <summary>
        /// OPVO_PROPERTY_KEY_ID holds 0 for a single value and 1-based positions for the elements
        /// of a multi-value list.
        /// </summary>
        private void InitializeConfRep_ObjectProperties_DataTable()
        {
            confRepObjectPropertiesDataTable = new DataTable("CONF_REP_OBJECT_PROPERTY_VALUES") { CaseSensitive = true };
            confRepObjectPropertiesDataTable.Columns.Add("OPVO_PROPERTY_ID", typeof(Int32));
            confRepObjectPropertiesDataTable.Columns.Add("OO_OBJECT_PROPERTY_ID", typeof(Int32));
            confRepObjectPropertiesDataTable.Columns.Add("OO_OBJECT_ID", typeof(Int32));
            confRepObjectPropertiesDataTable.Columns.Add("S_SESSION_ID", typeof(Int32));
            confRepObjectPropertiesDataTable.Columns.Add("OPVO_PROPERTY_VALUE", typeof(string));
            confRepObjectPropertiesDataTable.Columns.Add("OPVO_PROPERTY_KEY_ID", typeof(Int32));
        }

        /// <summary>
        /// Creates fresh tables on every call, so rows still buffered from a cancelled save are
        /// discarded along with the old tables.
        /// </summary>
        private void InitializeDataTables()
        {
            InitializeConfRep_Objects_DataTable();
            InitializeConfRep_ObjectProperties_DataTable();
            Security_Objects_Acl_Id_DataTable = new DataTable("SECURITY_OBJECTS_ACL_ID") { CaseSensitive = true };
            Security_Objects_Acl_Id_DataTable.Columns.Add("OO_OBJECT_ID", typeof(Int32));
            Security_Objects_Acl_Id_DataTable.Columns.Add("OO_ACL_ID", typeof(Guid));
            Security_Objects_Acl_Id_DataTable.Columns.Add("S_SESSION_ID", typeof(Int32));
            Security_Objects_Acl_Id_DataTable.Columns.Add("OO_ACL_ID_ASSIGNED", typeof(bool));

            Security_Descriptors_DataTable = new DataTable("SECURITY_DESCRIPTORS") { CaseSensitive = true };
            Security_Descriptors_DataTable.Columns.Add("OO_ACL_ID", typeof(Guid));
            Security_Descriptors_DataTable.Columns.Add("S_SESSION_ID", typeof(Int32));
            Security_Descriptors_DataTable.Columns.Add("OO_ACL_POSITION_NR", typeof(Int32));
            Security_Descriptors_DataTable.Columns.Add("OO_ACL_SDDL", typeof(string));

            Security_AceEntries_DataTable = new DataTable("SECURITY_PRINCIPALS_ACL_ENTRIES") { CaseSensitive = true };
            Security_AceEntries_DataTable.Columns.Add("OO_ACL_ENTRY_ID", typeof(Int32));
            Security_AceEntries_DataTable.Columns.Add("OO_ACL_ENTRIES_ID", typeof(Guid));
            Security_AceEntries_DataTable.Columns.Add("OO_OBJECT_PROPERTY_ID", typeof(Int32));
            Security_AceEntries_DataTable.Columns.Add("OO_ACL_ENTRY_ACCESSMASK", typeof(Int32));
            Security_AceEntries_DataTable.Columns.Add("OO_ACL_ENTRY_DENYMASK", typeof(Int32));
            Security_AceEntries_DataTable.Columns.Add("S_SESSION_ID", typeof(Int32));

            Security_Principals_Members_DataTable = new DataTable("SECURITY_PRINCIPALS_NesteD_EntrieS") { CaseSensitive = true };
            Security_Principals_Members_DataTable.Columns.Add("ROW_ID", typeof(Int32));
            Security_Principals_Members_DataTable.Columns.Add("NES_PRINCIPAL_ID", typeof(Guid));
            Security_Principals_Members_DataTable.Columns.Add("NES_NESTED_PRINCIPAL_ID", typeof(Guid));
            Security_Principals_Members_DataTable.Columns.Add("S_SESSION_ID", typeof(Int32));

            // The table name includes the square brackets and matches the name Commit passes for
            // this table.
            Security_DataTable = new DataTable("[SECURITY]") { CaseSensitive = true };
            Security_DataTable.Columns.Add("NES_PRINCIPAL_ID", typeof(Guid));
            Security_DataTable.Columns.Add("OO_ACL_ENTRIES_ID", typeof(Guid));
            Security_DataTable.Columns.Add("OO_ACL_ID", typeof(Guid));
            Security_DataTable.Columns.Add("S_SESSION_ID", typeof(Int32));
            Security_DataTable.Columns.Add("OO_ACL_TYPE", typeof(Int32));

            ConfRepObjects_ReferencedPropertyValues_DataTable = new DataTable("CONF_REP_OBJECTS_REFERENCED_PROPERTY_VALUES") { CaseSensitive = true };
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("ROW_ID", typeof(Int32));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("COOR_OBJECT_ID", typeof(Guid));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("OO_PRINCIPAL_OBJECT_TYPE_ID", typeof(Int32));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("COOR_PRINCIPAL_ID", typeof(Guid));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("OO_PROPERTY_INDEX", typeof(Int32));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("COOR_PRIMARYGROUP_FLAG", typeof(Int32));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("OO_CONF_REP_ITEM_ID", typeof(Int32));
            ConfRepObjects_ReferencedPropertyValues_DataTable.Columns.Add("S_SESSION_ID", typeof(Int64));

            // The only table created with CaseSensitive set to false.
            Security_Objects_Data_DataTable = new DataTable("HIERARCHICAL_OBJECTS_DATA") { CaseSensitive = false };
            Security_Objects_Data_DataTable.Columns.Add("ROW_ID", typeof(Int64));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_PARENT_OBJECT_ID", typeof(Int64));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_OBJECT_GUID", typeof(Guid));
            Security_Objects_Data_DataTable.Columns.Add("OO_OBJECT_PROPERTY_ID", typeof(Int32));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_OBJECT_TYPE_ID", typeof(Int32));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_CHILD_OBJECT_ID", typeof(Int64));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_CHILD_OBJECT_LEN", typeof(Int64));
            Security_Objects_Data_DataTable.Columns.Add("CHNO_VALUE_INDEX", typeof(Int64));
            Security_Objects_Data_DataTable.Columns.Add("OO_CONF_REP_ITEM_ID", typeof(int));
            Security_Objects_Data_DataTable.Columns.Add("S_SESSION_ID", typeof(Int64));
        }

        /// <summary>
        /// Loads the starting point for object ids from the operator, queried with the new
        /// sessionId.
        /// </summary>
        private void GetObjectsMaxIds()
        {
            this.OpenConnection();

            this.confRepObjectsIdSeed = databaseOperator.GetObjectsMaxIds(this.sessionId);
        }

        private void GetPropertyValuesMaxIds()
        {
            this.OpenConnection();

            this.confRepObjectsPropertiesIdSeed = this.databaseOperator.GetPropertyValuesMaxIds(this.sessionId);
        }

        /// <summary>
        /// Reads column 1 as the name and column 0 as the id, and the first row wins when names
        /// repeat. A null result leaves the dictionary empty, so every type is then inserted on
        /// first use.
        /// </summary>
        private void GetObjectTypes()
        {
            this.OpenConnection();
            this.objectTypes = new Dictionary<string, int>();

            var dTable = databaseOperator.ReadConfObjectTypes();
            if (dTable != null)
            {
                foreach (DataRow dr in dTable.Rows)
                {
                    if (!this.objectTypes.ContainsKey(dr[1].ToString()))
                    {
                        this.objectTypes[dr[1].ToString()] = Convert.ToInt32(dr[0]);
                    }
                }
            }

            // Property rows use column 0 as the id, column 1 as the key and original name, and
            // column 2 as the third constructor argument. Again the first duplicate wins.
            this.objectProperties = new Dictionary<string, ConfObjectPopertyRow>();
            var dTable2 = databaseOperator.ReadConfObjectProperties();
            if (dTable2 != null)
            {
                foreach (DataRow dr in dTable2.Rows)
                {
                    if (!this.objectProperties.ContainsKey(dr[1].ToString()))
                    {
                        int vId = Convert.ToInt32(dr[0].ToString());
                        this.objectProperties.Add(dr[1].ToString(), new ConfObjectPopertyRow(vId, dr[1].ToString(), dr[2].ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Pre-increments, so with the seed at 41 this object gets 42. It also stamps the session
        /// id onto the object's Session, which Add_Security_DecriptorTable_DataRow later reads
        /// back.
        /// </summary>
        private void AssignIdToObject(IConfRepObject obj)
        {
            this.confRepObjectsIdSeed++;
            obj.ObjectId = this.confRepObjectsIdSeed;
            obj.Session.SessionId = this.sessionId;
        }

        /// <summary>
        /// Only the first object carrying a given descriptor writes descriptor, ACE, security and
        /// membership rows. Later objects with an equal descriptor get the shared ACL id and their
        /// own ACL-id row.
        /// </summary>
        private void Add_Security_Objects_Acl_Id_To_ConfRepSecurityObject(IConfRepSecurityObject obj)
        {
            var isNewAclId = this.AddSecurityDescriptorAndAclIdToObject(obj);

            if (isNewAclId)
            {
                this.AddSecurityDescriptor(obj);
            }

            // Written for every object, whether or not its descriptor is new, linking the object
            // id to its ACL id.
            this.Add_Security_Objects_Acl_Id_DataRow(obj);

            if (!isNewAclId)
            {
                return;
            }

            foreach (var securityEntry in obj.Security.SecurityEntries)
            {
                // Group principals have their transitive non-group members recorded. This runs for
                // each entry, and duplicate pairs are filtered in
                // AddSecurityPrincipalMembers(SecurityPrincipal, Group).
                var group = securityEntry.SecurityPrincipal as Group;
                if (group != null)
                {
                    this.AddSecurityPrincipalMembers(group);
                }
                
                // ACE rows are written only the first time an equal permission collection is seen.
                // The collection's Id is set either way, so the security row below still points to
                // the shared id.
                if (this.AddPermissionsAndId(securityEntry.Permissions))
                {
                    foreach (var permission in securityEntry.Permissions)
                    {
                        if (permission.ObjectGuid != Guid.Empty)
                        {
                            // Registering must come first, because
                            // AddPropertyIdByObjectGuidAndPermissionType reads the cache with the
                            // indexer and would throw KeyNotFoundException for an unregistered
                            // GUID and type pair.
                            this.AddSecurityPermission(permission);
                        }

                        this.AddPropertyIdByObjectGuidAndPermissionType(permission);
                        this.Add_Security_Descriptors_AceEntries_DataRow(permission, securityEntry.Permissions.Id);
                    }
                }

                // Writes one security row per entry, linking the principal, the ACE-entries id and
                // the ACL id.
                this.Add_Security_DecriptorTable_DataRow(obj, securityEntry);
            }
        }

        /// <summary>
        /// Add SecurityDescriptor and acl id to ConfRepSecurityObject
        /// </summary>
        /// <param name="obj"></param>
        private bool AddSecurityDescriptorAndAclIdToObject(IConfRepSecurityObject obj)
        {
            // A null descriptor is reported as new.
            if (obj.SecurityDescriptor == null)
            {
                return true;
            }

            bool isDuplicatedAclId = false;
            // The key combines descriptor and object type; matching uses the equality that
            // StrongTypedSecurityDescriptor and its dictionary define.
            var sd = new StrongTypedSecurityDescriptor(obj.SecurityDescriptor, obj.ObjectType);

            Guid aclId;
            if (!this.securityDescriptors.TryGetValue(sd, out aclId))
            {
                aclId = System.Guid.NewGuid();
                this.securityDescriptors.Add(sd, aclId);
            }
            else
            {
                isDuplicatedAclId = true;
            }


            // The returned flag is true when a new ACL id was generated.
            obj.Security.AclId = aclId;
            return !isDuplicatedAclId;
        }

        /// <summary>
        /// Hierarchical influence
        /// </summary>
        /// <param name="data"></param>
        private void Save_HierarchicalDataset_To_BulkOperation(HierarchicalData data)
        {
            // The seed advances once per call, and every element of this call receives that value
            // as its Id, which ExtractHierarchicalDataToDataTable writes as CHNO_PARENT_OBJECT_ID.
            // With the seed at -1, the first call uses 0.
            IEnumerable<HierarchyItem> hierarshicalData = this.dataSplitter.Flatten(data.Data);
            this.hierarchicalDataIdSeed++;
            foreach (var el in hierarshicalData)
            {
                el.Id = this.hierarchicalDataIdSeed;
                el.SessionId = this.sessionId;
                el.DefSessionid = this.hierarchicalSessionItemId;
                // The root property id is looked up for each element, or inserted with an empty
                // second name; after the first lookup it comes from the cache.
                el.RootType = this.GetPropertyValueId(data.Property);
                ExtractHierarchicalDataToDataTable(el);
            }
        }

        private void ExtractHierarchicalDataToDataTable(HierarchyItem data)
        {
            // Writes one row per child, so an element with no children contributes nothing. Each
            // row repeats the parent's GUID, type and root property alongside the child's id,
            // length and order.
            foreach (var item in data.Childs)
            {
                DataRow dataRow = this.Security_Objects_Data_DataTable.NewRow();
                dataRow["CHNO_PARENT_OBJECT_ID"] = data.Id;
                dataRow["CHNO_OBJECT_GUID"] = data.ObjectGuid;
                dataRow["OO_OBJECT_PROPERTY_ID"] = data.RootType;
                // A null or empty type gives 0 instead of inserting a new type.
                dataRow["CHNO_OBJECT_TYPE_ID"] = !String.IsNullOrEmpty(data.ObjectType) ? this.GetObjectTypeId(data.ObjectType) : 0;
                dataRow["CHNO_CHILD_OBJECT_ID"] = item.Id;
                dataRow["CHNO_CHILD_OBJECT_LEN"] = item.ValueLength;
                dataRow["CHNO_VALUE_INDEX"] = item.ValueOrder;
                dataRow["OO_CONF_REP_ITEM_ID"] = data.DefSessionid;
                dataRow["S_SESSION_ID"] = data.SessionId;
                this.Security_Objects_Data_DataTable.Rows.Add(dataRow);
            }
        }
        #endregion Common bulk operations

        #region Bulk operations for one concrete object type e.g ConfRepObject

        /// <summary>
        /// This path always writes the four DBNull columns empty.
        /// </summary>
        private void Add_ConfRep_Objects_DataRow(IConfRepObject obj, int sessionId, int itemId)
        {
            DataRow dataRow = this.confRepObjectsDataTable.NewRow();
            dataRow["OO_OBJECT_ID"] = obj.ObjectId;
            dataRow["S_SESSION_ID"] = sessionId;
            dataRow["OO_OBJECT_GUID"] = obj.ObjectGUID;
            dataRow["OO_OBJECT_NAME"] = obj.ObjectName;
            dataRow["OO_OBJECT_PATH"] = obj.ObjectPath;
            // Inserts a new object type on the spot if the name is unknown.
            dataRow["OO_OBJECT_TYPE_ID"] = this.GetObjectTypeId(obj.ObjectType);
            dataRow["OO_OBJECT_SID"] = obj.ObjectSid;
            dataRow["OO_OBJECT_SIZE"] = DBNull.Value;
            dataRow["OO_OBJECT_CONTAINER_ID"] = DBNull.Value;
            dataRow["OO_OBJECT_DISPLAY_ID"] = DBNull.Value;
            dataRow["OO_OBJECT_OWNER_ID"] = DBNull.Value;
            dataRow["OO_CONF_REP_ITEM_ID"] = itemId;
            this.confRepObjectsDataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Each value gets its own row and a new property-row id. With the seed at 100, a
        /// multi-valued "a;b;c" gives rows 101, 102 and 103 with key ids 1, 2 and 3, while a single
        /// value gives one row with key id 0. A multi-valued property with one element also gets
        /// key 0, because only the count is checked.
        /// </summary>
        private void Add_ConfRep_ObjectProperties_DataRow(IEnumerable<IConfRepPropertyValue> repPropertyValues)
        {
            foreach (var rep in repPropertyValues)
            {
                var values = this.GetPropertyValues(rep);
                int propertyKeyId = 0;
                int propertyValueId = GetPropertyValueId(rep);

                DataRow dataRow;
                foreach (var value in values)
                {
                    dataRow = this.confRepObjectPropertiesDataTable.NewRow();

                    dataRow["OPVO_PROPERTY_ID"] = ++this.confRepObjectsPropertiesIdSeed;
                    dataRow["OO_OBJECT_PROPERTY_ID"] = propertyValueId;
                    // Uses the seed rather than the object, relying on AssignIdToObject having
                    // just run for this same object.
                    dataRow["OO_OBJECT_ID"] = this.confRepObjectsIdSeed;
                    dataRow["S_SESSION_ID"] = sessionId;
                    dataRow["OPVO_PROPERTY_VALUE"] = value;
                    if (values.Count == 1)
                    {
                        dataRow["OPVO_PROPERTY_KEY_ID"] = 0;
                    }
                    else
                    {
                        dataRow["OPVO_PROPERTY_KEY_ID"] = ++propertyKeyId;
                    }

                    this.confRepObjectPropertiesDataTable.Rows.Add(dataRow);
                }
            }
        }

        /// <summary>
        /// Writes one row per added principal of each referenced property value. Values with no
        /// added principals are skipped before the object GUID is parsed.
        /// </summary>
        private void Add_ConfObject_ReferencedPropertyValues_DataRow(IConfRepObject data, long sessionId, long itemId)
        {
            foreach (var pValue in data.ReferencedPropertyValues)
            {
                if (!pValue.AddedPrincipals.Any())
                {
                    continue;
                }

                // The Guid constructor throws FormatException when the object's GUID string is not
                // in a GUID format; this happens once per referenced value that has principals.
                var objectId = new Guid(data.ObjectGUID);

                foreach (var groupMember in pValue.AddedPrincipals)
                {
                    var dataRow = this.ConfRepObjects_ReferencedPropertyValues_DataTable.NewRow();
                    dataRow["COOR_OBJECT_ID"] = objectId;
                    dataRow["OO_PRINCIPAL_OBJECT_TYPE_ID"] = this.GetObjectTypeId(data.ObjectType);
                    dataRow["COOR_PRINCIPAL_ID"] = groupMember.Guid;

                    // The member's own type id goes into OO_PROPERTY_INDEX; a member without a
                    // type gets DBNull rather than a newly created type.
                    if (!String.IsNullOrEmpty(groupMember.ObjectType))
                    {
                        dataRow["OO_PROPERTY_INDEX"] = this.GetObjectTypeId(groupMember.ObjectType);
                    }
                    else
                    {
                        dataRow["OO_PROPERTY_INDEX"] = DBNull.Value;
                    }

                    
                    var user = groupMember as User;
                    // 1 only when the member is a User whose PrimaryGroup equals this object's
                    // GUID; every other member gets 0.
                    dataRow["COOR_PRIMARYGROUP_FLAG"] = user != null ? Convert.ToInt32((objectId == user.PrimaryGroup)) : 0;
                    dataRow["S_SESSION_ID"] = sessionId;
                    dataRow["OO_CONF_REP_ITEM_ID"] = itemId;

                    this.ConfRepObjects_ReferencedPropertyValues_DataTable.Rows.Add(dataRow);
                }
            }
        }

        /// <summary>
        /// Multi-valued properties are split on ';' with empty segments kept, so "a;;b" yields
        /// three values, one of them empty, and a null or empty value yields none. A single-valued
        /// property yields exactly its value, even when that value is null or empty.
        /// </summary>
        private List<string> GetPropertyValues(IConfRepPropertyValue rep)
        {
            var arraySeparator = ";";
            var currentObjectProperty = rep.Value;
            var propertyValues = new List<string>(); 
            if (rep.ObjectProperty.IsSingleValued == false)
            {
                if (!String.IsNullOrEmpty(currentObjectProperty))
                {
                    var objectPropertyValues = currentObjectProperty.Split(arraySeparator.ToCharArray());
                    propertyValues.AddRange(objectPropertyValues);
                }
            }
            else
            {
                propertyValues.Add(currentObjectProperty);
            }

            return propertyValues;
        }

        /// <summary>
        /// Keyed by the original property name. A miss inserts the property with both of its names
        /// and caches the new id.
        /// </summary>
        private int GetPropertyValueId(IConfRepPropertyValue rep)
        {
            if (this.objectProperties.ContainsKey(rep.ObjectProperty.ObjectOriginalPropertyName))
            {
                return this.objectProperties[rep.ObjectProperty.ObjectOriginalPropertyName].propertyValueId;
            }
            else
            {
                var id = this.databaseOperator.AddObjectPropertyReturnId(rep.ObjectProperty.ObjectOriginalPropertyName, rep.ObjectProperty.ObjectPropertyName);
                this.objectProperties.Add(rep.ObjectProperty.ObjectOriginalPropertyName, new ConfObjectPopertyRow(id, rep.ObjectProperty.ObjectOriginalPropertyName, rep.ObjectProperty.ObjectPropertyName));
                return id;
            }
        }

        /// <summary>
        /// Used for hierarchical roots; a miss inserts the name with an empty second name.
        /// </summary>
        private int GetPropertyValueId(string sProperty)
        {
            if (this.objectProperties.ContainsKey(sProperty))
            {
                return this.objectProperties[sProperty].propertyValueId;
            }
            else
            {
                var id = this.databaseOperator.AddObjectPropertyReturnId(sProperty, String.Empty);
                this.objectProperties.Add(sProperty, new ConfObjectPopertyRow(id, sProperty, String.Empty));
                return id;
            }
        }

        /// <summary>
        /// The lookup is case-sensitive, so "User" and "user" are looked up and inserted
        /// separately. A miss inserts the type and caches its id.
        /// </summary>
        private int GetObjectTypeId(string objType)
        {
            if (this.objectTypes.ContainsKey(objType))
            {
                return this.objectTypes[objType];
            }
            else
            {
                var id = this.databaseOperator.AddObjectTypeReturnId(objType);
                this.objectTypes.Add(objType, id);
                return id;
            }
        }

        /// <summary>
        /// Removes rows only; the schemas stay, so Appends can continue without calling
        /// InitializeDatabaseStoringSession again.
        /// </summary>
        private void ClearDataInBulkSaveStore()
        {
            this.confRepObjectsDataTable.Rows.Clear();
            this.confRepObjectPropertiesDataTable.Rows.Clear();
            this.Security_Descriptors_DataTable.Rows.Clear();
            Security_Objects_Acl_Id_DataTable.Rows.Clear();
            Security_AceEntries_DataTable.Rows.Clear();
            Security_DataTable.Rows.Clear();
            Security_Principals_Members_DataTable.Rows.Clear();
            ConfRepObjects_ReferencedPropertyValues_DataTable.Rows.Clear();
            Security_Objects_Data_DataTable.Rows.Clear();
        }
        #endregion

        /// <summary>
        /// Adapter for Aggregate that records the principal's membership in each group on the path.
        /// The non-short-circuit | makes the call run for every group, even after an earlier true
        /// result.
        /// </summary>
        private sealed class MembershipAggregator
        {
            public SnapshotBulkCopyManager manager;
            public SecurityPrincipal principal;

            internal bool CheckMembership(bool flag, GroupMembership c)
            {
                return flag | manager.AddSecurityPrincipalMembers(principal, c.GetGroup());
            }
        }

        /// <summary>
        /// Predicate that matches a path entry to a principal by GUID.
        /// </summary>
        private sealed class PrincipalMatcher
        {
            public SecurityPrincipal principal;

            internal bool MatchesPrincipal(GroupMembership c)
            {
                return c.GetGroup().Guid == principal.Guid;
            }
        }

        /// <summary>
        /// A group on the walk path and how often the walk has re-entered it. Instances are shared
        /// between path lists, so a count raised through one list is seen by every list holding the
        /// same instance.
        /// </summary>
        private sealed class GroupMembership
        {
            private Group group;
            private int count;

            public Group GetGroup()
            {
                return group;
            }

            public void SetGroup(Group value)
            {
                group = value;
            }

            public int GetCount()
            {
                return count;
            }

            public void SetCount(int value)
            {
                count = value;
            }
        }

        /// <summary>
        /// Per-principal sets of group GUIDs already written; backs the membership deduplication.
        /// </summary>
        private sealed class VisitedGroupMap
        {
            private Dictionary<Guid, HashSet<Guid>> groups = new Dictionary<Guid, HashSet<Guid>>();

            internal bool TryGetGroups(Guid principalId, out HashSet<Guid> memberships)
            {
                return this.groups.TryGetValue(principalId, out memberships);
            }

            internal void AddGroups(Guid principalId, HashSet<Guid> memberships)
            {
                this.groups.Add(principalId, memberships);
            }
        }

        /// <summary>
        /// Starts a membership walk from one group with an empty path.
        /// </summary>
        private void AddSecurityPrincipalMembers(Group g)
        {
            AddSecurityPrincipalMembers(new List<GroupMembership>(), g);
        }

        private void AddSecurityPrincipalMembers(List<GroupMembership> Visited, Group g)
        {
            // True when g is already the last group on the path, as when a group lists itself
            // among its members. Its non-group members are then recorded against the path, and its
            // sub-groups are not entered again.
            if (Visited.Any() && Visited.Last().GetGroup().Guid == g.Guid)
            {
                foreach (var member in g.Members)
                {
                    if (member is Group)
                        continue;

                    AddSecurityPrincipalMembers(Visited, member);
                }
            }
            else
            {
                // Copies the path. If g already appears in it, that entry and every entry after it
                // get their counts raised, and g is not added a second time.
                var clone = new List<GroupMembership>();
                bool isDualOrLoop = false;

                foreach (var v in Visited)
                {
                    isDualOrLoop |= v.GetGroup().Guid == g.Guid;

                    if (isDualOrLoop)
                        v.SetCount(v.GetCount() + 1);

                    clone.Add(v);
                }

                // On a first visit along this path, g is appended with count 1.
                if (!isDualOrLoop)
                {
                    var c = new GroupMembership();
                    c.SetGroup(g);
                    c.SetCount(1);
                    clone.Add(c);
                }

                foreach (var c in g.Members)
                {
                    var gm = new PrincipalMatcher();
                    gm.principal = c;

                    var subGroup = gm.principal as Group;
                    if (subGroup != null)
                    {
                        // Sub-groups are entered unless the path already holds them with a count
                        // of 2 or more, which bounds cycles. Example: G contains S and S contains
                        // G. Walking G gives the path [G], then S gives [G,S]; meeting G again
                        // raises both counts to 2. S is then skipped, so G's non-group members are
                        // recorded against both G and S and the walk ends.
                        var vis = Visited.FirstOrDefault(gm.MatchesPrincipal);

                        if (vis == null || vis.GetCount() < 2)
                            AddSecurityPrincipalMembers(clone, subGroup);
                    }
                    else
                        AddSecurityPrincipalMembers(clone, gm.principal);
                }
            }
        }

        /// <summary>
        /// Calls AddSecurityPrincipalMembers(principal, group) for each group on the path, in
        /// order; the aggregated flag is discarded.
        /// </summary>
        private void AddSecurityPrincipalMembers(List<GroupMembership> Visited, SecurityPrincipal group)
        {
            var gm = new MembershipAggregator();
            gm.manager = this;
            gm.principal = group;
            Visited.Aggregate(false, gm.CheckMembership);
        }

        /// <summary>
        /// Uses the ObjectId given by AssignIdToObject and the AclId set while deduplicating
        /// descriptors.
        /// </summary>
        private void Add_Security_Objects_Acl_Id_DataRow(IConfRepSecurityObject repSec)
        {
            DataRow dataRow = this.Security_Objects_Acl_Id_DataTable.NewRow();
            dataRow["OO_OBJECT_ID"] = repSec.ObjectId;
            dataRow["OO_ACL_ID"] = repSec.Security.AclId;
            dataRow["S_SESSION_ID"] = sessionId;
            dataRow["OO_ACL_ID_ASSIGNED"] = 0;
            this.Security_Objects_Acl_Id_DataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// PropertyId fills both entry columns. For permissions with an object GUID it is the
        /// cached permission id; otherwise the permission keeps its existing PropertyId.
        /// </summary>
        private void Add_Security_Descriptors_AceEntries_DataRow(IConfRepPermission repPermission, Guid id)
        {
            DataRow dataRow = this.Security_AceEntries_DataTable.NewRow();
            dataRow["OO_OBJECT_PROPERTY_ID"] = repPermission.PropertyId;
            dataRow["OO_ACL_ENTRIES_ID"] = id;
            dataRow["OO_ACL_ENTRY_ID"] = repPermission.PropertyId;
            dataRow["OO_ACL_ENTRY_ACCESSMASK"] = repPermission.GrantedAccessMask;
            dataRow["OO_ACL_ENTRY_DENYMASK"] = repPermission.GrantedDenyMask;
            dataRow["S_SESSION_ID"] = sessionId;

            this.Security_AceEntries_DataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// The parent column receives the principal and the nested column the group it belongs to,
        /// as AddSecurityPrincipalMembers(SecurityPrincipal, Group) passes them.
        /// </summary>
        private void Add_Security_Principals_Members_DataRow(SecurityPrincipal parent, SecurityPrincipal nested)
        {
            DataRow dataRow = this.Security_Principals_Members_DataTable.NewRow();
            dataRow["NES_PRINCIPAL_ID"] = parent.Guid;
            dataRow["NES_NESTED_PRINCIPAL_ID"] = nested.Guid;
            dataRow["S_SESSION_ID"] = sessionId;

            this.Security_Principals_Members_DataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Reads the session id from the object's Session, which AssignIdToObject set to
        /// this.sessionId.
        /// </summary>
        private void Add_Security_DecriptorTable_DataRow(IConfRepSecurityObject repSecurity, IConfRepSecurityEntry entry)
        {
            DataRow dataRow = this.Security_DataTable.NewRow();
            dataRow["NES_PRINCIPAL_ID"] = entry.SecurityPrincipal.Guid;
            dataRow["OO_ACL_ENTRIES_ID"] = entry.Permissions.Id;
            dataRow["S_SESSION_ID"] = repSecurity.Session.SessionId;
            dataRow["OO_ACL_ID"] = repSecurity.Security.AclId;
            dataRow["OO_ACL_TYPE"] = entry.Type;
            this.Security_DataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Writes one descriptor row per new ACL id, with position 0 and empty SDDL text.
        /// </summary>
        private void AddSecurityDescriptor(IConfRepSecurityObject sec)
        {
            DataRow dataRow = this.Security_Descriptors_DataTable.NewRow();
            dataRow["OO_ACL_ID"] = sec.Security.AclId;
            dataRow["S_SESSION_ID"] = sessionId;
            dataRow["OO_ACL_POSITION_NR"] = 0;
            dataRow["OO_ACL_SDDL"] = string.Empty;
            this.Security_Descriptors_DataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Returns true when the collection is new and its ACE rows should be written. In both
        /// cases the collection's Id is set to the shared id, so equal collections point at the
        /// same entries.
        /// </summary>
        private bool AddPermissionsAndId(IConfRepPermissionCollection permissionCollection)
        {
            bool doesPermissionEntryExist = false;
            Guid id;
            if (!this.aceDictionary.TryGetValue(permissionCollection, out id))
            {
                id = Guid.NewGuid();
                this.aceDictionary.Add(permissionCollection, id);
            }
            else
            {
                doesPermissionEntryExist = true;
            }

            permissionCollection.Id = id;

            return !doesPermissionEntryExist;
        }

        /// <summary>
        /// An empty object GUID leaves PropertyId unchanged.
        /// </summary>
        private void AddPropertyIdByObjectGuidAndPermissionType(IConfRepPermission permission)
        {
            if (permission.ObjectGuid != Guid.Empty)
            {
                permission.PropertyId = this.permissionGuidCache[new PermissionPropertyType(permission.ObjectGuid, permission.Type)];
            }
        }

        /// <summary>
        /// Inserts each GUID and type pair into the database at most once in this manager's
        /// lifetime. The id is only cached here and is read later by
        /// AddPropertyIdByObjectGuidAndPermissionType.
        /// </summary>
        private void AddSecurityPermission(IConfRepPermission permission)
        {
            var permissionPropertyType = new PermissionPropertyType(permission.ObjectGuid, permission.Type);

            int id;
            if (!this.permissionGuidCache.TryGetValue(permissionPropertyType, out id))
            {
                id = this.databaseOperator.AddSecurityPermission(permission.ObjectGuid, permission.Name, permission.Type);
                this.permissionGuidCache.Add(permissionPropertyType, id);
            }
        }

        /// <summary>
        /// Writes a row and returns true only the first time a principal-group pair is seen. Later
        /// calls return false, even after Commit or a new storing session.
        /// </summary>
        private bool AddSecurityPrincipalMembers(SecurityPrincipal g1, Group g2)
        {
            HashSet<Guid> group;
            if (!this.securityPrincipalExclusiveGroupMemberships.TryGetGroups(g1.Guid, out group))
            {
                group = new HashSet<Guid>();
                this.securityPrincipalExclusiveGroupMemberships.AddGroups(g1.Guid, group);
            }

            if (group.Add(g2.Guid))
            {
                this.Add_Security_Principals_Members_DataRow(g1, g2);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Forgets only the descriptor-to-ACL mappings. The next object with a previously seen
        /// descriptor is treated as new and writes its descriptor and security rows again, while
        /// the permission and membership caches are kept, so their rows are not repeated.
        /// </summary>
        public void Refresh()
        {
            this.securityDescriptors = new StrongTypedSecurityDescriptorDictionary<Guid>();
        }
        #endregion Bulk Copy
    }
}
