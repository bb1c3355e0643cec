/*
 * Wraps another state-in-time reader so that opening it runs through ImpersonationWorker with the
 * auditor connection taken from settings. Read and Dispose pass straight to the wrapped reader, so
 * only Open changes behaviour.
 */
using System.Collections.Generic;
using Ellavan.AuditCore.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class StateInTimeDataReader : IStateInTimeDataReader
    {
        private Connection ApplicationConnection { get; set; }
        private IStateInTimeDataReader DdcSitDataReader { get; set; }

        public StateInTimeDataReader(IStateInTimeDataReader ddcSitDataReader, DataDiscoveryUserConfiguration settings)
        {
            // Captured once at construction, so later reassignment of the settings' connection
            // does not change what Open uses.
            ApplicationConnection = settings.EllavanAuditorSettings.Connection;
            DdcSitDataReader = ddcSitDataReader;
        }

        public void Dispose()
        {
            DdcSitDataReader.Dispose();
        }

        public void Open()
        {
            ImpersonationWorker.DoWork(ApplicationConnection, DdcSitDataReader.Open);
        }

        public HashSet<SitDataObject> Read(int lowerRecord, int higherRecord)
        {
            return DdcSitDataReader.Read(lowerRecord, higherRecord);
        }
    }
}
