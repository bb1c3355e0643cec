/*
 * Wraps another IIxdevoApiDataReader and checks the QsVersion of each response against a minimum
 * supported version before returning it. Each call is forwarded to the wrapped reader first; the
 * version string from the response is then parsed and compared, and InvalidIxdevoVersionException
 * is thrown if it is lower. The ReadSensitiveDocuments overload that takes sources is passed
 * through with no check.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DDC.API
{
	public class VersionValidatorApiAccessor : IIxdevoApiDataReader
	{
		/// <summary>
		/// Minimum version, built once for the type from a resource lookup; responses reporting a
		/// lower version are rejected.
		/// </summary>
		private static readonly Version MinIxdevoSupportedVersion = new Version(ResourceLookup.bt(-557921573));
		private readonly IIxdevoApiDataReader _apiDataReader;
		private IIxdevoApiDataReader ApiDataReader => _apiDataReader;

		public VersionValidatorApiAccessor(IIxdevoApiDataReader apiDataReader)
		{
			_apiDataReader = apiDataReader;
		}
		/// <summary>
		/// The Version constructor throws on a null or malformed string, so an unparsable QsVersion
		/// also fails the call. Only a strictly lower version is rejected, and parts compare in
		/// order: 2.0.5 is lower than 2.1 because minor parts decide before build, and 2.1 is lower
		/// than 2.1.0 because a missing build counts as lower.
		/// </summary>
		private void ValidateVersion(string qsVersion)
		{
			var version = new Version(qsVersion);
			if (MinIxdevoSupportedVersion > version)
				throw new InvalidIxdevoVersionException();
		}
		public IxdevoContainerStatsResponse ReadContainerStats(int pageId)
		{
			// The wrapped call runs first, so its exceptions surface before any version check, and
			// a rejected response is never returned.
			var response = ApiDataReader.ReadContainerStats(pageId);
			ValidateVersion(response.QsVersion);
			return response;
		}

		public IEnumerable<IxdevoDocument> ReadSensitiveDocuments(IEnumerable<IxdevoSource> sources)
		{
			// Returns the wrapped reader's result directly, without reading any version.
			return ApiDataReader.ReadSensitiveDocuments(sources);
		}

		public IxdevoApiDocumentsResponse ReadSensitiveDocuments(int? sourceIdentificator, int pageCount, long continuationRef, string lastDatabaseIndexRebuild)
		{
			var response = ApiDataReader.ReadSensitiveDocuments(sourceIdentificator, pageCount, continuationRef, lastDatabaseIndexRebuild);
			ValidateVersion(response.QsVersion);
			return response;
		}
		public IxdevoApiDocumentsResponse ReadSensitiveDocuments(int? sourceIdentificator, int pageCount, long continuationRef, string lastDatabaseIndexRebuild, string pageUrlStartPath)
		{
			var response = ApiDataReader.ReadSensitiveDocuments(sourceIdentificator, pageCount, continuationRef, lastDatabaseIndexRebuild, pageUrlStartPath);
			ValidateVersion(response.QsVersion);
			return response;
		}

		public IxdevoApiSourcesResponse ReadSources(int idType)
		{
			var response = ApiDataReader.ReadSources(idType);
			ValidateVersion(response.QsVersion);
			return response;
		}

		public IxdevoApiSourcesChildrenResponse ReadSourcesChildren(int pageId, int? pageCount, long? continuationRef)
		{
			var response = ApiDataReader.ReadSourcesChildren(pageId, pageCount, continuationRef);
			ValidateVersion(response.QsVersion);
			return response;
		}

		public IxdevoApiSourceStatResponse ReadSourcesStat()
		{
			var response = ApiDataReader.ReadSourcesStat();
			ValidateVersion(response.QsVersion);
			return response;
		}

		public IxdevoApiTaxonomiesResponse ReadTaxonomies()
		{
			var response = ApiDataReader.ReadTaxonomies();
			ValidateVersion(response.QsVersion);
			return response;
		}
	}
}
