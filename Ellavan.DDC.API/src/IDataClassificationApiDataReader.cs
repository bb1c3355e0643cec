/*
 * Declares the reads a data classification API needs: classes, sources, parents of a document
 * object, paged documents filtered by supported sources and classes, and a check for newly
 * classified objects against a status.
 */
using System.Collections.Generic;
using Ellavan.DataClassification;

namespace Ellavan.DDC.API
{
	public interface IDataClassificationApiDataReader
	{
		IEnumerable<DataClassificationClass> ReadClasses();
		HashSet<DataClassificationObject> ReadSources();
		IEnumerable<DataClassificationObject> ReadParentsForDocuments(DataClassificationObject dcObject);
		IEnumerable<DataObjectsResponse> ReadDocuments(int sourceIdentificator, DataClassificationApiSourceStatus apiStatus, int rowCountPerPage, IEnumerable<DataClassificationObject> supportedSources, IReadOnlyCollection<int> supportedClasses);
		bool HasNewClassifiedDataObjects(DataClassificationApiStatus apiStatus, IEnumerable<DataClassificationObject> supportedSources);
	}
}
