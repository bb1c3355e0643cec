/*
 * Null-object reader: it always reports that no record name mapping exists, returning false with a
 * null value.
 */
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Configuration
{
    public class EmptyRecordNamesMappingSettingsReader : IRecordNamesMappingSettingsReader
    {
        public bool TryReadRecordNamesMappingSettings(out RecordNamesMapping value)
        {
            value = null;
            return false;
        }
    }
}
