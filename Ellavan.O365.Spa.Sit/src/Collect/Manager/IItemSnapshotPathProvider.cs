/*
 * Provides data and temporary folder locations and a status file name, and builds final, temporary
 * and raw temporary snapshot paths from a time value.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Collect.Manager {
	internal interface IItemSnapshotPathProvider {
		string DataFolder { get; }
		string TempSnapshotFolder { get; }
		string TempRawSnapshotFolder { get; }
		string CollectStatusFilename { get; }
		string GetSnapshotPath( DateTime time );
		string GetTempSnapshotPath( DateTime time );
		string GetTempRawSnapshotPath( DateTime time );
	}
}
