/*
 * Settable directory device object; its nullable flags and version keep an unset value apart from
 * false or zero, and DeviceMetadata is plain text.
 */
using System;

namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphDevice : IGraphObject
    {
        bool? AccountEnabled { get; set; }
        string DeviceId { get; set; }
        string DeviceMetadata { get; set; }
        int? DeviceVersion { get; set; }
        string DisplayName { get; set; }
        bool? IsCompliant { get; set; }
        bool? IsManaged { get; set; }
        string Manufacturer { get; set; }
        string Model { get; set; }
        string OperatingSystem { get; set; }
        string OperatingSystemVersion { get; set; }
        string ProfileType { get; set; }
        string TrustType { get; set; }
    }
}
