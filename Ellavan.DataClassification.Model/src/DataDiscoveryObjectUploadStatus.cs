/*
 * Upload state of a data discovery object.
 */
namespace Ellavan.DataClassification
{
    public enum DataDiscoveryObjectUploadStatus
    {
        New = 0,

        ToDelete,

        /// <summary>
        /// Explicitly 3; ToDelete is implicitly 1, so 2 has no named member.
        /// </summary>
        IncrementalUpdate = 3,

    }
}
