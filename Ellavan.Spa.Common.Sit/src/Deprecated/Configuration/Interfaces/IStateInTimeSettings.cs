/*
 * Declares state-in-time settings: an enabled flag that groups Lts session, zero-session and
 * database limit settings.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    public interface IStateInTimeSettings
    {
        bool Enabled { get; }

        ILtsSessionSettings LtsSession { get; }

        IZeroSessionSettings ZeroSession { get; }

        IDatabaseLimitsSettings DatabaseLimits { get; }      
    }
}
