/*
 * Orders file paths by the snapshot date and time parsed from each file name, earliest first when
 * sorting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Workflow.Upgrade;

internal sealed class SnapshotFileDateComparer : IComparer<string>
{
	public int Compare(string x, string y)
	{
		DateTime dateTime = FileNameParser.ParseSnapshotDateTime(Path.GetFileName(x));
		DateTime ySnapshotTime = FileNameParser.ParseSnapshotDateTime(Path.GetFileName(y));
		return dateTime.CompareTo(ySnapshotTime);
	}
}
