/*
 * Keeps a data classification receiver running for a parent path and answers which instance and
 * database pairs may be classified. Update either builds and starts the receiver on the first call
 * or pushes new settings to it, then rebuilds the lookup set and patch settings under a lock and
 * resets the receiver's sources. Classify turns document keys into queries, sends them as one
 * batch, and retries after busy replies or timeouts until a total time budget runs out or a stop
 * is requested. GetStatus reports receiver errors, and Stop sets a flag that ends retry loops
 * before the receiver stops asynchronously and is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.DcLib;
using Ellavan.SQLA.DcLib.Core;
using Ellavan.SQLA.DcLib.Ixdevo;
using Ellavan.SQLA.DcLib.Ixdevo.ClApi;
using EllavanClApi = Ellavan.Common.DcLib.Ixdevo.ClApi;
using EllavanRestApi = Ellavan.Common.DcLib.Ixdevo.RestApi;
using Ellavan.SQLA.DataClassification;
using DcReceiverSettings = Ellavan.SQLA.Common.Services.Interfaces.DcReceiverSettings;

internal sealed partial class ClassificationSourceSelector : VelleNoSqlSourceSelector
{
    #region Fields

    /// <summary>
    /// Lock guarding the receiver's creation, the lookup set, the patch settings and the perf
    /// meter, so Update and Check never see them half replaced.
    /// </summary>
    private readonly object _cs = new object();

    /// <summary>
    /// Starts true and is cleared only in OnStopped, so IsRunning reports true until the
    /// asynchronous stop has completed.
    /// </summary>
    private volatile bool _isChanged = true;

    private readonly string _parentPath;

    private DcReceiver _dcReceiver;

    private ClassificationPatchSettings _cpSettings;

    /// <summary>
    /// Instance name to database names, both compared case-insensitively; replaced whole on each
    /// Update rather than edited in place.
    /// </summary>
    private Dictionary<string, HashSet<string>> _checkSet;

    /// <summary>
    /// Volatile so a Classify retry loop on another thread sees a stop request without taking the
    /// lock.
    /// </summary>
    private volatile bool _isStopping;

    private readonly CollectLogger _logger;

    private readonly IIxdevoVersionValidator _versionValidator;

    private readonly IEventListener _dcEventListener;

    private IMeter _perfMeter;

    #endregion

    public ClassificationSourceSelector(
        string parentPath,
        IIxdevoVersionValidator versionValidator,
        IEventListener dcEventListener
    )
    {
        _parentPath = parentPath;
        _versionValidator = versionValidator;
        _dcEventListener = dcEventListener;
        _logger = LogHelper.GetDcLogger(parentPath);
    }

    #region Methods

    public void Update(
        List<ServerInfo> servers,
        DataClassificationConfiguration configuration
    )
    {
        ExecuteSafely(
            () => StartSafely(servers, configuration),
            "StartSelector"
        );
    }

    private void StartSafely(
        List<ServerInfo> servers,
        DataClassificationConfiguration configuration
    )
    {
        // Creation and settings update happen inside the lock, so two concurrent Updates cannot
        // both see a null receiver and start two of them.
        lock (_cs)
        {
            if (_dcReceiver == null)
            {
                _dcReceiver = CreateDcReceiver(configuration);
                _dcReceiver.Start();
            }
            else
            {
                _dcReceiver.UpdateSettings(
                    GetDcReceiverSettings(configuration.DcReceiverSettings)
                );
            }

            _checkSet = GetCheckSet(servers);
            _cpSettings = configuration.ClassificationPatchSettings;

            // The previous meter is disposed before its replacement is made, so each Update leaves
            // exactly one live meter.
            _perfMeter?.Dispose();

            _perfMeter = new RuntimeMeter(_logger,
                $"DcClient for: {_parentPath}");
        }

        // Called after the lock is released, once the new lookup set is already in place for any
        // Check the reset triggers.
        _dcReceiver.ResetSources();
    }

    /// <summary>
    /// Servers that share a name, ignoring case, merge into one entry: "SRV1" with database A and
    /// "srv1" with databases a and B give one key "SRV1" holding {A, B}, since the set also ignores
    /// case.
    /// </summary>
    private Dictionary<string, HashSet<string>> GetCheckSet(List<ServerInfo> servers)
    {
        ServerInfo server;
        var checkSet = new Dictionary<string, HashSet<string>>(
            StringComparer.InvariantCultureIgnoreCase
        );

        foreach (ServerInfo nextSrv in servers)
        {
            server = nextSrv;
            if (!checkSet.ContainsKey(server.Name))
            {
                checkSet.Add(
                    server.Name,
                    new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
                );
            }

            var instanceSet = checkSet[server.Name];

            foreach (var database in server.Databases)
            {
                if (!instanceSet.Contains(database))
                {
                    instanceSet.Add(database);
                }
            }
        }

        foreach (KeyValuePair<string, HashSet<string>> kvp in checkSet)
        {
            _logger.TraceInformation(
                $"Instance: {kvp.Key} " +
                $"Databases: {string.Join(",", kvp.Value.ToArray())}"
            );
        }

        return checkSet;
    }

    /// <summary>
    /// Both the instance lookup and the database lookup ignore case, because GetCheckSet builds the
    /// dictionary and sets with an invariant case-insensitive comparer.
    /// </summary>
    public bool Check(string instance, string database)
    {
        var checkResult = false;
        lock (_cs)
        {
            if (_checkSet.ContainsKey(instance) &&
                _checkSet[instance].Contains(database))
            {
                checkResult = true;
            }
        }

        _logger.TraceInformation(
            $"Instance: {instance} " +
            $"Database: {database} " +
            $"Result: {checkResult}"
        );
        return checkResult;
    }

    private ICollection<TaxonomiesInfo> Classify(ICollection<DocumentKey> documents)
    {
        bool isBusy;

        // ToList in CreateQueryList fixes the query objects, so the ones sent to BeginClassify are
        // the same ones read back afterwards; a deferred Select would build fresh queries with no
        // taxonomies.
        var queries = CreateQueryList(documents);

        var startTime = DateTime.UtcNow;
        do
        {
            isBusy = false;
            try
            {
                var asyncResult = _dcReceiver.BeginClassify(
                    queries,
                    null,
                    null
                );

                // A batch that does not finish within BatchTimeout is treated like a busy reply
                // and sent again as a new request.
                if (asyncResult.AsyncWaitHandle.WaitOne(_cpSettings.BatchTimeout))
                {
                    _dcReceiver.EndClassify(asyncResult);
                    // Taxonomies are read back from the same query objects that were passed in,
                    // one result per query, in query order.
                    var result = queries.Select(entry => ConvertQueryToTaxonomies(entry))
                        .ToList();
                    return result;
                }
                isBusy = true;
                _logger.TraceInformation("dcClientBatchTimeout_Timeout");
            }
            catch (BusyException)
            {
                isBusy = true;
                _logger.TraceInformation("dcClientBatchTimeout_Service is busy");
            }

            if (isBusy)
            {
                // Gives up when too little budget is left for another wait: with TotalTimeout 60 s
                // and RetryTimeout 5 s, a busy result after more than 55 s throws.
                if (DateTime.UtcNow - startTime > _cpSettings.TotalTimeout - _cpSettings.RetryTimeout)
                {
                    _logger.TraceError("dcClientBatchTimeout_Time exhausted");
                    throw new TimeoutException("dcClientBatchTimeout_Time exhausted");
                }

                // Sleeps in one-second steps so a stop request is noticed within about a second.
                // The loop runs while the running total is at most RetryTimeout, so RetryTimeout 5
                // s gives six sleeps, about 6 s.
                var retryTimeout = TimeSpan.Zero;
                var oneSecond = TimeSpan.FromMilliseconds(1000);
                do
                {
                    if (_isStopping)
                    {
                        throw new InvalidOperationException("Client is stopping");
                    }

                    retryTimeout = retryTimeout + oneSecond;
                    Thread.Sleep(oneSecond);
                } while (retryTimeout <= _cpSettings.RetryTimeout);
            }
        } while (!_isStopping);

        throw new InvalidOperationException("Client is stopping");
    }

    /// <summary>
    /// Zero forces a refresh and returns every error. Otherwise only errors whose last successful
    /// consumption is older than the given span are returned: with 10 minutes, a target last
    /// consumed 15 minutes ago is reported and one consumed 3 minutes ago is not.
    /// </summary>
    public ICollection<StatusInfo> GetStatus(TimeSpan successful)
    {
        if (successful == TimeSpan.Zero)
        {
            Refresh();
            return _dcReceiver.Errors
                .Select(entry => CreateStatusInfo(entry))
                .ToList();
        }

        var currentTime = DateTime.UtcNow;
        return _dcReceiver.Errors
            .Where(entry => currentTime - entry.LastSuccessfulConsumptionTime > successful)
            .Select(entry => CreateStatusInfo(entry))
            .ToList();
    }

    /// <summary>
    /// A busy reply, whether thrown directly or wrapped as the inner exception of an
    /// AsyncResultException, is only warned about and swallowed. Any other failure is traced and
    /// rethrown to GetStatus.
    /// </summary>
    private void Refresh()
    {
        try
        {
            var result = _dcReceiver.BeginRefresh(null, null);
            // The refresh result is ended through EndRefresh, the call paired with BeginRefresh.
            _dcReceiver.EndRefresh(result);
            _logger.TraceInformation("RefreshCompleted");
        }
        catch (Exception ex)
        {
            if (ex is BusyException)
            {
                Trace.TraceWarning("RefreshBusy");
            }
            else if (ex is AsyncResultException exception)
            {
                if (exception.InnerException is BusyException)
                {
                    Trace.TraceWarning("RefreshBusy");
                }
                else
                {
                    Trace.TraceError($"RefreshFail: {exception.InnerException}");
                    throw;
                }
            }
            else
            {
                Trace.TraceError($"RefreshFail: {ex}");
                throw;
            }
        }
    }

    /// <summary>
    /// Every receiver error becomes a Fatal status; a null target leaves Server and Database null
    /// while the message still comes from LastError.
    /// </summary>
    private StatusInfo CreateStatusInfo(ErrorInfo<ErrorTarget> errorInfo)
    {
        var result = new StatusInfo
        {
            Severity = Severity.Fatal,
            Server = errorInfo.Target?.Instance,
            Database = errorInfo.Target?.Database,
            Message = errorInfo.LastError.Message
        };
        return result;
    }

    public void Stop()
    {
        ExecuteSafely(StopSafely, "StopSelector");
    }

    private void StopSafely()
    {
        RequestStop();
    }

    /// <summary>
    /// The flag is set before stopping the receiver so that Classify loops already running exit
    /// instead of retrying against a receiver being shut down.
    /// </summary>
    public void RequestStop()
    {
        _isStopping = true;

        _dcReceiver.StopAsync(OnStopped);
    }

    public bool IsRunning()
    {
        return _isChanged;
    }

    /// <summary>
    /// Runs as the completion callback of StopAsync; only after this does IsRunning return false.
    /// </summary>
    private void OnStopped()
    {
        _dcReceiver?.Dispose();

        _isChanged = false;
    }

    private Severity Convert(Ellavan.Common.DcLib.SeverityLevel severity)
    {
        // Error maps to Fatal; every other level falls to Warning through the default branch.
        switch (severity)
        {
            // This tree's Ellavan.Common.DcLib.SeverityLevel (043) holds only Warning and Error, so
            // the mapping of its Info to Severity.Information cannot be compiled here.
            case Ellavan.Common.DcLib.SeverityLevel.Error:
                return Severity.Fatal;
            default:
                return Severity.Warning;
        }
    }

    /// <summary>
    /// Builds the connection service, receiver settings and temp folder for this parent path, then
    /// hands them to a new receiver; StartSafely starts it.
    /// </summary>
    private DcReceiver CreateDcReceiver(DataClassificationConfiguration configuration)
    {
        ILog logger = LogHelper.GetDataClassificationLogger(_parentPath);

        IIxdevoService2<Document, ContainerStat<ContainerDetails>> ixdevoService2
            = GetIxdevoService2(configuration, logger);

        var receiverSettings = GetDcReceiverConfiguration(configuration.DcReceiverSettings);
        var tempPath = GetTempPath();

        var dcReceiver = new DcReceiver(
            ixdevoService2,
            tempPath,
            receiverSettings,
            logger
        );
        return dcReceiver;
    }

    private IIxdevoService2<Document, ContainerStat<ContainerDetails>> GetIxdevoService2(
        DataClassificationConfiguration configuration,
        ILog logger)
    {
        if (configuration.UseRestApi)
        {
            GetDcReceiverConfiguration(configuration.DcReceiverSettings);

            var restSettings = configuration.RestApiDcReceiverSettings;

            NetworkCredential netCred;
            // An empty or null domain uses the two-argument credential, so no domain is attached
            // to the account.
            if (string.IsNullOrEmpty(restSettings.Domain))
            {
                netCred = new NetworkCredential(
                    restSettings.Account,
                    restSettings.Password
                );
            }
            else
            {
                netCred = new NetworkCredential(
                    restSettings.Account,
                    restSettings.Password,
                    restSettings.Domain
                );
            }

            var ixdevoService2 = new IxdevoRestApiService2(
                new EllavanRestApi.IxdevoConnection(
                    new EllavanRestApi.IxdevoConnectionSettings(
                        restSettings.ServerUrl,
                        netCred
                    )
                ),
                logger
            );
            return ixdevoService2;
        }
        else
        {
            // Without the REST flag, the command-line API connection is used and no account
            // settings are read.
            var clApiService2 = new IxdevoClApiService2(
                new EllavanClApi.IxdevoConnection(
                    new EllavanClApi.IxdevoConnectionSettings(
                        Guid.Parse("00000000-0000-0000-0000-000000000000")
                    )
                ),
                logger
            );
            return clApiService2;
        }
    }

    private string GetTempPath()
    {
        var tempPath = ConfigurationHelper.GetDataClassificationPath(
            _parentPath
        );
        return tempPath;
    }

    private DcReceiverConfiguration GetDcReceiverConfiguration(
        DcReceiverSettings configuration)
    {
        // The receiver is given this selector as its SourceSelector, together with the shared
        // version validator and the converted settings.
        var receiverConfiguration = new DcReceiverConfiguration()
        {
            SourceSelector = this,
            IxdevoVersionValidator = _versionValidator,
            Settings = GetDcReceiverSettings(configuration)
        };

        return receiverConfiguration;
    }

    /// <summary>
    /// Returns the nullable's value if it has one, otherwise the fallback: null with fallback 5
    /// gives 5, and 3 with fallback 5 gives 3.
    /// </summary>
    private T GetDefaultValue<T>(T? value, T defaultValue)
        where T : struct
    {
        if (!value.HasValue)
        {
            return defaultValue;
        }

        return value.Value;
    }

    private IEnumerable<DocumentQuery> CreateQueryList(ICollection<DocumentKey> documents)
    {
        var queries = documents
            .Select(entry => CreateQuery(entry))
            .ToList();

        return queries;
    }

    /// <summary>
    /// Copies each key field of the document into the query; the document's Path becomes the
    /// query's server, which ConvertQueryToTaxonomies later returns as the result Path.
    /// </summary>
    private DocumentQuery CreateQuery(DocumentKey document)
    {
        var result = new DocumentQuery();
        result.SetServer(document.Path);
        result.SetInstance(document.Instance);
        result.SetDatabase(document.Database);
        result.SetTable(document.Table);
        result.SetSchema(document.Schema);
        result.SetDatabaseId(document.DatabaseId);
        result.SetSchemaId(document.SchemaId);
        result.SetTableId(document.TableId);
        result.SetTimeStamp(document.TimeStamp);
        result.SetTimeStampRange(document.TimeStampRange);

        return result;
    }

    private TaxonomiesInfo ConvertQueryToTaxonomies(DocumentQuery query)
    {
        var result = new TaxonomiesInfo
        {
            Path = query.GetServer()
        };

        result.Taxonomies.AddRange(query.GetTaxonomies());
        return result;
    }

    /// <summary>
    /// Logs entry and exit at debug level; the exit line is written in finally, so it also appears
    /// on failure. Errors are logged and rethrown, so callers still see the original exception.
    /// </summary>
    private T ExecuteSafely<T>(Func<T> method, string methodName)
    {
        T result = default(T);
        Exception exception = null;

        _logger.Debug(LogPrefix + methodName);
        try
        {
            result = method();
        }
        catch (Exception ex)
        {
            exception = ex;
            _logger.TraceError($"{LogPrefix}{methodName} failed with exception {exception}");
            throw;
        }
        finally
        {
            _logger.Debug(LogPostfix + methodName);
        }

        return result;
    }

    /// <summary>
    /// Same wrapping as the generic overload for calls that return nothing, used by Update and
    /// Stop.
    /// </summary>
    private void ExecuteSafely(Action method, string methodName)
    {
        Exception exception = null;

        _logger.Debug(LogPrefix + methodName);
        try
        {
            method();
        }
        catch (Exception ex)
        {
            exception = ex;
            _logger.TraceError($"{LogPrefix}{methodName} failed with exception {exception}");
            throw;
        }
        finally
        {
            _logger.Debug(LogPostfix + methodName);
        }
    }

    #endregion
}
