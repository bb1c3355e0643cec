/*
 * Maps a legacy service record onto a new ServiceRecord field by field, so stored legacy records
 * can be read as current ones.
 */
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;

/// <summary>
/// Converts legacy service records into current service records
/// </summary>
internal sealed class ServiceRecordConverter : ILegacyTypeConverter<ServiceRecord, LegacyServiceRecord>
{
    public ServiceRecord Convert(LegacyServiceRecord legacyRecord)
    {
        ServiceRecord record = new ServiceRecord()
        {
            Message = legacyRecord.Message,
            Location = legacyRecord.Location,
            Status = legacyRecord.Status,
            ErrorCode = legacyRecord.ErrorCode
        };
        // The legacy ProductModule value is stored in text form through ToString.
        record.ProductModule = legacyRecord.ProductModule.ToString();
        record.Source = legacyRecord.Source;
        record.Registered = legacyRecord.Registered;
        return record;
    }
}
