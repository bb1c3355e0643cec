/*
 * Byte-sized flag set of site collection kinds; values combine with bitwise OR.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.Configuration {
    [Flags]
    public enum ScType : byte {
        None = 0x0,
        Default = 0x1,
        Personal = 0x2,
        Admin = 0x4,
        /// <summary>
        /// All sets all eight bits, so it also matches bits beyond Default, Personal and Admin.
        /// </summary>
        All = 0xff
    }
}
