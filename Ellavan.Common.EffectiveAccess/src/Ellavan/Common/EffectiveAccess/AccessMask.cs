/*
 * Flag values for a 32-bit access mask. The generic rights sit in the top four bits, with
 * MaximumAllowed and AccessSystemSecurity just below them. Standard rights occupy bits 16 to 20,
 * and object-specific rights occupy the low 16 bits.
 */
using System;

namespace Ellavan.Common.EffectiveAccess
{
    [Flags]
    public enum AccessMask : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000,
        MaximumAllowed = 0x02000000,
        AccessSystemSecurity = 0x01000000,
        Synchronize = 0x00100000,
        WriteOwner = 0x00080000,
        WriteDac = 0x00040000,
        ReadControl = 0x00020000,
        Delete = 0x00010000,
        WriteAttributes = 0x00000100,
        ReadAttributes = 0x00000080,
        DeleteChild = 0x00000040,
        Execute = 0x00000020,
        WriteEA = 0x00000010,
        ReadEA = 0x00000008,
        Append = 0x00000004,
        Write = 0x00000002,
        Read = 0x00000001,
        /// <summary>
        /// Sum of Delete, ReadControl, WriteDac and WriteOwner: 0x10000 + 0x20000 + 0x40000 +
        /// 0x80000 = 0xF0000.
        /// </summary>
        StandardRightsRequired = 0x000F0000,
        /// <summary>
        /// These three names have the same value as ReadControl, so they compare equal to it and to
        /// each other.
        /// </summary>
        StandardRightsRead = ReadControl,
        StandardRightsWrite = ReadControl,
        StandardRightsExecute = ReadControl,
        /// <summary>
        /// StandardRightsRequired plus Synchronize (0x00100000).
        /// </summary>
        StandardRightsAll = 0x001F0000,
        SpecificRightsAll = 0x0000FFFF,
    }
}
