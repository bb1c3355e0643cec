/*
 * Supplies an effective-access request that is the same for every objectClass passed in: one
 * Primary-level object entry.
 */
namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    using System;

    using Ellavan.Common.EffectiveAccess;

    public class AuthzEffectiveAccessRequestSchemaProvider : IAuthzEffectiveAccessRequestProvider
    {
        public EffectiveAccessRequest CreateRequest(string objectClass)
        {
            // The Entries initializer has no new, so it adds to the collection that
            // EffectiveAccessRequest already holds. The result is one entry with ObjectId
            // Guid.Empty.
            return new EffectiveAccessRequest
            {
                Entries =
                    {
                        new ObjectType
                        {
                            ObjectId = Guid.Empty,
                            Level = ObjectTypeLevel.Primary
                        }
                    }
            };
        }
    }
}
