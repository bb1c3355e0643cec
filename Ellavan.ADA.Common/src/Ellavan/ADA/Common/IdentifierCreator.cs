using System;

namespace Ellavan.ADA.Common
{
    /// <summary>Written from its callers: the identifiers given to change records (DuplicateId).</summary>
    public static class IdentifierCreator
    {
        public static Guid CreateGuid()
        {
            return Guid.NewGuid();
        }
    }
}
