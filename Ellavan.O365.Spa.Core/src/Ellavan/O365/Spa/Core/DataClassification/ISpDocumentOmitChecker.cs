using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    /// <summary>
    /// Incapsulates business logic which decides if item with the document url to be entered into the classifier 
    /// </summary>
    /// <typeparam name="TOmitList">Type to store omit lists</typeparam>
    public interface ISpDocumentOmitChecker<TOmitList>
    {
        /// <summary>
        /// Returns true when the document must be kept out of classification.
        /// </summary>
        bool IsOmitted(string documentUrl, ICollection<TOmitList> omitLists);
    }
}
