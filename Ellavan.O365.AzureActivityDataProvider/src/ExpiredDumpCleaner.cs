/*
 * Deletes files in the top level of the given directory. A file with the LastRead extension is
 * always deleted. Any other file is deleted only when its name without the extension parses as a
 * timestamp earlier than the cutoff date. Files whose names do not parse are left in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.CoreTransport.Common;

internal sealed class ExpiredDumpCleaner
{
    private readonly DateTime _shortTermDate;
    private readonly string _azureAdPath;

    public ExpiredDumpCleaner(string azureAdPath, DateTime shortTermDate)
    {
        _shortTermDate = shortTermDate;
        _azureAdPath = azureAdPath;
    }

    public void DeleteExpiredDumps()
    {
        Trace.TraceInformation($"Azure AD directory cleaning is starting. Clear all files with creation date prior to {_shortTermDate}.");

        var filesWithDateInNamesCount = 0;

        var filesWithLastReadDateInNamesCount = 0;

        // Directory.GetFiles throws if the directory does not exist; no existence check is made
        // here.
        var files = Directory.GetFiles(_azureAdPath, @"*.*", SearchOption.TopDirectoryOnly);

        foreach (var file in files)
        {
            // Checked before the timestamp test, so these files are removed whatever their date.
            if (StringExtensions.EqualsOrdinalIgnoreCase(Path.GetExtension(file), CoreTransportConstants.LastRead))
            {
                filesWithLastReadDateInNamesCount++;
                FileHelper.DeleteFileSafe(file);
                continue;
            }

            if (!DumpTimeFileManager.TryConvertTimestampToDateTime(Path.GetFileNameWithoutExtension(file), out var fileDate))
                continue;

            // The comparison is strict, so a file stamped exactly at the cutoff is kept.
            if (fileDate >= _shortTermDate)
                continue;

            filesWithDateInNamesCount++;
            FileHelper.DeleteFileSafe(file);
        }

        Trace.TraceInformation($"Azure AD directory cleaning complete. { filesWithDateInNamesCount } files with creation dates in file names, { filesWithLastReadDateInNamesCount } temporary Last Read files were deleted.");
    }
}
