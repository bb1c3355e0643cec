/*
 * Builds a fixed array of three update helpers, one each for file servers, SharePoint and
 * SharePoint Online. Each helper gets its own core settings reader and its own cache version
 * reader. The record-name mapping reader and the log writer are shared by all three. A caller that
 * enumerates the result sees the helpers in this array order.
 */
using System.Collections.Generic;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.FileServersConfiguration;
using Ellavan.DDC.SharePointConfiguration;
using Ellavan.DDC.SharePointOnlineConfiguration;
using Ellavan.DDC.Update;

internal sealed class UpdateHelperFactory
{
    public static IEnumerable<IUpdateHelper> CreateUpdateHelpers
        (IRecordNamesMappingSettingsReader recordNamesMappingSettingsReader, ILogWriter logWriter)
    {
        return new IUpdateHelper[]
        {
            new FileServersUpdateHelper(new FileServersDataDiscoveryCoreSettingsFileReader(recordNamesMappingSettingsReader, logWriter), new FileServersDataDiscoveryCacheVersionFileReader(logWriter), logWriter),
            new SharePointUpdateHelper(new SharePointDataDiscoveryCoreSettingsFileReader(recordNamesMappingSettingsReader, logWriter), new SharePointDataDiscoveryCacheVersionFileReader(logWriter), logWriter),
            new SharePointOnlineUpdateHelper(new SharePointOnlineDataDiscoveryCoreSettingsFileReader(recordNamesMappingSettingsReader, logWriter), new SharePointOnlineDataDiscoveryCacheVersionFileReader(logWriter), logWriter)
        };
    }
}
