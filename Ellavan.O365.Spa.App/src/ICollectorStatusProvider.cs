using Ellavan.Spa.Common.Core.Configurations.Nodes;

/// <summary>
///     Поставщик статуса коллектора.
/// </summary>
internal interface ICollectorStatusProvider
{
    /// <summary>
    /// The flag controls whether the status is recomputed; GetCurrentStatus returns the status as
    /// it is held.
    /// </summary>
    CollectorStatus GetStatus(bool refresh);

    CollectorStatus GetCurrentStatus();
}
