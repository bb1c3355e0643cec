/*
 * Returns an object's Sid property, or, when it is null or empty, a string built from the object's
 * Guid by AicObject2SidConvertor, setting isCustomSid true in that case only.
 */
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Reader for SID of AIC snapshot object
    /// </summary>
    internal static class AicObjectSidReader
    {
        public static string Read(IObjectPropertiesReadContext ctx, out bool isCustomSid)
        {
            string customSid = ctx.GetPropertyValue(AicPropertyNames.Sid);
            
            isCustomSid = string.IsNullOrEmpty(customSid);

            if (isCustomSid)
            {
                return AicObject2SidConvertor.ConvertTo(ctx.ObjectId);
            }

            return customSid;
        }
    }
}
