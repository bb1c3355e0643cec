/*
 * Carries one link change between two directory objects; SourceObject and TargetObject start as
 * new AdObject instances, so they are non-null unless a caller assigns null.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;

    internal class DiffQueryLinkChange
    {
        public string InternalDataType { get; set; }

        public AdObject SourceObject { get; set; } = new AdObject();

        public AdObject TargetObject { get; set; } = new AdObject();

        public bool TargetDeleted { get; set; }

        public string AssociationType { get; set; }

        public string DeletionTimestamp { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
