/*
 * Contract that creates an effective access request for an object class.
 */
using Ellavan.Common.EffectiveAccess;

namespace Ellavan.ADA.Common.DBReporting
{
    public interface IAuthzEffectiveAccessRequestProvider
    {
        EffectiveAccessRequest CreateRequest(string objectClass);
    }
}
