/*
 * Zone values run 0 to 4, with AllZones at 255 (0xFF), outside that run.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum Zone
    {
        Default,

        Intranet,

        Internet,

        Custom,

        Extranet,

        AllZones = 0xFF
    }
}
