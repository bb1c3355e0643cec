/*
 * Holds fixed settings for the Teams processor: a 4096 buffer size exposed as
 * CopyToArchiveBufferSize, and processor version 1.0.0.0.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    public class TeamsReportConstants
    {
        public static int CopyToArchiveBufferSize => copyToArchiveBufferSize;
        static readonly Version version = new Version(1, 0, 0, 0);
        static readonly int copyToArchiveBufferSize = 4096;

        /// <summary>Processor version</summary>
        public static System.Version Version => version;
    }
}
