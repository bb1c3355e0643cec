/*
 * Builds file names for directory-synchronization changes from a timestamp and exposes the dump
 * file name.
 */
using System;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    public class DirSyncChangesManager
    {
        private static readonly string DirSyncChangeFileExtension = ".dat";
        public static readonly string DumpFileName = "changedump.txt";

        public static string ConstructFileName(DateTime dateTime)
        {
            // Joins the AD_Utils base name for the given time and the extension field with a dot
            // between them.
            return string.Format("{0}.{1}", AD_Utils.ConstructFileName(dateTime), DirSyncChangeFileExtension);
        }

    }
}
