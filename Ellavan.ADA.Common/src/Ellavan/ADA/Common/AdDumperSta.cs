/*
 * Wraps one ADDumperClass instance behind IAddumper and runs each call on a new STA thread,
 * blocking until it finishes. Every public method forwards through Call; those with out results or
 * a return value capture locals in the lambda and copy them out after the join. An exception
 * inside the call is traced and swallowed, so callers get the initial false or 0 values instead of
 * an exception.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Implementation of IAddumper interface using STA-thread for every operation.
    /// </summary>
    public class AdDumperSta : IAddumper
    {
        /// <summary>
        /// Used from every thread Call starts, one thread at a time, since each call is joined
        /// before it returns.
        /// </summary>
        private readonly ADDumperClass dumper = new ADDumperClass(); 

        #region IAddumper Members

        public void GetAuditStatus(string dcName, out bool adAuditingEnabled, out bool accountAuditingEnabled, out bool logonAuditingEnabled)
        {
            // C# lambdas cannot capture out parameters, so locals receive the results and are
            // copied out after Call returns; they stay false if the call throws.
            bool adEnabled = false;
            bool accountEnabled = false;
            bool logonEnabled = false;
            Call(() => dumper.GetAuditStatus(dcName, out adEnabled, out accountEnabled, out logonEnabled));
            adAuditingEnabled = adEnabled;
            accountAuditingEnabled = accountEnabled;
            logonAuditingEnabled = logonEnabled;
        }

        public void GetEventLogStatistics(string dcName, out int oldestRecordDate, out int oldestEventId, out int newestRecordDate, out int newestEventId, out bool eventLogFull)
        {
            int oldestDate = 0;
            int oldestId = 0;
            int newestDate = 0;
            int newestId = 0;
            bool logFull = false;
            // Same pattern: all five outputs keep 0 or false when the call fails.
            Call(() => dumper.GetEventLogStatistics(dcName, out oldestDate, out oldestId, out newestDate, out newestId, out logFull));
            oldestRecordDate = oldestDate;
            oldestEventId = oldestId;
            newestRecordDate = newestDate;
            newestEventId = newestId;
            eventLogFull = logFull;
        }

        public int RollbackRemoveOperation2(string objectDn, string containerDn, string serverName)
        {
            int returnResult = 0;
            // returnResult stays 0 if the call throws, so a failed call also returns 0.
            Call(() => returnResult = dumper.RollbackRemoveOperation2(objectDn, containerDn, serverName));
            return returnResult;
        }

        public int RollbackRemoveOperationForSharedFolder2(string objectDn, string containerDn, string uncName, string serverName)
        {
            int returnResult = 0;
            Call(() => returnResult = dumper.RollbackRemoveOperationForSharedFolder2(objectDn, containerDn, uncName, serverName));
            return returnResult;
        }

        public void SaveADDumpStartingFromDC(string domainDc, string domainDn, string domainCn, string omitPath, string filename, string errLog)
        {
            Call(() => dumper.SaveADDumpStartingFromDC(domainDc, domainDn, domainCn, omitPath, filename, errLog));
        }

        public void SaveADDump(string domainDn, string domainCn, string omitPath, string filename, string errLog)
        {
            Call(() => dumper.SaveADDump(domainDn, domainCn, omitPath, filename, errLog));
        }

        #endregion

        /// <summary>
        /// Starts a fresh thread per call, with its apartment set to STA before Start as the API
        /// requires, and Join blocks the caller until the call ends.
        /// </summary>
        private static void Call(ThreadStart call)
        {
            var thread = new Thread(new ThreadStart(()=>
                                                       {
                                                           try
                                                           {
                                                               call();
                                                           }
                                                           catch (Exception ex)
                                                           {
                                                               Trace.TraceError("Error making call from STA thread: {0}", ex);
                                                           }
                                                       }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
