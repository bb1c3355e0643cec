/*
 * Passes a record only the first time an equal one is seen, using the record's own
 * case-insensitive equality overload, and stores a clone of each record it passes.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{    
    public class UniqueServiceRecordFilter : IFilter<ServiceRecord>
    {
        private readonly List<ServiceRecord> _recordsViewed;
        
        public UniqueServiceRecordFilter()
        {
            _recordsViewed = new List<ServiceRecord>();
        }

        public bool Filter(ServiceRecord obj)
        {   
            bool result = true;
            // The scan is linear over every stored record, so the cost grows with the number of
            // distinct records passed.
            foreach (ServiceRecord alreadyAddedRecord in _recordsViewed)
            {
                if (obj.Equals(alreadyAddedRecord, StringComparison.OrdinalIgnoreCase, true))
                {
                    result = false;
                    break;
                }
            }
            if (result) _recordsViewed.Add(obj.Clone());
            return result;
        }
    }
}
