/*
 * Lists summary dump files in a folder between two times by pairing a DumpTimeFileManager for that
 * folder with a DumpsFileInfoProvider that receives the range.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common.Repository
{
    public class SummaryDumpsServices
    {
        public static IEnumerable<DumpFileInfo> GetAdSummaryDumpsInfos(Repository repository, DateTime from, DateTime to)
        {
            return GetSummaryDumpsInfos(repository.AdSummaryDumpsDirectory, from, to);
        }


        public static IEnumerable<DumpFileInfo> GetSummaryDumpsInfos(string directory, DateTime from, DateTime to)
        {
            ITimeFileManager realTimeFileManager = GetAdSummaryTimeFileManager(directory);
            // The time manager and the provider are created fresh on every call, so nothing is
            // cached between queries.
            return new DumpsFileInfoProvider(directory, realTimeFileManager, from, to).GetDumps();
        }

        public static ITimeFileManager GetAdSummaryTimeFileManager(string directory)
        {
            return new DumpTimeFileManager(directory);
        }
    }
}
