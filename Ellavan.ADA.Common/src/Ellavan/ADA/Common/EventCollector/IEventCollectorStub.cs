/*
 * Declares the operations for collecting event logs from a domain controller: starting collection,
 * copying the resulting files back, running collection remotely and gathering timestamps. Each
 * call names the DC and carries a user name with a SecureString password. Because the stub is
 * disposable, callers release it when done.
 */
using System;
using System.Security;
using System.Windows.Forms;
using Ellavan.ADA.Common.WinAPI.Unsafe.NativeMethods;

namespace Ellavan.ADA.Common.EventCollector
{
    public interface IEventCollectorStub : IDisposable
    {
        void StartLogsCollection(string dcName, string dcSavePath, string omitPath, 
            ADDumperClass.CollectOptions collectOptions, ADDumperClass.ReportOptions reportOption, EventCollectorNativeStub.ADDumperOptions options,
            string user, SecureString password);
        void CopyFilesFromDC(string dcName, string dcSavePath, bool AdevtEnsurance, string user, SecureString password, out string warning);
        /// <summary>
        /// The Ex variant adds an unsigned copyFileLimit and returns a bool in addition to the
        /// warning out parameter.
        /// </summary>
        bool CopyFilesFromDCEx(string dcName, string dcSavePath, bool AdevtEnsurance, UInt32 copyFileLimit,
            string user, SecureString password, out string warning);
	    /// <summary>
	    /// Same as the overload above, but it also returns DcFileCopyStats through an extra out
	    /// parameter.
	    /// </summary>
	    bool CopyFilesFromDCEx(string dcName, string dcSavePath, bool AdevtEnsurance, UInt32 copyFileLimit,
            string user, SecureString password, out string warning, out DcFileCopyStats stats);
        void RemoteCollect(string dcName,
            string dcSavePath, string omitpath, ADDumperClass.CollectOptions collectOptions, ADDumperClass.ReportOptions reportOption, string user, SecureString password, out string warning);
        /// <summary>
        /// Same as the overload above, but it also reports DcEventCollectorStats.
        /// </summary>
        void RemoteCollect(string dcName,
            string dcSavePath, string omitpath, ADDumperClass.CollectOptions collectOptions, ADDumperClass.ReportOptions reportOption, string user, SecureString password, out string warning, out DcEventCollectorStats stats);
        /// <summary>
        /// Writes timestamps to tsFileName; CollectTimeStampsRemote takes the same arguments for
        /// the remote case.
        /// </summary>
        void CollectTimeStamps(string dcName, string tsFileName, string omitPath, string user, SecureString password);
        void CollectTimeStampsRemote(string dcName, string tsFileName, string omitPath, string user, SecureString password);
    }
}
