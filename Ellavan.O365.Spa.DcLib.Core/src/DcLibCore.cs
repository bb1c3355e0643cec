// Written from its callers (120 DataClassification, 123, 124 DcReceiver, 126 SitObjectClassifier): the
// SharePoint Online side of the data classification library.
using System;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.O365.Spa.DcLib.Core
{
    /// <summary>A SharePoint document to classify: its address and its id (may be null).</summary>
    public interface ISpDocumentQuery : IDocumentQuery
    {
        string DocumentUrl { get; }

        string DocumentId { get; }
    }

    /// <summary>Tells whether a document (by its address) is left out of the classification.</summary>
    public interface ISpDocumentOmit
    {
        bool IsOmitted(string url);
    }

    /// <summary>Tells whether a classification source (a site collection address) is taken.</summary>
    public interface ISpSourceSelector
    {
        bool Check(string siteCollectionUrl);
    }

    /// <summary>The receiver's settings, with the interval after which a source is consumed again.</summary>
    public class SpDcReceiverSettings : DcReceiverSettingsBase
    {
        public TimeSpan ReConsumeInterval { get; set; }

        /// <summary>
        /// The base defaults, and a day between two consumptions of one source (inferred: the tree
        /// holds no value for it; the configuration's ReConsumeIntervalSeconds overrides it).
        /// </summary>
        public static void SetDefault(SpDcReceiverSettings dcrs)
        {
            DcReceiverSettingsBase.SetDefault(dcrs);
            dcrs.ReConsumeInterval = TimeSpan.FromHours(24);
        }
    }

    /// <summary>Groups the receiver settings with the rules and the validator it is built with.</summary>
    public class DcReceiverConfiguration
    {
        public SpDcReceiverSettings Settings { get; set; }

        public ISpSourceSelector SourceSelector { get; set; }

        public ISpDocumentOmit DocumentOmit { get; set; }

        public IIxdevoVersionValidator IxdevoVersionValidator { get; set; }
    }
}
