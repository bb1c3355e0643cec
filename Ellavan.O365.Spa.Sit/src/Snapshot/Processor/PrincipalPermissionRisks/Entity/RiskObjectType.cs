/*
 * Bit flags for list item object kinds, which can be combined with |.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Entity
{
    [Flags]
    enum RiskObjectType
    {
        None = 0,
        ListItem = 1,
        ListItemFolder = 2,
        ListItemFile = 4,
        /// <summary>
        /// Value 7, the union of all three bits.
        /// </summary>
        All = ListItem | ListItemFolder | ListItemFile
    }
}
