/*
 * Orders file paths by the end date parsed from each event file's name, ignoring the directory, so
 * sorting puts the earliest-ending file first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Workflow.Upgrade;

internal sealed class EventFileDateComparer : IComparer<string>
{
	public int Compare(string x, string y)
	{
		DateTime endDateOfEventFile = FileNameParser.GetEndDateOfEventFile(Path.GetFileName(x));
		DateTime endDateOfEventFile2 = FileNameParser.GetEndDateOfEventFile(Path.GetFileName(y));
		return endDateOfEventFile.CompareTo(endDateOfEventFile2);
	}
}
