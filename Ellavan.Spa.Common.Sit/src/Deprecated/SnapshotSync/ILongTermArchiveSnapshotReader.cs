namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents working with long term archive. 
    /// </summary>
    public interface ILongTermArchiveSnapshotReader
    {
        /// <summary>
        /// Returns the snapshot dates available in the long-term archive for the container.
        /// </summary>
        IEnumerable<DateTime> ReadSnapshots(Configuration.Interfaces.IContainerConfiguration configuration);
    }
}
