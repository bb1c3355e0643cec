/*
 * Reads the file version from a core settings reader's template, not from a settings file in a
 * folder.
 */
using System;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public class DataDiscoveryCoreConfigurationVersion
    {
        public Version ReadFileVersion(IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration> ddcCoreVersionReader)
        {
            return ddcCoreVersionReader.ReadTemplate().FileVersion;
        }
    }
}
