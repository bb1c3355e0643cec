/*
 * Builds the single change processor used for group policy changes by wrapping a fixed, ordered
 * list of six processors in a composite. The registry flag is read on each call, so a changed
 * setting takes effect the next time a processor is created.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// Factory class for initial all processors.
  /// </summary>
  public static class GpChangesProcessorFactory
  {
    /// <summary>
    /// Create group policy change processor.
    /// </summary>
    /// <param name="domainName">The domain name.</param>
    /// <returns>The composite change processor.</returns>
    public static IChangesProcessor CreateChangesProcessor(string domainName)
    {
      // The property-names processor gets the domain name and the inverse of the large data
      // optimization flag.
      var changesProcessor = new List<IChangesProcessor>
                        {
                          new ActiveDirectoryAttributeView(),
                          new AuditCoreActiveDirectoryChangeView(),
                          new InitiatorInfoProcessor(),
                          new GpPropertyNamesProcessor(domainName, !Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.LargeDataOptimizationEnabled),
                          new WhoUpdator(),
                          new IncludeOnlyGpChangeProcessor()
                        };
      var changeReportProcessor = new CompositeChangeProcessor(changesProcessor);
      return changeReportProcessor;
    }
  }
}
