using System.Runtime.CompilerServices;

// Lost with the decompiled tree's assembly attributes: Ellavan.Common.Sit.Collect (056) names this
// assembly's internal SessionHelper and PathSnapshotHolder.
[assembly: InternalsVisibleTo("Ellavan.Common.Sit.Collect")]
