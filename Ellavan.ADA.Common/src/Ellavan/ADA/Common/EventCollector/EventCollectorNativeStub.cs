/*
 * Wraps the native addump library for domain controller event collection. Each public method picks
 * the import by IntPtr.Size: the addump.dll import in a 32-bit process, the addump_x64.dll import
 * otherwise. It passes the SecureString password as a plain string and turns a negative HRESULT
 * into a COMException carrying the native error text. Native error and warning strings come back
 * as unmanaged pointers, which GetStringFromPtrAndFree reads and releases in a finally block
 * before any exception is thrown. Copy and remote collection calls also fill NativeCollectStats
 * and collection times, which UpdateStatistic passes to the statistic manager that the constructor
 * creates and Dispose releases.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using Microsoft.Win32;

namespace Ellavan.ADA.Common.EventCollector
{
    /// <summary>
    /// Aside from that manager, its only instance state is a uint that it passes to the native
    /// calls.
    /// </summary>
    public class EventCollectorNativeStub : IEventCollectorStub, IDisposable
    {
        /// <summary>
        /// Bound by EntryPoint to the StartLogsCollection export, so the Impl suffix only keeps it
        /// apart from the public wrapper; P/Invoke binds arguments by position, so their order must
        /// match the native export exactly.
        /// </summary>
        [DllImport("addump.dll", EntryPoint = "StartLogsCollection", CharSet = CharSet.Unicode)]
        static extern Int32 StartLogsCollectionImpl(
            [MarshalAs(UnmanagedType.LPWStr)] string szObjDN,
            [MarshalAs(UnmanagedType.LPWStr)]string szContainerDN,
            [MarshalAs(UnmanagedType.LPWStr)]string omitPath,
            ADDumperClass.CollectOptions collectOptions,
            ADDumperClass.ReportOptions roOptions,
            [MarshalAs(UnmanagedType.U4)] uint options,
            UInt32 actualTimeInSecs,
            [MarshalAs(UnmanagedType.LPWStr)]string user,
            [MarshalAs(UnmanagedType.LPWStr)]string password,
            out IntPtr error_info,
            [MarshalAs(UnmanagedType.U4)] uint attemptsCount,
            [MarshalAs(UnmanagedType.U4)] uint attemptSleep);

        /// <summary>
        /// Mirrors the native copy statistics struct field by field. With sequential layout, the
        /// order and 64-bit width of each field decide where the native code writes, so reordering
        /// or resizing one field shifts every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct NativeFileCopyStats
        {
            public UInt64 NumFileCopied;
            public UInt64 BytesCopied;
            public UInt64 MsecCopyTime;
            public UInt64 NumFileLeftInQueue;
        }

        /// <summary>
        /// Mirrors the native collection statistics that CopyFilesFromDC and RemoteCollect fill by
        /// ref, so field order and widths must track the native layout. The two reserved fields
        /// hold the offsets of LastEventRecordNumber and LastEventTime, which UpdateStatistic
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct NativeCollectStats
        {
            public UInt64 MsecTotalCollect;
            public UInt64 MsecReadEventLog;
            public UInt64 NumRecordsReaded;
            public UInt64 NumRecordsWrited;
            public Int64 Reserved1;
            public Int64 Reserved2;
            public uint LastEventRecordNumber;
            public uint LastEventTime;

            /// <summary>
            /// Zeros every field so the native side starts from a known state when the struct is
            /// passed by ref.
            /// </summary>
            public void Reset()
            {
                MsecTotalCollect = MsecReadEventLog = NumRecordsReaded = NumRecordsWrited = 0;
                Reserved1 = Reserved2 = 0;
                LastEventRecordNumber = LastEventTime = 0;
            }
        }

        /// <summary>
        /// Cast to uint and passed as the options argument of StartLogsCollection; because Async is
        /// 0 it cannot be tested as a flag and only means the Sync bit is absent.
        /// </summary>
        [Flags]
        public enum ADDumperOptions
        {
            Async = 0,
            Sync = 1
        }

        /// <summary>
        /// The fourth and fifth native parameters are copyFileLimit and options, and the caller
        /// passes copyFileLimit and then 0 into those positions.
        /// </summary>
        [DllImport("addump.dll", CharSet = CharSet.Unicode)]
        private static extern int CopyFilesFromDC(
            [MarshalAs(UnmanagedType.LPWStr)] string szDCName,
            [MarshalAs(UnmanagedType.LPWStr)] string szSavePath,
            [MarshalAs(UnmanagedType.U4)] uint checkAgentState,
            [MarshalAs(UnmanagedType.U4)] uint copyFileLimit,
            [MarshalAs(UnmanagedType.U4)] uint options,
            [MarshalAs(UnmanagedType.LPWStr)] string user,
            [MarshalAs(UnmanagedType.LPWStr)] string password,
            out int pfActionSuccess,
            out IntPtr pszAdevtMessage,
            out IntPtr pszWarning,
            ref NativeFileCopyStats stats,
            ref NativeCollectStats cStat,
            ref Int64 lastCollectionTime,
            ref Int64 debugCollectionTime);

        /// <summary>
        /// Fills cStat and both Int64 times through ref and returns separate unmanaged warning and
        /// error strings; the warning pointer comes before the error pointer in this signature.
        /// </summary>
        [DllImport("addump.dll", CharSet = CharSet.Unicode)]
        static extern int RemoteCollect(
            [MarshalAs(UnmanagedType.LPWStr)]    string szComputer, 
            [MarshalAs(UnmanagedType.LPWStr)]    string szDestPath,
            [MarshalAs(UnmanagedType.LPWStr)] string omitPath,
            ADDumperClass.CollectOptions collectOption,
            ADDumperClass.ReportOptions reportOption,
            uint options,
            UInt32 actualTimeInSecs,
            [MarshalAs(UnmanagedType.LPWStr)]    string user,
            [MarshalAs(UnmanagedType.LPWStr)]    string password,
            out IntPtr warning, 
            out IntPtr error,
            ref NativeCollectStats cStat,
            ref Int64 lastCollectionTime,
            ref Int64 debugCollectionTime);

        /// <summary>
        /// The agent and remote timestamp imports share one signature; the wrappers pass 0 for
        /// options and get back only an error string.
        /// </summary>
        [DllImport("addump.dll", CharSet = CharSet.Unicode)]
        static extern int CollectTimeStampsAgent(
            [MarshalAs(UnmanagedType.LPWStr)]    string szAgentName,
            [MarshalAs(UnmanagedType.LPWStr)]    string szTSFileName,
            [MarshalAs(UnmanagedType.LPWStr)] string omitPath,
            [MarshalAs(UnmanagedType.U4)] uint options,
              [MarshalAs(UnmanagedType.LPWStr)]    string user,
            [MarshalAs(UnmanagedType.LPWStr)]    string password, out IntPtr error);

        [DllImport("addump.dll", CharSet = CharSet.Unicode)]
        static extern int CollectTimeStampsRemote(
            [MarshalAs(UnmanagedType.LPWStr)]    string szAgentName,
            [MarshalAs(UnmanagedType.LPWStr)]    string szTSFileName,
            [MarshalAs(UnmanagedType.LPWStr)] string omitPath,
            [MarshalAs(UnmanagedType.U4)] uint options,
              [MarshalAs(UnmanagedType.LPWStr)]    string user,
            [MarshalAs(UnmanagedType.LPWStr)]    string password, out IntPtr error);

        /// <summary>
        /// Every use goes through the null-conditional operator, so a factory that returns null
        /// turns statistics off instead of causing a failure.
        /// </summary>
        readonly EventCollectionStatisticManager _eventCollectionStatisticManager;
        /// <summary>
        /// Passed unchanged as actualTimeInSecs to the StartLogsCollection and RemoteCollect
        /// imports.
        /// </summary>
        uint _actualTimeInSecs;
        
        /// <summary>
        /// Creates the statistic manager and then calls InitializeStub, so tracing is initialized
        /// before any import can be called on this instance.
        /// </summary>
        public EventCollectorNativeStub(IEventCollectionStatisticManagerFactory statisticManagerFactory)
        {
            _eventCollectionStatisticManager = statisticManagerFactory.CreateStatisticManager();
            InitializeStub();
        }

        /// <summary>
        /// Reads an unmanaged UTF-16 string into dumpError and frees the pointer with FreeHGlobal,
        /// leaving a zero pointer and dumpError untouched. The text is read only when dumpError is
        /// not null, which is why callers start it at string.Empty; the pointer is freed either
        /// way.
        /// </summary>
        private static void GetStringFromPtrAndFree(ref IntPtr ptrAddump, ref string dumpError)
        {
            if (ptrAddump != IntPtr.Zero)
            {
                if (dumpError != null)
                    dumpError = Marshal.PtrToStringUni(ptrAddump);
                Marshal.FreeHGlobal(ptrAddump);
            }
        }

        /// <summary>
        /// Starts log collection on the named controller, passing 3 as attemptsCount and 1013 as
        /// attemptSleep. On a negative HRESULT it records only a try time, using the current UTC
        /// time, before throwing; a successful call records nothing here.
        /// </summary>
        public void StartLogsCollection(string dcName, string dcSavePath, string omitPath, ADDumperClass.CollectOptions collectOptions,
            ADDumperClass.ReportOptions reportOption, ADDumperOptions options,
            string user, SecureString password)
        {
            uint attemptsCount = 3;
            uint attemptSleepTime = 1013;

            Int32 hRes = 0;

            IntPtr ptrAddumpError = new IntPtr(0);
            string addumpError = string.Empty;

            // The finally block frees the native error string even if the import throws, and it
            // runs before the HRESULT check so the text is ready for the exception message.
            try
            {
                // A 4-byte pointer means a 32-bit process, which needs addump.dll; a null
                // SecureString is passed as a null password.
                if (IntPtr.Size == 4)
                    hRes = StartLogsCollectionImpl(dcName, dcSavePath, omitPath, collectOptions, reportOption,
                        (uint)options, _actualTimeInSecs, user, password == null ? null : SecureStringServices.SecureStringToString(password), out ptrAddumpError, attemptsCount, attemptSleepTime);
                else
                    hRes = StartLogsCollectionImpl64(dcName, dcSavePath, omitPath, collectOptions, reportOption,
                        (uint)options, _actualTimeInSecs, user, password == null ? null : SecureStringServices.SecureStringToString(password), out ptrAddumpError, attemptsCount, attemptSleepTime);
            }
            finally
            {
                GetStringFromPtrAndFree(ref ptrAddumpError, ref addumpError);
            }

            // Follows the HRESULT rule: negative values are failures, so 0 and positive codes
            // return normally.
            if (hRes < 0)
            {
                _eventCollectionStatisticManager?.UpdateTryTime(dcName, DateTime.UtcNow);
                throw new System.Runtime.InteropServices.COMException(addumpError, hRes);
            }
        }

        /// <summary>
        /// Shared body of the CopyFilesFromDC overloads. It returns the native action-success flag
        /// and throws COMException on a negative HRESULT. It fills stats only when nothing is
        /// thrown, stamping LastOperationTime with local time.
        /// </summary>
        bool CopyFilesFromDCInternal(string dcName, string dcSavePath, bool checkAgentState, uint copyFileLimit,
            string user, SecureString password, out string warning, out DcFileCopyStats stats)
        {
            stats = new DcFileCopyStats(dcName);
            Int32 hRes = 0;
            bool checkActionSucceed = false;
            warning = string.Empty;

            IntPtr ptrAddumpError = new IntPtr(0);
            IntPtr ptrAddumpWarning = new IntPtr(0);
            string addumpError = string.Empty;

            // The import takes a uint, so the bool is mapped to 1 or 0.
            var checkState = checkAgentState ? 1u : 0;
            NativeFileCopyStats internalStats = new NativeFileCopyStats();
            NativeCollectStats internalCStat = new NativeCollectStats();
            internalCStat.Reset();
            Int64 internalLastCollectionTime = 0;
            Int64 internalDebugCollectionTime = 0;

            try
            {
                internalStats.BytesCopied = 0;
                internalStats.MsecCopyTime = 0;
                internalStats.NumFileLeftInQueue = 0;
                internalStats.NumFileCopied = 0;
                int pfActionSuccessNative;
                // The native code returns error text in pszAdevtMessage and warning text in
                // pszWarning.
                if (IntPtr.Size == 4)
                    hRes = CopyFilesFromDC(dcName, dcSavePath, checkState, copyFileLimit,
                        0, user, password == null ? null : SecureStringServices.SecureStringToString(password),
                        out pfActionSuccessNative, out ptrAddumpError, out ptrAddumpWarning,
                        ref internalStats, ref internalCStat, ref internalLastCollectionTime, ref internalDebugCollectionTime);
                else
                    hRes = CopyFilesFromDC64(dcName, dcSavePath, checkState, copyFileLimit,
                        0, user, password == null ? null : SecureStringServices.SecureStringToString(password),
                        out pfActionSuccessNative, out ptrAddumpError, out ptrAddumpWarning,
                        ref internalStats, ref internalCStat, ref internalLastCollectionTime, ref internalDebugCollectionTime);
                // Any nonzero native value counts as success.
                checkActionSucceed = pfActionSuccessNative != 0;
            }
            finally
            {
                // Both unmanaged strings are freed whether or not the import threw; warning was
                // set to string.Empty above, so its text is copied into the out parameter.
                GetStringFromPtrAndFree(ref ptrAddumpError, ref addumpError);
                GetStringFromPtrAndFree(ref ptrAddumpWarning, ref warning);
            }

            // Statistics are written only when the check succeeded or the call failed. A success
            // with hRes >= 0 records a collection, and hRes < 0 records only a try time. For
            // example, hRes 0 with pfActionSuccess 0 leaves statistics untouched and returns
            // false.
            if (checkActionSucceed || hRes < 0)
                UpdateStatistic(dcName, internalCStat, internalLastCollectionTime, internalDebugCollectionTime, hRes >= 0);
            if (hRes < 0)
                throw new System.Runtime.InteropServices.COMException(addumpError, hRes);

            // Copy counters reach the caller only after the failure check, so after a throw stats
            // holds just the controller name.
            stats.bytesCopied = internalStats.BytesCopied;
            stats.MsecCopyTime = internalStats.MsecCopyTime;
            stats.NumFileCopied = internalStats.NumFileCopied;
            stats.NumFileLeftInQueue = internalStats.NumFileLeftInQueue;
            stats.LastOperationTime = DateTime.Now;

            return checkActionSucceed;
        }

        /// <summary>
        /// Passes a copy limit of 0 and discards both the success flag and the copy statistics.
        /// </summary>
        public void CopyFilesFromDC(string dcName, string dcSavePath, bool checkAgentState, string user, SecureString password, out string warning)
        {
            CopyFilesFromDCInternal(dcName, dcSavePath, checkAgentState, 0, user, password, out warning, out var dcStats);
        }

        /// <summary>
        /// Returns the native success flag but drops the copy statistics.
        /// </summary>
        public bool CopyFilesFromDCEx(string dcName, string dcSavePath, bool checkAgentState,uint copyFileLimit, string user, SecureString password, out string warning)
        {
            return CopyFilesFromDCInternal(dcName, dcSavePath, checkAgentState, copyFileLimit, user, password, out warning, out var dcStats);
        }

        /// <summary>
        /// The only overload that hands the per-controller copy statistics back to the caller.
        /// </summary>
        public bool CopyFilesFromDCEx(string dcName, string dcSavePath, bool checkAgentState, uint copyFileLimit, string user, SecureString password, out string warning, out DcFileCopyStats stats)
        {
            warning = string.Empty;
            return CopyFilesFromDCInternal(dcName, dcSavePath, checkAgentState, copyFileLimit, user, password, out warning, out stats);
        }

        /// <summary>
        /// Runs a remote collection with options 0 and the stored actual time, copying the native
        /// collection counters into stats. Unlike the copy path, this always calls UpdateStatistic,
        /// recording either a success or a try time. That call comes before the COMException for a
        /// negative HRESULT.
        /// </summary>
        public void RemoteCollect(string dcName, string dcSavePath, string omitpath, ADDumperClass.CollectOptions collectOptions,
            ADDumperClass.ReportOptions reportOption,
            string user, SecureString password, out string warning, out DcEventCollectorStats stats)
        {
            warning = string.Empty;
            stats = new DcEventCollectorStats();

            int hRes = 0;

            NativeCollectStats internalCStat = new NativeCollectStats();
            string addumpError = string.Empty;

            IntPtr ptrAddumpError = new IntPtr(0);
            IntPtr ptrAddumpWarning = new IntPtr(0);
            internalCStat.Reset();
            Int64 internalLastCollectionTime = 0;
            Int64 internalDebugCollectionTime = 0;

            try
            {
                if (IntPtr.Size == 4)
                    hRes = RemoteCollect(dcName, dcSavePath, omitpath,
                        collectOptions, reportOption, 0,
                        _actualTimeInSecs, user, SecureStringServices.SecureStringToString(password),
                        out ptrAddumpWarning, out ptrAddumpError, ref internalCStat,
                        ref internalLastCollectionTime, ref internalDebugCollectionTime);
                else
                    hRes = RemoteCollect64(dcName, dcSavePath, omitpath,
                        collectOptions, reportOption, 0,
                        _actualTimeInSecs, user, SecureStringServices.SecureStringToString(password),
                        out ptrAddumpWarning, out ptrAddumpError, ref internalCStat,
                        ref internalLastCollectionTime, ref internalDebugCollectionTime);

                // Counters are copied inside the try, so stats is filled whenever the import
                // returns, even with a failing HRESULT.
                stats.MsecReadEventLog = internalCStat.MsecReadEventLog;
                stats.MsecTotalCollect = internalCStat.MsecTotalCollect;
                stats.NumRecordsReaded = internalCStat.NumRecordsReaded;
                stats.NumRecordsWrited = internalCStat.NumRecordsWrited;
                stats.LastOperationTime = DateTime.Now;
            }
            finally
            {
                GetStringFromPtrAndFree(ref ptrAddumpWarning, ref warning);
                GetStringFromPtrAndFree(ref ptrAddumpError, ref addumpError);
            }

            UpdateStatistic(dcName, internalCStat, internalLastCollectionTime, internalDebugCollectionTime, hRes >= 0);

            if (hRes < 0)
                throw new System.Runtime.InteropServices.COMException(addumpError, hRes);
        }

        /// <summary>
        /// Convenience overload that discards the statistics object.
        /// </summary>
        public void RemoteCollect(string dcName, string dcSavePath, string omitpath, ADDumperClass.CollectOptions collectOptions,
            ADDumperClass.ReportOptions reportOption,
            string user, SecureString password, out string warning)
        {
            DcEventCollectorStats stats = null;
            RemoteCollect(dcName, dcSavePath, omitpath, collectOptions, reportOption, user, password, out warning, out stats);
        }

        #region TimeStamps collecting functions

        /// <summary>
        /// Writes timestamps to tsFileName through the agent import with options 0. A negative
        /// HRESULT becomes a COMException with the native error text, and no statistics are
        /// recorded.
        /// </summary>
        public void CollectTimeStamps(string dcName, string tsFileName, string omitPath, string user, SecureString password)
        {
            var hRes = 0;
            IntPtr ptrAddumpError = new IntPtr(0);
            string addumpError = string.Empty;

            try
            {
                if (IntPtr.Size == 4)
                    hRes = CollectTimeStampsAgent(dcName, tsFileName, omitPath,0,
                       user, password == null ? null : SecureStringServices.SecureStringToString(password), out ptrAddumpError);
                else
                    hRes = CollectTimeStampsAgent64(dcName, tsFileName, omitPath, 0,
                       user, password == null ? null : SecureStringServices.SecureStringToString(password), out ptrAddumpError);
            }
            finally
            {
                GetStringFromPtrAndFree(ref ptrAddumpError, ref addumpError);
            }

            if (hRes < 0)
                throw new System.Runtime.InteropServices.COMException(addumpError, hRes);
        }

        /// <summary>
        /// Same flow as CollectTimeStamps, but through the CollectTimeStampsRemote imports.
        /// </summary>
        public void CollectTimeStampsRemote(string dcName, string tsFileName, string omitPath, string user, SecureString password)
        {
            var hRes = 0;
            IntPtr ptrAddumpError = new IntPtr(0);
            string addumpError = string.Empty;

            try
            {
                if (IntPtr.Size == 4)
                    hRes = CollectTimeStampsRemote(dcName, tsFileName, omitPath,0,
                       user, SecureStringServices.SecureStringToString(password), out ptrAddumpError);
                else
                    hRes = CollectTimeStampsRemote64(dcName, tsFileName, omitPath, 0,
                        user, SecureStringServices.SecureStringToString(password), out ptrAddumpError);
            }
            finally
            {
                GetStringFromPtrAndFree(ref ptrAddumpError, ref addumpError);
            }

            if (hRes < 0)
                throw new COMException(addumpError, hRes);
        }
        #endregion

        #region Private Interface

        /// <summary>
        /// Turns native collection results into statistic manager calls. The success and try times
        /// both come from debugCollectionTime read as a UTC Windows file time, so 0 maps to
        /// 1601-01-01 UTC. On success, a run that read no records calls UpdateSuccessTime and one
        /// that read records calls Update; on failure only the try time changes.
        /// </summary>
        void UpdateStatistic(string dcName, NativeCollectStats cStat, Int64 lastCollectionTime, Int64 debugCollectionTime, bool result)
        {
            DateTime lastCollectionDateTime = DateTime.FromFileTimeUtc(debugCollectionTime);
            if (result)
            {
                DcEventCollectionStatistic newArgs = new DcEventCollectionStatistic()
                {
                    DomainControllerName = dcName,
                    LastSuccessCollection = lastCollectionDateTime,
                    LastCollectionTry = lastCollectionDateTime,
                    LastEventRecordNumber = cStat.LastEventRecordNumber.ToString(),
                    LastEventTime = Utils.DateTimeUtils.DWORDToTime(cStat.LastEventTime)
                };
                if (cStat.NumRecordsReaded == 0)
                    _eventCollectionStatisticManager?.UpdateSuccessTime(newArgs);
                else
                    _eventCollectionStatisticManager?.Update(newArgs);
            }
            else
                _eventCollectionStatisticManager?.UpdateTryTime(dcName, lastCollectionDateTime);
        }

        /// <summary>
        /// Called from the constructor, so tracing initialization runs once for each instance
        /// created.
        /// </summary>
        private static void InitializeStub()
        {
            ADDumperClass.InitTracing();
        }


        #endregion

        /// <summary>
        /// Releases only the statistic manager.
        /// </summary>
        public void Dispose()
        {
            _eventCollectionStatisticManager?.Dispose();
        }

        #region x64 imports

        /// <summary>
        /// The 64-bit imports are bound by EntryPoint to the same export names in addump_x64.dll.
        /// Their signatures must match the 32-bit ones, because each wrapper passes the same
        /// arguments to both.
        /// </summary>
        [DllImport("addump_x64.dll", EntryPoint = "StartLogsCollection", CharSet = CharSet.Unicode)]
        public static extern Int32 StartLogsCollectionImpl64(
            [MarshalAs(UnmanagedType.LPWStr)]  string szObjDN,
            [MarshalAs(UnmanagedType.LPWStr)]  string szContainerDN,
            [MarshalAs(UnmanagedType.LPWStr)]  string omitPath,
            ADDumperClass.CollectOptions collectOptions,
            ADDumperClass.ReportOptions   roOptions,
            [MarshalAs(UnmanagedType.U4)]      uint    options,
            UInt32                                     actualTimeInSecs,
            [MarshalAs(UnmanagedType.LPWStr)]  string  user,
            [MarshalAs(UnmanagedType.LPWStr)]  string password,
            out IntPtr                                 error_info,
            [MarshalAs(UnmanagedType.U4)]      uint    attemptsCount,
            [MarshalAs(UnmanagedType.U4)]      uint    attemptSleep);

        /// <summary>
        /// Takes the same ref structs as the 32-bit import, so both libraries must share the
        /// NativeFileCopyStats and NativeCollectStats layouts.
        /// </summary>
        [DllImport("addump_x64.dll", EntryPoint = "CopyFilesFromDC", CharSet = CharSet.Unicode)]
        private static extern int CopyFilesFromDC64(
            [MarshalAs(UnmanagedType.LPWStr)]  string  szDCName,
            [MarshalAs(UnmanagedType.LPWStr)]  string  szSavePath,
            [MarshalAs(UnmanagedType.U4)]      uint    checkAgentState,
            [MarshalAs(UnmanagedType.U4)]      uint    copyFileLimit,
            [MarshalAs(UnmanagedType.U4)]      uint    options,
            [MarshalAs(UnmanagedType.LPWStr)]  string  user,
            [MarshalAs(UnmanagedType.LPWStr)]  string  password,
            out int                                     pfActionSuccess,
            out IntPtr                                  pszAdevtMessage,
            out IntPtr                                  pszWarning,
            ref   NativeFileCopyStats                   stats,
            ref   NativeCollectStats                    cStat,
            ref   Int64                                 lastCollectionTime,
            ref   Int64                                 debugCollectionTime);

        [DllImport("addump_x64.dll", EntryPoint = "RemoteCollect", CharSet = CharSet.Unicode)]
        static extern int RemoteCollect64(
            [MarshalAs(UnmanagedType.LPWStr)]  string  szComputer,
            [MarshalAs(UnmanagedType.LPWStr)]  string  szDestPath,
            [MarshalAs(UnmanagedType.LPWStr)]  string  omitPath,
            ADDumperClass.CollectOptions collectOption,
            ADDumperClass.ReportOptions   reportOption,
            uint                                       options,
            UInt32                                     actualTimeInSecs,
            [MarshalAs(UnmanagedType.LPWStr)]  string  user,
            [MarshalAs(UnmanagedType.LPWStr)]  string  password,
            out IntPtr                                 warning,
            out IntPtr                                 error,
            ref   NativeCollectStats                   cStat,
            ref   Int64                                lastCollectionTime,
            ref   Int64                                debugCollectionTime);

        [DllImport("addump_x64.dll", EntryPoint = "CollectTimeStampsAgent", CharSet = CharSet.Unicode)]
        static extern int CollectTimeStampsAgent64(
            [MarshalAs(UnmanagedType.LPWStr)]  string  szAgentName,
            [MarshalAs(UnmanagedType.LPWStr)]  string  szTSFileName,
            [MarshalAs(UnmanagedType.LPWStr)]  string  omitPath,
            [MarshalAs(UnmanagedType.U4)]      uint    options,
            [MarshalAs(UnmanagedType.LPWStr)]  string  user,
            [MarshalAs(UnmanagedType.LPWStr)]  string  password, out IntPtr error);

        [DllImport("addump_x64.dll", EntryPoint = "CollectTimeStampsRemote", CharSet = CharSet.Unicode)]
        static extern int CollectTimeStampsRemote64(
            [MarshalAs(UnmanagedType.LPWStr)]  string  szAgentName,
            [MarshalAs(UnmanagedType.LPWStr)]  string  szTSFileName,
            [MarshalAs(UnmanagedType.LPWStr)]  string  omitPath,
            [MarshalAs(UnmanagedType.U4)]      uint    options,
            [MarshalAs(UnmanagedType.LPWStr)]  string  user,
            [MarshalAs(UnmanagedType.LPWStr)]  string  password, out IntPtr error);
        #endregion
    }
}
