/*
 * Derives two feature switches from a ContainerConfiguration. Both require IsContainerEnabled, so
 * a disabled container reports both as off whatever its other flags say.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
    internal static class Extensions
    {
        public static bool IsStateInTimeEnabled(this ContainerConfiguration p_containerConfiguration)
        {
            // A null configuration throws here; ReportingSettings is read only when the first two
            // flags are true, because && short-circuits.
            Throw.IfNull(p_containerConfiguration, nameof(p_containerConfiguration));
            return p_containerConfiguration.IsContainerEnabled && p_containerConfiguration.SitReportingEnabled && p_containerConfiguration.ReportingSettings.Enabled;
        }

        public static bool IsAicEnabled(this ContainerConfiguration p_containerConfiguration)
        {
            Throw.IfNull(p_containerConfiguration, nameof(p_containerConfiguration));
            return p_containerConfiguration.IsContainerEnabled && p_containerConfiguration.AicEnabled;
        }
    }
}
