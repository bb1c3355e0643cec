/*
 * Exchange-specific snapshot retention. It trims two kinds of Exchange files in the repository
 * base directory, each dated by parsing the snapshot date-time from its name, and then runs the
 * shared retention.
 */
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.RegistryInfoProviders;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Repository
{
    public class ExchangeRepositoryRetentionPolicy : RepositoryRetentionPolicy
    {
        public ExchangeRepositoryRetentionPolicy(Repository repository, int retentionPeriod)
            : base(repository, retentionPeriod)
        {
        }

        public override void PerformRetentionCore()
        {
            Trace.TraceInformation("Executing Exchange repository retention policy");
            // Both passes use the same base directory and date parser; only the file name part
            // differs.
            PerformFileRetention(Repository.BaseDirectory, UntranslatableRes.PartOfName_ExEvt, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformFileRetention(Repository.BaseDirectory, UntranslatableRes.PartOfName_ExMbx, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            // The common retention runs only after both Exchange file passes.
            PerformCommonRetentionInternal();
        }
    }
}
