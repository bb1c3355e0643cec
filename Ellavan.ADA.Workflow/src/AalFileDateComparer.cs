/*
 * Orders file paths by the end date parsed from each file name, ignoring the directory, so sorting
 * puts the earliest-ending AAL file first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Workflow.Upgrade;

internal sealed class AalFileDateComparer : IComparer<string>
{
	public int Compare(string x, string y)
	{
		DateTime endDateOfAALFile = FileNameParser.GetEndDateOfAALFile(Path.GetFileName(x));
		DateTime endDateOfAALFile2 = FileNameParser.GetEndDateOfAALFile(Path.GetFileName(y));
		return endDateOfAALFile.CompareTo(endDateOfAALFile2);
	}
}
