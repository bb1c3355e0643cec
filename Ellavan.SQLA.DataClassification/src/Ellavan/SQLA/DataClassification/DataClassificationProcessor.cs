/*
 * Keeps one ClassificationSourceSelector per moId in a concurrent dictionary and forwards
 * collection, classification, status and stop calls to it. StartCollect creates or updates a
 * selector under a lock, while lookups and RemoveMo read the dictionary without locking. Stop
 * clears the alive flag under that same lock, so no selector can be added afterward, then stops
 * every selector and polls until all finish or the timeout passes. The constructor empties and
 * recreates the SQLite temp directory before any call is served.
 */
using Ellavan.Common.DcLib;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Common.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Ellavan.SQLA.DataClassification
{
    /// <summary>
    /// With InstanceContextMode.Single, one instance serves every call, so all fields are shared by
    /// concurrent requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DataClassificationProcessor : IDataClassification
    {
        private readonly IEventListener _eventListener;
        private readonly IIxdevoVersionValidator _versionValidator;
        private readonly CollectLogger _logger;

        private volatile bool _isAlive = true;
        private readonly ConcurrentDictionary<string, ClassificationSourceSelector> _classificationSvc = new ConcurrentDictionary<string, ClassificationSourceSelector>();
        private readonly object _syncRoot = new object();

        public DataClassificationProcessor(IEventListener eventListener)
        {
            _logger = LogHelper.GetDcLogger();
            _eventListener = eventListener;

            _versionValidator = new VersionValidator(_logger);

            InitializeSqliteWrapper();
        }

        public void StartCollect(string moId, ICollection<ServerInfo> servers, DataClassificationConfiguration config)
        {
            // Holding the lock makes the alive check and GetOrAdd one step, so a Stop that runs at
            // the same time cannot take its snapshot between them and miss a new selector.
            lock (_syncRoot)
            {
                if (!_isAlive)
                    throw new InvalidOperationException("Service was stopped");

                _classificationSvc.GetOrAdd(moId, key => new ClassificationSourceSelector(key, _versionValidator, _eventListener))
                    .Update(servers.ToList(), config);
            }
        }
        
        public ICollection<TaxonomiesInfo> GetClassifications(string moId, ICollection<DocumentKey> dKeys)
        {
            if (_classificationSvc.TryGetValue(moId, out var policySvc))
                return policySvc.GetTaxonomies(dKeys);

            // For an unknown moId, each key yields a TaxonomiesInfo with only its Path set, so the
            // result has one entry per input key.
            return dKeys.Select(dk => new TaxonomiesInfo() { Path = dk.Path }).ToList();
        }

        public ICollection<StatusInfo> GetStatus(string moId, TimeSpan delay)
        {
            if (_classificationSvc.TryGetValue(moId, out var classificationSvc))
                return classificationSvc.GetStatus(delay);

            return new List<StatusInfo>();
        }

        public void RemoveMo(string moId)
        {
            // Removing the selector first means later calls for this moId no longer reach it;
            // RemoveMo does not wait for the stop to finish.
            if (_classificationSvc.TryRemove(moId, out var policySvc))
            {
                if (policySvc.IsRunning())
                    policySvc.Stop();
            }
        }

        public void Stop(TimeSpan timeout)
        {
            var operators = new List<ClassificationSourceSelector>();
            lock (_syncRoot)
            {
                if (!_isAlive)
                    return;

                _isAlive = false;
                // Only the snapshot is taken under the lock; stopping and waiting run outside it,
                // so the lock is not held during the wait.
                operators = _classificationSvc.Values.ToList();
            }

            foreach (var o in operators)
            {
                o.Stop();
            }

            WaitAll(operators, timeout);
        }

        private void InitializeSqliteWrapper()
        {
            string dcTempPath = ConfigurationHelper.GetSQLiteTempPath();
            // Deleting the directory recursively discards temp files from earlier runs; any
            // exception from this propagates out of the constructor.
            if (Directory.Exists(dcTempPath))
                Directory.Delete(dcTempPath, recursive: true);

            Directory.CreateDirectory(dcTempPath);
            Ellavan.Common.DcLib.SQLiteWrappers.SQLiteGlobals.SetTempDir(dcTempPath);
        }

        private void WaitAll(List<ClassificationSourceSelector> svcList, TimeSpan timeout)
        {
            // waitTime counts periods, not real elapsed time: a 1 s timeout allows at most ten 100
            // ms sleeps, and a zero timeout still checks once and may sleep once.
            var waitTime = TimeSpan.Zero;
            var period = TimeSpan.FromMilliseconds(100);
            do
            {
                waitTime += period;
                if (!svcList.All(o => !o.IsRunning()))
                    Thread.Sleep(period);
            }
            while (!svcList.All(o => !o.IsRunning()) && waitTime < timeout);
        }
    }
}
