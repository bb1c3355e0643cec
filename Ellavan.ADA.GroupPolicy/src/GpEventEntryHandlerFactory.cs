using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// The event entry handler factory for group policy.
  /// </summary>
  public class GpEventEntryHandlerFactory : IEventEntryHandlerFactory
  {
    /// <summary>
    /// These settings are stored for use by handlers this factory creates; the constructor does not
    /// check them for null.
    /// </summary>
    private readonly ScopeCommonSettings _scopeItemsSettings;
    private readonly Repository _repository;
    private readonly AdCollectorSettings _adCollectorSettings;

    /// <summary>
    /// Initializes a new instance of the <see cref="GpEventEntryHandlerFactory"/> class.
    /// </summary>
    /// <param name="scopeItemSettings">The common collector settings.</param>
    /// <param name="repository">The active directory repository settings.</param>
    /// <param name="adCollectorSettings">The AD collector settings.</param>
    public GpEventEntryHandlerFactory(
      ScopeCommonSettings scopeItemSettings,
      Repository repository,
      AdCollectorSettings adCollectorSettings
      )
    {
      // Arguments are kept as given, without copying or validation.
      _scopeItemsSettings = scopeItemSettings;
      _repository = repository;
      _adCollectorSettings = adCollectorSettings;
    }

    /// <summary>
    /// Built as the AD factory builds its handlers: the directory service access events and the
    /// event-based handler write into the same changes list.
    /// </summary>
    public IEventEntryHandler GetForwardEventHandler(IList<ADChangeElem> changes)
    {
      return new EventEntryCompositeHandler(new IEventEntryHandler[]
      {
        new DirectoryServiceAccessEntryHandler(_scopeItemsSettings.Name, _repository, changes),
        new EventBasedEntryHandler(
          new EventBasedChangesContainer(changes),
          new DeletedObjectsSearcher(_scopeItemsSettings.Name),
          _adCollectorSettings.GenerateChangesFromAllSpecialEvents,
          Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership,
          _adCollectorSettings.GenerateChangesFromMembershipEvents,
          _adCollectorSettings.GenerateChangesFromAccountManagementEvents)
      });
    }

    /// <summary>
    /// Backward handling keeps the same pair with the collector flags off.
    /// </summary>
    public IEventEntryHandler GetBackwardEventHandler(IList<ADChangeElem> changes)
    {
      return new EventEntryCompositeHandler(new IEventEntryHandler[]
      {
        new DirectoryServiceAccessEntryHandler(_scopeItemsSettings.Name, _repository, changes),
        new EventBasedEntryHandler(
          new EventBasedChangesContainer(changes),
          new DeletedObjectsSearcher(_scopeItemsSettings.Name),
          false,
          Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership,
          false,
          false)
      });
    }
  }
}
