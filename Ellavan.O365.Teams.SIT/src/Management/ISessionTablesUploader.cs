/*
 * Holds one session id plus name-to-id maps for object types and properties, which callers extend
 * before each segment's snapshot rows are uploaded.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.SIT.Management
{
    public interface ISessionTablesUploader
    {
        int SessionId { get; }

        Dictionary<string, int> ObjectTypeIdByName { get; }

        Dictionary<string, int> ObjectPropertyIdByName { get; }

        void AddObjectTypes(IReadOnlyDictionary<string, int> objectTypeIdByName);

        void AddObjectProperties(IReadOnlyDictionary<string, int> objectPropertyIdByName);

        void UploadSegment(DbSegment segment);
    }
}
