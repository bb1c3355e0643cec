/*
 * Contract exposing a set of SQL field names and a string conversion.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IDataObjectsSqlDataRecordFields
    {
        HashSet<string> SqlFields { get; }

        string ConvertTo();
    }
}
