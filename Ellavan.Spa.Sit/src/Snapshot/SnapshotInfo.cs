/*
 * Holds fixed snapshot constants: the buffer size for copying into an archive and the snapshot
 * version, 2.0.0.0.
 */
using System;


namespace Ellavan.Spa.Sit.Snapshot
{

    internal static class SnapshotInfo
    {

        public static int CopyToArchiveBufferSize => _CopyToArchiveBufferSize;
        public static Version Version => _Version;
       
        #region Data

        /// <summary>
        /// 4 * 1024 = 4096 bytes.
        /// </summary>
        private static readonly int _CopyToArchiveBufferSize = 4 * 1024;
        private static readonly Version _Version = new Version(2, 0, 0, 0);

        #endregion

    }

}
