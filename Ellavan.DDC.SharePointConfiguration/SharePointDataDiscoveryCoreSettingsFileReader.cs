// Part of Ellavan.DDC.SharePointConfiguration, missing from the tree; written from its callers (084 DataSourceProvider, 088 UpdateHelperFactory).
using System;
using System.Collections.Generic;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Interfaces;
using Ellavan.DDC.API;

namespace Ellavan.DDC.SharePointConfiguration
{
    /// <summary>
    /// Core settings of the SharePoint data source, "SharePoint DataClassification Core Configuration.ini" in the folder read. The file name is chosen here: the tree names none. A missing
    /// file is written from the template first (file version 1.0.0.0, chosen here; the other
    /// values are the model's defaults).
    /// </summary>
    public class SharePointDataDiscoveryCoreSettingsFileReader : DataDiscoveryCoreSettingsFileReader
    {
        public const string SettingsFileName = "SharePoint DataClassification Core Configuration.ini";
        public const string SettingsFileTemplate = "<DDCCoreSettings><FileVersion>1.0.0.0</FileVersion></DDCCoreSettings>";

        public SharePointDataDiscoveryCoreSettingsFileReader(IRecordNamesMappingSettingsReader mappingSettingsReader, ILogWriter logWriter)
            : base(mappingSettingsReader, SettingsFileName, SettingsFileTemplate, logWriter)
        {
        }
    }
}
