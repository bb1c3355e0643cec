/*
 * Declares the classifier contract: a document string yields a taxonomy collection and a
 * timestamp.
 */
namespace Ellavan.Spa.DcLib.Utils
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Common.DcLib;
    using Ellavan.O365.Spa.Sit;

    public interface ISitClassifier
    {
        ICollection<Taxonomy> GetTaxList(string doc);
        DateTime GetTimestamp(string doc);
    }
}
