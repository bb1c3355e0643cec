/*
 * Internal contract returning sets of objects for a record range, optionally with a last-scan
 * time, plus a separate range read for deletion.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    internal interface IDataObjectsSqlPageReader
    {
        HashSet<DataClassificationObject> ReadPage(int lowerRecord, int higherRecord);
        HashSet<DataClassificationObject> ReadPage(int lowerRecord, int higherRecord, DateTime lastScan);
        HashSet<DataClassificationObject> ReadPageToDelete(int lowerRecord, int higherRecord);
    }
}
