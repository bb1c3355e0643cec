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
  }
}
