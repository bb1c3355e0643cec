using System;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// Thrown by DataClassificationApiDataReader when the classification service rebuilt its
    /// database since the last paged request, so the saved paging position no longer holds.
    /// </summary>
    [Serializable]
    public class IxdevoDatabaseRebuiltSinceLastRequestException : Exception
    {
    }
}
