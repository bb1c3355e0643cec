/*
 * Immutable pairing of an alternate URL with its AlternateUrlType, so both travel together as one
 * value. Both are set only by the constructor.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Entity
{
    using Snapshot.Entity.Enums;
    using SharePoint.Audit.Services.Interfaces;

    internal class AlternateUrlWithType
    {
        public AlternateUrlWithType(AlternateUrl alternateUrl, AlternateUrlType type)
        {
            AlternateUrl = alternateUrl;
            Type = type;
        }

        public AlternateUrl AlternateUrl { get; }

        public AlternateUrlType Type { get; }
    }
}
