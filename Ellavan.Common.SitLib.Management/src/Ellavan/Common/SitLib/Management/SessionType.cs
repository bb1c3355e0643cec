/*
 * Session kinds as single-bit flags, so several can be combined.
 */
using System;

namespace Ellavan.Common.SitLib.Management
{
    [FlagsAttribute]
    public enum SessionType
    {
        STS = 0x1,
        Zero = 0x2,
        LTS = 0x4,
    }
}
