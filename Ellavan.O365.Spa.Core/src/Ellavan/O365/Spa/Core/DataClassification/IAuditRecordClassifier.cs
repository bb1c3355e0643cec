/*
 * Contract for a classifier step over audit records: it takes a sequence of management API records
 * and a health data provider, passed in as logWriter, and yields a sequence of records of the same
 * type.
 */
using System.Collections.Generic;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.ReflectionLogger;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public interface IAuditRecordClassifier
    {
        IEnumerable<Ellavan.O365.SharePoint.Interfaces.ManagementApi.AuditRecord> GetClassifiedRecordsIfEnabled(
            IEnumerable<Ellavan.O365.SharePoint.Interfaces.ManagementApi.AuditRecord> records, Ellavan.Spa.Common.Core.Health.IHealthDataProvider logWriter);
    }
}
