/*
 * Deletes *.report files in the top level of a directory when the part of the name before the last
 * '-' parses as a full UTC underscore timestamp earlier than the cutoff. Matches are collected
 * first and then deleted. If the directory is missing, the method only logs and returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;

internal sealed class TimestampedFileCleaner
{
    private readonly DateTime _shortTermDate;
    private readonly string _azureAdPath;

    public TimestampedFileCleaner(string azureAdPath, DateTime shortTermDate)
    {
        _shortTermDate = shortTermDate;
        _azureAdPath = azureAdPath;
    }

    public void DeleteOldBatchFiles()
    {
        Trace.TraceInformation($@"Azure AD report cleaner is starting. Removing all files with creation date prior to {_shortTermDate}");

        if (!Directory.Exists(_azureAdPath))
        {
            Trace.TraceInformation("Directory '" + _azureAdPath + "' does not exist.");
            return;
        }

        var filesToDelete = new List<string>();

        var files = Directory.GetFiles(_azureAdPath, @"*.report");

        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            // Uses the last '-', so earlier hyphens stay part of the timestamp text.
            var separatorIndex = fileName.LastIndexOf('-');

            // separatorIndex > 0 skips names without a '-' and names that start with one, since
            // either would leave no timestamp text.
            if (separatorIndex > 0 && DateTimeFunctions.TryParseFullUtcUnderscoreString(fileName.Substring(0, separatorIndex), out var fileDate) && fileDate < _shortTermDate)
                filesToDelete.Add(file);
        }

        var filesCount = 0;

        foreach (var file in filesToDelete)
        {
            // Counts files handed to DeleteFileSafe, incremented before each call.
            filesCount++;
            FileHelper.DeleteFileSafe(file);
        }

        Trace.TraceInformation($"{ filesCount } obsolete report dump files were deleted."); 
    }
}
