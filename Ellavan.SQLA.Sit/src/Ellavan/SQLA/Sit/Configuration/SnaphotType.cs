using System;

namespace Ellavan.SQLA.Sit.Configuration
{
    /// <summary>
    /// Which debug snapshots are written (DebugConfiguration). Written from its callers, which name
    /// Zip (CollectConfiguration's default) and combine SecCollector with Engine (154's default
    /// configuration); the values are flags, one bit each.
    /// </summary>
    [Flags]
    public enum SnaphotType
    {
        Zip = 1,
        SecCollector = 2,
        Engine = 4
    }
}
