/*
 * Builds a PolicyVersionDetail from an AD change whose new value holds a numeric policy version,
 * reusing the shared base conversion for both the change record and its guid.
 */
using Ellavan.ADA.Common;
using System;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class PolicyVersionDetailConvertor
    {
        /// <summary>
        /// Converts the specified change.
        /// </summary>
        /// <param name="change">The change.</param>
        /// <param name="details">The details.</param>
        /// <returns></returns>
        public static PolicyVersionDetail ConvertTo(ADChangeElem change, ADChangeDetails details)
        {
            var gpChange = GroupPolicyChangeConvertor.ConvertTo(change);
            int versionNumber;
            // If the new value is not a valid integer, versionNumber stays 0 and
            // GroupPolicyVersion.Parse receives 0.
            int.TryParse(details.strNewVal, out versionNumber);
            var version = GroupPolicyVersion.Parse(versionNumber);
            return new PolicyVersionDetail { PolicyId = new Guid(gpChange.strGPOGuid), Change = gpChange, Version = version };
        }
    }
}
