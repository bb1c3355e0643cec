/*
 * Contract that builds one DataClassificationObject from a data record, a configuration and an
 * index.
 */
using System.Data;

namespace Ellavan.DataClassification.Core
{
    public interface IDataRecordConvertor
    {
        DataClassificationObject ConvertTo(DataDiscoveryConfiguration configuration, IDataRecord reader, int index);
    }
}
