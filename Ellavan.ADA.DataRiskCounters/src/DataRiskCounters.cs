/*
 * Turns sensitive-data risk queries into single counts for collectors, and checks on disk whether
 * a data classification upload has finished. A ReportBase collector builds a ContainerDefinition
 * that carries its report kind as the task name, its parameters as entries and the customer id as
 * the description. It hands that definition to a ConfigurationLocator. ReportDataProvider is one
 * such locator: it picks a handler by report kind, reads the handler's entry, runs one database
 * query and wraps the number in a NamedGroup. ReportBase then copies that number into the start of
 * a ContainerInfo, and FallbackDataSource can set the end from a second collector's start.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

#endregion

/// -----------------------------------------------------------------------------------------
#region

using Ellavan.ADA.Common.DBReporting;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.IO;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.DataClassification;

#endregion

/// -----------------------------------------------------------------------------------------
internal sealed class FallbackDataSource : Collector
{
    /// <summary>
    /// Collector whose result is returned and adjusted; it also supplies this wrapper's label and
    /// kind, so it must not be null.
    /// </summary>
    private Collector _primary;
    /// <summary>
    /// May be null, in which case the primary result is returned without an end value being set.
    /// </summary>
    private Collector _fallback;

    public FallbackDataSource(Collector primary, Collector fallback) : base(primary.GetLabel(), primary.GetKind())
    {
        _primary = primary;
        _fallback = fallback;
    }

    /// -----------------------------------------------------------------------------------------
    public override ContainerInfo Collect()
    {
        // The primary collector always runs first, and its ContainerInfo object is the one changed
        // and returned.
        ContainerInfo info = _primary.Collect();
        // A start of -1 is treated as a marker: both start and end become 1 and the fallback is
        // not collected at all. For example, a primary start of -1 gives start 1 and end 1.
        if (info.GetStart() == -1L)
        {
            info.SetStart(1L);
            info.SetEnd(1L);
        }
        else if (_fallback != null)
        {
            // Otherwise the fallback's start becomes the end. For example, a primary start of 40
            // and a fallback start of 35 give start 40 and end 35.
            ContainerInfo next = _fallback.Collect();
            info.SetEnd(next.GetStart());
        }

        return info;
    }
}

/// -----------------------------------------------------------------------------------------
internal sealed class SensitiveFilesAccessReport : ReportBase
{
    /// <summary>
    /// Account name sent to the provider as the single report parameter.
    /// </summary>
    private string _accountName;
    /// <summary>
    /// Cached parameter list, filled on the first read of Parameters.
    /// </summary>
    private List<NamedValue2> _parameters;

    /// <summary>
    /// The fixed report kind routes the definition to the provider's SensitiveFilesAccessibleBy
    /// handler.
    /// </summary>
    public SensitiveFilesAccessReport(string label, string customerId, string accountName,
        ConfigurationLocator locator)
        : base(customerId, label, SensitiveDataReportType.SensitiveFilesAccessibleBy, locator)
    {
        _accountName = accountName;
    }

    /// -----------------------------------------------------------------------------------------
    protected override IEnumerable<NamedValue2> Parameters
    {
        get
        {
            // Built once and then reused, so ReportBase.Collect, which reads Parameters twice,
            // gets the same list both times.
            if (_parameters == null)
            {
                List<NamedValue2> parameters = new List<NamedValue2>();
                NamedValue2 account = new NamedValue2();
                // The entry name uses the same resource id that GetSensitiveFilesAccessibleBy
                // looks up, so the two must stay in step for the account name to reach the query.
                account.SetName(ResourceStrings.GetString(761928115));
                account.SetValue(_accountName);
                parameters.Add(account);
                _parameters = parameters;
            }

            return _parameters;
        }
    }
}

/// -----------------------------------------------------------------------------------------
internal abstract class ReportBase : Collector
{
    /// <summary>
    /// Resolves each definition to a NamedGroup of counters; in this document that is a
    /// ReportDataProvider.
    /// </summary>
    private ConfigurationLocator _locator;
    /// <summary>
    /// Sent as the definition's description, which the provider handlers read back as the customer
    /// id.
    /// </summary>
    private string _customerId;
    /// <summary>
    /// Returned by GetParameters; subclasses can replace the parameters by overriding Parameters or
    /// GetParameters.
    /// </summary>
    private readonly IEnumerable<NamedValue2> _parameters;

    protected ReportBase(string customerId, string label, SensitiveDataReportType kind,
        ConfigurationLocator locator) : base(label, kind)
    {
        _customerId = customerId;
        _locator = locator;
    }

    /// -----------------------------------------------------------------------------------------
    public sealed override ContainerInfo Collect()
    {
        // A new definition is built on every call, so parameters from different calls never mix.
        ContainerDefinition definition = new ContainerDefinition();
        // The report kind is the key the locator uses to pick a handler.
        definition.SetTaskNames(GetKind());

        // A null Parameters adds no entries, and the definition is sent with only the kind and
        // customer id.
        if (Parameters != null)
        {
            foreach (NamedValue2 parameter in Parameters)
            {
                definition.GetEntries().Add(parameter);
            }
        }

        definition.SetDescription(_customerId);
        // The group is read without a null check, so the locator must have a handler for this
        // kind.
        NamedGroup group = _locator.FindConfiguration(definition);

        ContainerInfo info = new ContainerInfo();
        info.SetName(GetLabel());
        // Only the first item's total is used. An empty group leaves the start at the
        // ContainerInfo default.
        if (group.GetItems().Any())
        {
            info.SetStart(group.GetItems().First().GetTotal());
        }

        return info;
    }

    /// -----------------------------------------------------------------------------------------
    protected virtual IEnumerable<NamedValue2> Parameters => GetParameters();

    /// -----------------------------------------------------------------------------------------
    protected virtual IEnumerable<NamedValue2> GetParameters() => _parameters;
}

/// -----------------------------------------------------------------------------------------
sealed internal class ReportDataProvider : ConfigurationLocator
{
    /// <summary>
    /// Kept from construction; the handlers read only from the database operator.
    /// </summary>
    private CommonContainerConfiguration _configuration;
    private DatabaseOperator _databaseOperator;

    /// <summary>
    /// Maps each report kind to the function that builds its NamedGroup; FindConfiguration reads
    /// it.
    /// </summary>
    private readonly Dictionary<SensitiveDataReportType, Func<ContainerDefinition, NamedGroup>> _handlers =
        new Dictionary<SensitiveDataReportType, Func<ContainerDefinition, NamedGroup>>();

    /// <summary>
    /// Sets up the database operator before registering handlers, so every handler can query as
    /// soon as construction ends.
    /// </summary>
    public ReportDataProvider(CommonContainerConfiguration configuration)
    {
        _configuration = configuration;
        DatabaseManager.CreateConnectionString(configuration.ReportingSettings.SqlServerInstance,
            ResourceStrings.GetString(761928430), configuration.ReportingSettings.WindowsAuthentication,
            configuration.ReportingSettings.UserName, configuration.ReportingSettings.Password);
        _databaseOperator = CreateDatabaseOperator(configuration);
        RegisterHandlers();
    }

    /// -----------------------------------------------------------------------------------------
    private void RegisterHandlers()
    {
        // Dictionary.Add throws on a duplicate key, so each report kind can be registered only
        // once.
        _handlers.Add(SensitiveDataReportType.SensitiveFilesAccessibleBy,
            new Func<ContainerDefinition, NamedGroup>(GetSensitiveFilesAccessibleBy));

        _handlers.Add(SensitiveDataReportType.UsersWithPermissionsToSensitiveStaleFilesOrFolders,
            new Func<ContainerDefinition, NamedGroup>(GetUsersWithPermissionsToSensitiveStaleFiles));

        // Reads one entry from the definition and converts it to an int team id. Convert.ToInt32
        // yields 0 for a null value.
        _handlers.Add(SensitiveDataReportType.InactiveUsersWithPermissionsToSensitiveFiles,
            (ContainerDefinition definition) =>
            {
                List<string> target = new List<string>();
                target.Add(ResourceStrings.GetString(761927934));

                Dictionary<string, object> entries =
                    EntryDictionaryBuilder.BuildEntryDictionary(definition.GetEntries(), target);

                NamedGroup status = GetInactiveUsersWithPermissionsToSensitiveFiles(definition.GetDescription(),
                    Convert.ToInt32(entries[target[0]]));

                return status;
            });

        _handlers.Add(SensitiveDataReportType.UsersWithPermissionsToSensitiveFiles,
            new Func<ContainerDefinition, NamedGroup>(GetUsersWithPermissionsToSensitiveFiles));

        _handlers.Add(SensitiveDataReportType.SensitiveStaleFiles,
            new Func<ContainerDefinition, NamedGroup>(GetSensitiveStaleFiles));

        _handlers.Add(SensitiveDataReportType.OverallNumberOfSensitiveFiles,
            new Func<ContainerDefinition, NamedGroup>(GetOverallNumberOfSensitiveFiles));

        // Needs only the customer id, so the definition's entries are ignored.
        _handlers.Add(SensitiveDataReportType.OverallNumberOfUsers, (ContainerDefinition definition) =>
        {
            return GetOverallNumberOfUsers(definition.GetDescription());
        });
    }

    /// -----------------------------------------------------------------------------------------
    private static DatabaseOperator CreateDatabaseOperator(CommonContainerConfiguration configuration)
    {
        // Uses the SQL instance, a resource-named database and the reporting credentials from the
        // configuration.
        string connectionString =
            DatabaseManager.CreateConnectionString(configuration.ReportingSettings.SqlServerInstance,
                ResourceStrings.GetString(761928430),
                configuration.ReportingSettings.WindowsAuthentication, configuration.ReportingSettings.UserName,
                configuration.ReportingSettings.Password);

        // Queries run under an impersonator built from the same credentials. The operation timeout
        // comes from a new ConnectionTimeoutSettings with its default values.
        return new ImpersonatedDatabaseOperator(
            ImpersonationFactory.CreateImpersonator(configuration.ReportingSettings.UserName,
                configuration.ReportingSettings.Password, configuration.ReportingSettings.WindowsAuthentication),
            SQLProvider.sProvider, connectionString, new ConnectionTimeoutSettings().OperationTimeout);
    }

    /// -----------------------------------------------------------------------------------------
    internal override NamedGroup FindConfiguration(ContainerDefinition definition) =>
        _handlers.TryGetValue(definition.GetTaskNames(), out var handler) ? handler(definition) : null;

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetOverallNumberOfSensitiveFiles(ContainerDefinition definition) =>
        GetOverallNumberOfSensitiveFiles(definition.GetDescription());

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetOverallNumberOfSensitiveFiles(string customerId)
    {
        // Each query method writes one trace message before the database call and one after it,
        // then wraps the count in a group named for the customer.
        Trace.TraceInformation(ResourceStrings.GetString(761928327));
        // Returns an int, unlike the long counts of the other queries; SetTotal takes it either
        // way.
        int fileCount = _databaseOperator.GetOverallNumberOfSensitiveFiles(customerId);
        Trace.TraceInformation(ResourceStrings.GetString(761928379));
        // The group holds a single TotalCounter. For example, a count of 1250 gives one item whose
        // total, 1250, ReportBase.Collect copies into the start.
        NamedGroup metricRawResult = new NamedGroup(customerId);
        var items = metricRawResult.GetItems();
        TotalCounter wholeNumber = new TotalCounter();
        wholeNumber.SetTotal(fileCount);
        items.Add(wholeNumber);
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetOverallNumberOfUsers(string customerId)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761928296));
        // Counts users for the customer with no further filter.
        int userCount = _databaseOperator.GetOverallNumberOfUsers(customerId);
        Trace.TraceInformation(ResourceStrings.GetString(761928242));
        NamedGroup metricRawResult = new NamedGroup(customerId);
        var items = metricRawResult.GetItems();
        TotalCounter wholeNumber = new TotalCounter();
        wholeNumber.SetTotal(userCount);
        items.Add(wholeNumber);
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetSensitiveStaleFiles(ContainerDefinition definition)
    {
        var entryKeys = new List<string>();
        // Uses the same entry key as the stale-file permissions handler, and its value is passed
        // as the team id.
        entryKeys.Add(ResourceStrings.GetString(761928697));

        List<string> value = entryKeys;
        Dictionary<string, object> additionalData =
            EntryDictionaryBuilder.BuildEntryDictionary(definition.GetEntries(), value);
        NamedGroup metricRawResult = GetSensitiveStaleFiles(definition.GetDescription(),
            Convert.ToInt32(additionalData[value[0]]));
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetSensitiveStaleFiles(string customerId, int teamId)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761928587));

        // Result is a long count for the customer and team.
        long value = _databaseOperator.GetSensitiveStaleFiles(customerId, teamId);

        Trace.TraceInformation(ResourceStrings.GetString(761928637));
        var metricRawResult = new NamedGroup(customerId);

        var counter = metricRawResult.GetItems();
        TotalCounter wholeNumber = new TotalCounter();

        wholeNumber.SetTotal(value);
        counter.Add(wholeNumber);

        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetUsersWithPermissionsToSensitiveFiles(ContainerDefinition definition)
    {
        var entryKeys = new List<string>();
        // Key of the entry that holds the account options value.
        entryKeys.Add(ResourceStrings.GetString(761928552));

        List<string> lst = entryKeys;
        Dictionary<string, object> di = EntryDictionaryBuilder.BuildEntryDictionary(definition.GetEntries(), lst);
        // The integer is cast straight to AccountOptions; a C# enum cast does not check that the
        // value is a defined member.
        AccountOptions accountOptions = (AccountOptions)Convert.ToInt32(di[lst[0]]);

        NamedGroup metricRawResult = GetUsersWithPermissionsToSensitiveFiles(definition.GetDescription(), accountOptions);

        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetUsersWithPermissionsToSensitiveFiles(string customerId, AccountOptions accountOptions)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761928575));
        // Filters the user count by the account options that came from the definition.
        long userCount = _databaseOperator.GetUsersWithPermissionsToSensitiveFiles(customerId, accountOptions);

        Trace.TraceInformation(ResourceStrings.GetString(761927872));
        NamedGroup metricRawResult = new NamedGroup(customerId);
        var counter = metricRawResult.GetItems();
        var newWholeNumber = new TotalCounter();
        newWholeNumber.SetTotal(userCount);
        counter.Add(newWholeNumber);
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetInactiveUsersWithPermissionsToSensitiveFiles(string customerId, int teamId)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761927831));

        // Team id comes from the entry that the registered lambda parsed.
        long userCount = _databaseOperator.GetInactiveUsersWithPermissionsToSensitiveFiles(customerId, teamId);
        Trace.TraceInformation(ResourceStrings.GetString(761927776));
        var metricRawResult = new NamedGroup(customerId);
        var counter = metricRawResult.GetItems();
        var wholeNumber = new TotalCounter();
        wholeNumber.SetTotal(userCount);
        counter.Add(wholeNumber);
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetUsersWithPermissionsToSensitiveStaleFiles(ContainerDefinition definition)
    {
        var items = new List<string>();
        // Same entry key as GetSensitiveStaleFiles, so a definition for either report carries the
        // team id the same way.
        items.Add(ResourceStrings.GetString(761928697));

        var targetList = items;
        var dict = EntryDictionaryBuilder.BuildEntryDictionary(definition.GetEntries(), targetList);
        NamedGroup metricRawResult = GetUsersWithPermissionsToSensitiveStaleFiles(definition.GetDescription(),
            Convert.ToInt32(dict[targetList[0]]));
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetUsersWithPermissionsToSensitiveStaleFiles(string customerId, int teamId)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761927718));

        // Counts users with permissions to the stale sensitive files of the given team.
        long userCount = _databaseOperator.GetUsersWithPermissionsToSensitiveStaleFiles(customerId, teamId);

        Trace.TraceInformation(ResourceStrings.GetString(761928174));

        NamedGroup metricRawResult = new NamedGroup(customerId);

        var counter = metricRawResult.GetItems();
        TotalCounter wholeNumber = new TotalCounter();

        wholeNumber.SetTotal(userCount);
        counter.Add(wholeNumber);
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetSensitiveFilesAccessibleBy(ContainerDefinition definition)
    {
        var items = new List<string>();
        // Key that matches the parameter name set by SensitiveFilesAccessReport.
        items.Add(ResourceStrings.GetString(761928115));

        var targetList = items;
        var dict = EntryDictionaryBuilder.BuildEntryDictionary(definition.GetEntries(), targetList);
        // The "as string" cast gives a null account name when the entry value is not a string. The
        // task name is passed along with it.
        NamedGroup metricRawResult = GetSensitiveFilesAccessibleBy(definition.GetDescription(),
            dict[targetList[0]] as string, definition.GetTaskNames());
        return metricRawResult;
    }

    /// -----------------------------------------------------------------------------------------
    private NamedGroup GetSensitiveFilesAccessibleBy(string customerId, string accountName,
        SensitiveDataReportType reportType)
    {
        Trace.TraceInformation(ResourceStrings.GetString(761928125));

        // Counts files that the named account can access for the customer.
        long fileCount = _databaseOperator.GetSensitiveFilesAccessibleBy(customerId, accountName);

        Trace.TraceInformation(ResourceStrings.GetString(761928052));

        NamedGroup metricRawResult = new NamedGroup(customerId);

        var counter = metricRawResult.GetItems();
        TotalCounter wholeNumber = new TotalCounter();

        wholeNumber.SetTotal(fileCount);
        counter.Add(wholeNumber);
        return metricRawResult;
    }
}

/// -----------------------------------------------------------------------------------------
internal sealed class DataClassificationStatusCheck : IDisposableCursor, IDisposable
{
    /// <summary>
    /// Holds no resources between calls; the storage opened in MoveNext is released before MoveNext
    /// returns.
    /// </summary>
    public void Dispose()
    {
    }

    /// -----------------------------------------------------------------------------------------
    public bool MoveNext()
    {
        IDataPathResolver dataPathResolver = null;
        // Any failure to create the registry-based resolver falls back to the default resolver
        // instead of failing the check.
        try
        {
            dataPathResolver = RegistryDataPathResolver.CreateInstance();
        }
        catch (Exception)
        {
            dataPathResolver = DefaultDataPathResolver.Instance;
        }

        // The status file sits under the base data path in two segments taken from resources.
        string statusPath =
            Path.Combine(dataPathResolver.GetBaseDataPath(), ResourceStrings.GetString(761929355),
                ResourceStrings.GetString(761929395));

        SerializableObjectStorage<DataClassificationStatus> serializableObjectStorage = null;
        try
        {
            // A missing file returns false without a warning; the finally block still runs, with
            // nothing to dispose.
            if (!File.Exists(statusPath))
            {
                return false;
            }

            // The share flags let other processes read, write or delete the file while it is open
            // here.
            serializableObjectStorage =
                new SerializableObjectStorage<DataClassificationStatus>(statusPath,
                    new XmlObjectSerializer<DataClassificationStatus>(),
                    FileShare.Read | FileShare.Write | FileShare.Delete);

            DataClassificationStatus dataClassificationStatus = serializableObjectStorage.Read();
            // Only the not-finished case is traced; the same test then decides the result.
            if (string.IsNullOrEmpty(dataClassificationStatus.LastScanStatus
                    .EndDateTimeOfUploadDataText))
            {
                Trace.TraceInformation(ResourceStrings.GetString(761929287));
            }

            return !string.IsNullOrEmpty(dataClassificationStatus.LastScanStatus
                .EndDateTimeOfUploadDataText);
        }
        catch (Exception exm)
        {
            // Read, deserialization and null-reference failures, such as a missing LastScanStatus,
            // are logged as a warning and the method returns false.
            Trace.TraceWarning(ResourceStrings.GetString(761929225), exm);
        }
        finally
        {
            // Disposes the storage on every path out of the try block, including the return after
            // a successful read.
            serializableObjectStorage?.Dispose();
        }

        return false;
    }
}
