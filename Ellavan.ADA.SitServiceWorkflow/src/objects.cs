/*
 * Holds the helpers of a snapshot workflow. A date-age condition compares a stored file-time
 * property with a cutoff fixed when the condition is created. A factory copies risk-calculation
 * data into a CalculationResult. An upload policy uploads a snapshot only when it is newer than
 * the stored snapshot settings, and a list-file helper reads a list and spots the placeholder
 * entry it falls back to. NestedSetsWriter walks each group's membership tree and inserts group
 * rows and group-member rows into two SQLite tables, inside one transaction per WriteGroups call.
 * SchemaInitializer creates those two tables from the same SchemeMappings.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;

internal sealed class DateAgeEvaluator : ConditionCalculatorBase
{
    private readonly DateAgePropertyCondition condition;

    /// <summary>
    /// The cutoff is computed once, from UtcNow in the constructor. An evaluator created at time T
    /// with AgeDays 30 keeps using T minus 30 days for as long as it is reused.
    /// </summary>
    private readonly DateTime threshold;

    private readonly string[] timeFormats = new string[] { DateTimeUtils.TicksToDateFormat };

    public DateAgeEvaluator(DateAgePropertyCondition condition)
    {
        this.condition = condition;
        threshold = DateTime.UtcNow - new TimeSpan(condition.AgeDays, 0, 0, 0);
    }

    /// <summary>
    /// A missing property, or a value equal to the marker string (ignoring case), becomes
    /// DateTime.MinValue. That value lies before any threshold, so OlderThan gives true and
    /// NotOlderThan gives false. Text that does not parse as a long gives false for both operators.
    /// Any other value is read as a Windows file time in UTC, counted in 100-nanosecond ticks.
    /// </summary>
    public override bool GetResult(IObjectPropertiesReadContext o)
    {
        DateTime dateTime;
        string value;
        if (!TryReadProperty(condition.PropertyName, o, out value))
        {
            dateTime = DateTime.MinValue;
        }
        else if (string.Equals(StringDecoder.GetString(67863358), value, StringComparison.OrdinalIgnoreCase))
        {
            dateTime = DateTime.MinValue;
        }
        else
        {
            long fileTime;
            if (!long.TryParse(value, out fileTime))
            {
                return false;
            }

            // A negative number passes TryParse, but FromFileTimeUtc throws
            // ArgumentOutOfRangeException for it, and that exception reaches the caller.
            dateTime = DateTime.FromFileTimeUtc(fileTime);
        }

        switch (condition.Operator)
        {
        case DateAgeOperator.OlderThan:
            return dateTime < threshold;
        case DateAgeOperator.NotOlderThan:
            return dateTime >= threshold;
        // An operator outside the two handled ones is traced as an error and evaluates to false.
        default:
            Trace.TraceError(string.Format(StringDecoder.GetString(67863302), (object)condition.Operator));
            return false;
        }
    }
}

internal sealed class CalculationResultFactory
{
    /// <summary>
    /// Result is filled from the holder's transaction batch size, not from the calculation itself.
    /// RiskCalculation() is called twice, once for Name and once for TotalCalculationName.
    /// </summary>
    public static CalculationResult CreateResult(IRiskCalculationHolder holder, DateTime collectionTime)
    {
        CalculationResult result = new CalculationResult();
        result.Name = holder.RiskCalculation().Name;
        result.Result = holder.TransactionBatchSize();
        result.TotalCalculationName = holder.RiskCalculation().TotalCalculationName;
        result.CollectionTime = collectionTime;
        return result;
    }
}

internal sealed class SnapshotUploadPolicy : ISnapshotUploadFilter
{
    private readonly Repository repository;

    private readonly ScopeCommonSettings scopeSettings;

    private readonly CommonSettings commonSettings;

    public SnapshotUploadPolicy(ScopeCommonSettings scopeSettings, CommonSettings commonSettings)
    {
        this.scopeSettings = scopeSettings;
        this.commonSettings = commonSettings;
        // The repository is built once per policy from the audit archive and scope settings. Each
        // ShouldUpload call reads its sitting service.
        repository = RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, scopeSettings);
    }

    /// <summary>
    /// A new settings store is built on every call, so each decision reads the stored settings
    /// afresh. Upload is chosen only when the snapshot time is strictly later than CurrentSanpshot,
    /// so a snapshot with an equal time is not uploaded.
    /// </summary>
    public bool ShouldUpload(SnapshotInformation o)
    {
        SnapshotSettingsStore settingsStore = new SnapshotSettingsStore(repository.SitService);
        SnapshotUpdatingSettings ho;
        settingsStore.TryLoadSettings(out ho);
        return ho.CurrentSanpshot < o.TimeOfSnapshot;
    }

    public ISnapshotUploaderContext CreateUploaderContext(SnapshotInformation o, DomainSnapshot p)
    {
        // Every call returns a new uploader, which shares this policy's scope and common settings.
        return new SnapshotUploader(o, p, scopeSettings, commonSettings);
    }
}

internal sealed class ListFileHelper
{
    /// <summary>
    /// Asks ListHelper to create a default list file, with localized text, at the combined path. If
    /// no file exists after that step, a single marker item is returned instead of reading the
    /// file. Otherwise the items come from OmitContainer wrapping a TxtFileReader.
    /// </summary>
    public static IEnumerable<string> ReadListItems(string directory)
    {
        string path = Path.Combine(directory, StringDecoder.GetString(67864623));
        ListHelper.CreateDefaultList(path, LocalizedMessages.GetLocalizedText17());
        if (!File.Exists(path))
        {
            return new List<string>
            {
                StringDecoder.GetString(67864581)
            };
        }

        return new OmitContainer(new TxtFileReader(path), false).Properties;
    }

    /// <summary>
    /// Gives true only when the list holds exactly one item, equal (ignoring case) to the marker
    /// that ReadListItems returns as its fallback. A missing file and a file whose only entry is
    /// that marker therefore both count. Any exception is traced and yields false.
    /// </summary>
    public static bool IsPlaceholderList(string directory)
    {
        try
        {
            List<string> items = ReadListItems(directory).ToList();
            return items.Count == 1 && items[0].EqualsCaseInsensitive(StringDecoder.GetString(67864581));
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringDecoder.GetString(67864587), directory, ex);
            return false;
        }
    }
}

internal sealed class NestedSetsWriter
{
    private readonly ILightweightMembershipProvider<Guid> membershipProvider;

    private readonly SQLiteConnection db;

    private readonly SchemeMappings dictionary;

    private readonly SchemeMappings dictionary2;

    private readonly string snapshotName;

    private readonly IAttributeProcessor attributeProcessorInstance;

    private readonly DatabaseTransaction transaction;

    /// <summary>
    /// Counts the root groups that had a non-empty membership. The first such tree gets 1, and
    /// every group row of a tree stores the value current during its walk.
    /// </summary>
    private int ancestors;

    /// <summary>
    /// The next row id, starting at 0. It grows with each group row across all WriteGroups calls on
    /// this instance.
    /// </summary>
    private long id;

    /// <summary>
    /// Maps each parent group GUID to the member GUIDs already written for it. The map lives as
    /// long as the writer, so a pair repeated in a later tree or call is also skipped.
    /// </summary>
    private readonly Dictionary<Guid, HashSet<Guid>> dictionaryHashSet = new Dictionary<Guid, HashSet<Guid>>();

    public NestedSetsWriter(SQLiteConnection db, ILightweightMembershipProvider<Guid> membershipProvider, SchemeMappings dictionary, SchemeMappings dictionary2, string snapshotName, int commandTimeout, IAttributeProcessor attributeProcessorInstance)
    {
        this.db = db;
        this.membershipProvider = membershipProvider;
        this.snapshotName = snapshotName;
        this.attributeProcessorInstance = attributeProcessorInstance;
        this.dictionary = dictionary;
        this.dictionary2 = dictionary2;
        // One transaction object is created here and reused by every WriteGroups call.
        transaction = new DatabaseTransaction(db, System.Data.IsolationLevel.ReadCommitted, commandTimeout);
    }

    /// <summary>
    /// All inserts for the enumerated groups go into one inner transaction that is committed after
    /// the loop. If any group throws, Commit is not reached.
    /// </summary>
    public void WriteGroups(IEnumerable<Guid> groups)
    {
        transaction.BeginInnerTransaction();
        foreach (Guid current in groups)
        {
            ProcessMembership(current);
        }

        transaction.Commit();
    }

    private void ProcessMembership(Guid objectGuid)
    {
        BasicGroup membership = membershipProvider.GetMembership(objectGuid, null);
        // A null membership is skipped. HasItems throws ArgumentNullException when ChildGroups is
        // null, and also when ChildMembers is null and ChildGroups is empty. The second check is
        // not evaluated once ChildGroups has items.
        if (membership != null && (ListHelpers.HasItems(membership.ChildGroups) || ListHelpers.HasItems(membership.ChildMembers)))
        {
            ancestors++;
            // ProcessGroup and ProcessMember are passed as callbacks, so the row inserts happen
            // during the tree walk inside the open transaction.
            new NestedSetsGroupTreeCreator(1).ProcessTree(membership, ProcessGroup, ProcessMember);
        }
    }

    private void InsertNestedSetsGroup(BasicGroup group, NsGroup nsGroup, int ancestors)
    {
        using (SQLiteCommand sQLiteCommand = db.CreateCommand())
        {
            sQLiteCommand.CommandText = LocalizedMessages.GetLocalizedText11();
            sQLiteCommand.CommandText = SqlCommandConstructor.CreateCommandInsert(StringDecoder.GetString(67868651), dictionary.GetMergedMap().Keys);
            SQLiteParameterCollection parameters = sQLiteCommand.Parameters;
            // The row takes the current counter value before the counter advances: the first group
            // row gets 0, the next gets 1.
            long rowId = id;
            id = rowId + 1L;
            parameters.AddWithValue(StringDecoder.GetString(67871882), rowId);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67869802), group.ObjectGuid);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67871900), ancestors);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67872098), nsGroup.Left);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67872118), nsGroup.Right);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67872069), nsGroup.LastKnownSecurityDisabledId);
            // Group rows pass a fixed object class rather than a type taken from the group.
            AddParametersForSnapshotAttributes(sQLiteCommand.Parameters, group.Properties, StringDecoder.GetString(67862819), dictionary.GetExtendedMap().Keys);
            transaction.ExecuteBatchCommand(sQLiteCommand);
        }
    }

    private void ProcessMember(BasicGroup group, BasicMember groupMember)
    {
        HashSet<Guid> members;
        // The first member of a group creates its set. A pair already in the set is traced and
        // returns before any command is built.
        if (!dictionaryHashSet.TryGetValue(group.ObjectGuid, out members))
        {
            members = new HashSet<Guid>
            {
                groupMember.ObjectGuid
            };
            dictionaryHashSet.Add(group.ObjectGuid, members);
        }
        else if (!members.Add(groupMember.ObjectGuid))
        {
            TraceHelper.TraceDebug(string.Format(StringDecoder.GetString(67872038), group.ObjectGuid, groupMember.ObjectGuid));
            return;
        }

        using (SQLiteCommand sQLiteCommand = db.CreateCommand())
        {
            sQLiteCommand.CommandText = LocalizedMessages.GetLocalizedText12();
            sQLiteCommand.CommandText = SqlCommandConstructor.CreateCommandInsert(StringDecoder.GetString(67868670), dictionary2.GetMergedMap().Keys);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67872234), group.ObjectGuid);
            sQLiteCommand.Parameters.AddWithValue(StringDecoder.GetString(67869802), groupMember.ObjectGuid);
            AddParametersForSnapshotAttributes(sQLiteCommand.Parameters, groupMember.Properties, groupMember.ObjectType, dictionary2.GetExtendedMap().Keys);
            // The parameters are the two GUIDs plus those added for the extended columns. A count
            // below the merged map's size is only traced, and the insert still runs.
            if (sQLiteCommand.Parameters.Count < dictionary2.GetMergedMap().Count)
            {
                TraceHelper.TraceVerbose(string.Format(StringDecoder.GetString(67872197), group.ObjectGuid, groupMember.ObjectGuid));
            }

            transaction.ExecuteBatchCommand(sQLiteCommand);
        }
    }

    /// <summary>
    /// Adds parameters in the order of namesInOrder. Columns that match no branch and have no
    /// source attribute get null, which is stored as DBNull. For the generic branch, the attribute
    /// processor may rewrite the value; any rename it makes to attributeName is dropped, and the
    /// parameter keeps the original column name.
    /// </summary>
    private void AddParametersForSnapshotAttributes(SQLiteParameterCollection sqliteParameters, IReadOnlyDictionary<string, string> sourceAttributes, string objectClass, IEnumerable<string> namesInOrder)
    {
        string prefixedValue = null;
        bool addHash = false;
        // Only the first column matching the encoded name from the first branch sets prefixedValue, which
        // the hash appended after the loop also uses. If that column comes after the hash column
        // in namesInOrder, the hash still sees the final prefixedValue, because it is added only once the
        // loop ends.
        foreach (string item in namesInOrder)
        {
            string columnValue = null;
            string columnName = item;
            if (columnName != null && columnName.EqualsCaseInsensitive(StringDecoder.GetString(67868209)))
            {
                if (sourceAttributes.TryGetValue(StringDecoder.GetString(67865494), out string value) && !string.IsNullOrEmpty(value))
                {
                    prefixedValue = snapshotName + StringDecoder.GetString(67864685) + value;
                }

                // prefixedValue stays null when the source attribute is missing or empty, so this column
                // is written as DBNull rather than a bare snapshot name prefix.
                columnValue = prefixedValue;
            }
            else if (columnName != null && columnName.EqualsCaseInsensitive(StringDecoder.GetString(67864941)))
            {
                addHash = true;
            }
            else if (columnName != null && columnName.EqualsCaseInsensitive(StringDecoder.GetString(67864723)))
            {
                columnValue = objectClass;
            }
            else if (columnName != null && columnName.EqualsCaseInsensitive(StringDecoder.GetString(67866272)))
            {
                // This column is copied raw from the source attributes and skips the attribute
                // processor.
                sourceAttributes.TryGetValue(columnName, out columnValue);
            }
            else if (sourceAttributes.TryGetValue(columnName, out columnValue))
            {
                string attributeName = columnName;
                attributeProcessorInstance.Process(objectClass, ref attributeName, ref columnValue);
            }

            AddSqlParameter(sqliteParameters, columnName, columnValue);
        }

        // The hash parameter is added after every ordered column, so its place in the parameter
        // collection does not follow namesInOrder. If no column named the source of prefixedValue, it
        // hashes null.
        if (addHash)
        {
            AddSqlParameter(sqliteParameters, StringDecoder.GetString(67864941), StringHasher.GetHash(prefixedValue));
        }
    }

    private static void AddSqlParameter(SQLiteParameterCollection sqliteParameters, string snapshotAttributeName, string snapshotAttributeValue)
    {
        // Null and empty strings both become null, and so DBNull; any other value is unescaped
        // before binding.
        AddSqlParameterValue(sqliteParameters, snapshotAttributeName, string.IsNullOrEmpty(snapshotAttributeValue) ? null : CharacterEscaper.UnescapeString(snapshotAttributeValue));
    }

    private static void AddSqlParameterValue(SQLiteParameterCollection sqliteParameters, string snapshotAttributeName, object snapshotAttributeValue)
    {
        // Hyphens and spaces in attribute names are replaced by underscores, so that for example
        // "a-b" becomes "..._a_b" and forms a single parameter token in SQLite.
        sqliteParameters.AddWithValue(StringDecoder.GetString(67869878) + snapshotAttributeName.Replace('-', '_').Replace(' ', '_'), snapshotAttributeValue ?? DBNull.Value);
    }

    private void ProcessGroup(BasicGroup group, NsGroup nsGroup)
    {
        // Used as the tree-walk callback. It stamps each group row with the current root counter.
        InsertNestedSetsGroup(group, nsGroup, ancestors);
    }
}

internal sealed class SchemaInitializer
{
    private readonly SQLiteConnection db;

    private readonly SchemeMappings dictionaryGroup;

    private readonly SchemeMappings dictionaryGroupMembership;

    public SchemaInitializer(SQLiteConnection db, SchemeMappings dictionaryGroup, SchemeMappings dictionaryGroupMembership)
    {
        this.db = db;
        this.dictionaryGroup = dictionaryGroup;
        this.dictionaryGroupMembership = dictionaryGroupMembership;
    }

    public void Initialize()
    {
        CreateTables();
    }

    private void CreateTables()
    {
        // Both tables are created in one transaction, with Unspecified isolation and a timeout of
        // 1.
        using (DatabaseTransaction databaseTransaction = new DatabaseTransaction(db, System.Data.IsolationLevel.Unspecified, 1))
        {
            databaseTransaction.BeginInnerTransaction();
            using (SQLiteCommand command = db.CreateCommand())
            {
                // One command is reused, with CommandText replaced between the two statements.
                // Each statement runs at once through ExecuteNonQuery, not through a batch.
                command.CommandText = SqlCommandConstructor.CreateCommandCreateTable(StringDecoder.GetString(67868651), dictionaryGroup.GetMergedMap());
                command.ExecuteNonQuery();
                command.CommandText = SqlCommandConstructor.CreateCommandCreateTable(StringDecoder.GetString(67868670), dictionaryGroupMembership.GetMergedMap());
                command.ExecuteNonQuery();
            }

            databaseTransaction.Commit();
        }
    }
}

internal static class ListHelpers
{
    /// <summary>
    /// A null list throws ArgumentNullException with no parameter name, and an empty list gives
    /// false.
    /// </summary>
    internal static bool HasItems<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        return list.Count != 0;
    }
}
