/*
 * Flag set that selects what a collection gathers; FullMode and CollectListItems share the value
 * 1.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums
{
    [Flags]
    enum CollectMode
    {
        None = 0,
        CollectListItems = 1 << 0,
        FullMode = CollectListItems
    }
}
