/*
 * Declares snapshot metadata that carries only the DateTime the snapshot was taken.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Library
{
    using System;

    public interface ISnapshotInformation
    {
        DateTime TimeOfSnapshot { get; }
    }
}
