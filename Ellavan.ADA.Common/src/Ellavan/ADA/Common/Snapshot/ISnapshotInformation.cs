using System;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Describes ISnapshotInformation interface
	/// </summary>
	public interface ISnapshotInformation
	{
		/// <summary>
		/// Gets snapshot file name.
		/// </summary>
		string Name { get; }

        /// <summary>
        /// Gets snapshot collection time
        /// </summary>
        DateTime TimeOfSnapshot { get; }

        /// <summary>
        /// Name of Error.inf log file, relative to container directory
        /// </summary>
	    string ErrorLogName { get; }
	}
}
