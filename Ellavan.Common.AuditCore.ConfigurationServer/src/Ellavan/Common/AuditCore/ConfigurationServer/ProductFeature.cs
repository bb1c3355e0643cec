/*
 * Immutable pairing of a feature name with its enabled flag; the constructor rejects a null or
 * empty name with ArgumentException, so FeatureName is never empty.
 */
using System;
namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    public class ProductFeature
    {
        private readonly bool enabled; private readonly string featureName; public ProductFeature(string featureName, bool enabled) { string validatedName; if (!string.IsNullOrEmpty(featureName)) { validatedName = featureName; } else { throw new ArgumentException("featureName"); } this.featureName = validatedName; this.enabled = enabled; }
        public bool Enabled => enabled; public string FeatureName => featureName;
    }
}
