/*
 * Searches an API status for the first source whose descriptor name equals the supported source's
 * page URL, ignoring case. The match is returned through the out parameter, and success is
 * reported as a bool.
 */
using System.Linq;

namespace Ellavan.DDC.API
{
    using Ellavan.DataClassification;

    /// <summary>
    /// Reads the data classification API status of a supported source
    /// </summary>
    public static class ApiSourceStatusReader
    {
        public static bool TryRead(
            DataClassificationApiStatus apiStatus, 
            DataClassificationObject supportedSource, 
            out DataClassificationApiSourceStatus apiSourceStatus)
        {
            // If nothing matches, apiSourceStatus is null and the method returns false. If several
            // sources match, the first one in ApiSources order is used.
            apiSourceStatus = apiStatus.ApiSources.FirstOrDefault(apiSource => IsSupportedSource(supportedSource, apiSource));

            return apiSourceStatus != null;
        }

        private static bool IsSupportedSource(DataClassificationObject supportedSource, DataClassificationApiSourceStatus apiSource)
        {
            // The comparison is ordinal and case-insensitive, so "Site/A" matches "site/a".
            return supportedSource.PageUrl.Equals(apiSource.ApiSourceDescriptor.SourceName, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
