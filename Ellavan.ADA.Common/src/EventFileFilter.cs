/*
 * Lets an event file pass when the list copied in the constructor holds a file with an equal
 * FileName.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventFileEngine;

internal sealed class EventFileFilter : IFilter<EllaVanEventFile>
{
    private List<EllaVanEventFile> dirSyncResults = new List<EllaVanEventFile>();
    public EventFileFilter(IEnumerable<EllaVanEventFile> dirsyncFiles)
    {
        this.dirSyncResults.AddRange(dirsyncFiles);
    }
    public bool Filter(EllaVanEventFile file)
    {
        // A match makes the result true; when nothing matches, FirstOrDefault yields the default
        // value and the result is false.
        return this.dirSyncResults.FirstOrDefault<EllaVanEventFile>(b =>
        {
            EllaVanEventFile b_asDirSyncFile = b;
            return b_asDirSyncFile.FileName == file.FileName;
        }) != default(EllaVanEventFile);
    }
}
