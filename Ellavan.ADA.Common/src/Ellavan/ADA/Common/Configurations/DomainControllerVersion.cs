/*
 * Bit flags for domain controller versions; OR them to describe mixed sets.
 */
using System;

namespace Ellavan.ADA.Common.Configurations
{
    [Flags]
    public enum DomainControllerVersion
    {
        None = 0,
        Win2000 = 1,
        Win2003 = 2,
        Win2008 = 4,
        Win2012 = 16,
        Other = 32
    }
}
