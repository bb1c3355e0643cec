/*
 * Passes SPO objects through classification when it is enabled and returns the resulting sequence.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.DataClassification {
    internal interface ISitObjectClassifier {
        IEnumerable<ISpoObject> GetClassifiedObjectsIfEnabled(IEnumerable<ISpoObject> objects);
    }
}
