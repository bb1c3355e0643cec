// Lost from the tree; written from their callers (RealTimeProvider, AdEventMatcher,
// AdMapiBasedChangesProvider, SingleSubjectChangeView): copies of a change, and its validity.
using System.IO;
using System.Xml.Serialization;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd
{
    internal static class AzureAdChangeServices
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AzureAdChange));

        /// <summary>A deep copy, made through the change's XML form.</summary>
        public static AzureAdChange Copy(AzureAdChange change)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, change);
                stream.Position = 0;
                return (AzureAdChange)Serializer.Deserialize(stream);
            }
        }

        /// <summary>A copy with a new, empty subject.</summary>
        public static AzureAdChange CopyWithoutSubject(AzureAdChange change)
        {
            var copy = Copy(change);
            copy.Subject = null;
            return copy;
        }

        /// <summary>A copy with no change details and a new, empty subject.</summary>
        public static AzureAdChange CopyWithoutDetailsAndSubject(AzureAdChange change)
        {
            var copy = CopyWithoutSubject(change);
            copy.ChangeDetails.Clear();
            return copy;
        }

        /// <summary>A modification that carries no change detail is no change ("event without changes").</summary>
        public static bool IsValid(AzureAdChange change)
        {
            return change != null && (change.Action != ActionType.Modified || change.ChangeDetails.Count > 0);
        }
    }

    internal static class AzureAdChangeDetailServices
    {
        public static AzureAdChangeDetail Copy(AzureAdChangeDetail detail)
        {
            return new AzureAdChangeDetail(detail);
        }
    }
}
