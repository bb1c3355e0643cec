/*
 * Reads records of a class type T from several data-set accessors as one sequence, with a log
 * writer passed in for the read.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core
{
	public interface IDataSetAccessorReadStrategy  
	{
		IEnumerable<T> GetRecords<T>(IEnumerable<IDataSetAccessor<T>> accessors, IDataSetWriter<LogEventInfo> logWriter) where T : class;
    }
}
