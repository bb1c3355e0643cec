/*
 * Sorts AAL file paths in ascending order of the write time that FileNameParser reads from each
 * file name, ignoring the directory part.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ellavan.ADA.Workflow.Upgrade;

internal sealed class AalFileNameComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        var timeOfFile = FileNameParser.GetTimeWrittenOfAALFile(Path.GetFileName(x));
        var timeOfOtherFile = FileNameParser.GetTimeWrittenOfAALFile(Path.GetFileName(y));

        return timeOfFile.CompareTo(timeOfOtherFile);
    }
}
