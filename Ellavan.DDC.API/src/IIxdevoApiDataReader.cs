/*
 * Declares the reads against the Ixdevo API: sources by an id type, source statistics, container
 * statistics and children by page id, taxonomies, and sensitive documents. Paged calls take a page
 * count and a continuation reference, and the document reads also take the last index rebuild
 * value, with an overload adding a start path.
 */
using System.Collections.Generic;

namespace Ellavan.DDC.API
{
	public interface IIxdevoApiDataReader
	{
		IxdevoApiSourcesResponse ReadSources(int idType);
		IxdevoApiSourceStatResponse ReadSourcesStat();
		IxdevoContainerStatsResponse ReadContainerStats(int pageId);
		/// <summary>
		/// Here the page count and continuation reference are nullable, unlike in the paged
		/// document reads.
		/// </summary>
		IxdevoApiSourcesChildrenResponse ReadSourcesChildren(int pageId, int? pageCount, long? continuationRef);
		IEnumerable<IxdevoDocument> ReadSensitiveDocuments(IEnumerable<IxdevoSource> sources);
		IxdevoApiDocumentsResponse ReadSensitiveDocuments(int? sourceIdentificator, int pageCount, long continuationRef, string lastDatabaseIndexRebuild);
		IxdevoApiDocumentsResponse ReadSensitiveDocuments(int? sourceIdentificator, int pageCount, long continuationRef, string lastDatabaseIndexRebuild, string pageUrlStartPath);
		IxdevoApiTaxonomiesResponse ReadTaxonomies();
	}
}
