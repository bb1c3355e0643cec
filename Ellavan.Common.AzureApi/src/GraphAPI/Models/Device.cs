/*
 * Models a directory device, mapping each PascalCase property to a camelCase wire name through its
 * DataMember Name and pointing RelativePath at the devices collection. Value-type members are
 * nullable, so a payload that omits them can be told apart from one that sends false or zero. No
 * constructor is declared, so ObjectType keeps whatever value GraphObject gives it.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System;
    using System.Runtime.Serialization;

    using Ellavan.Common.AzureApi.Common;

    /// <summary>
    /// Represents a Microsoft Graph Device.
    /// </summary>
    [DataContract]
    public class Device : GraphObject, IGraphDevice
    {
        #region Private Fields

        private string _DisplayName;
        private string _DeviceId;
        private string _DeviceMetadata;
        /// <summary>
        /// int? rather than int so a missing deviceVersion reads as null, not 0.
        /// </summary>
        private int? _DeviceVersion;
        private string _Manufacturer;
        private string _Model;
        private string _OperatingSystem;
        private string _OperatingSystemVersion;
        private string _ProfileType;
        private string _TrustType;
        /// <summary>
        /// The three flags below are bool? for the same reason: null means the key was absent,
        /// while false means false was actually sent.
        /// </summary>
        private bool? _AccountEnabled;
        private bool? _IsCompliant;
        private bool? _IsManaged;

        #endregion

        #region Public Properties

        public override string RelativePath
        {
            get
            {
                // Relative segment with a leading slash, the same form the other models return.
                return "/devices";
            }
        }

        [DataMember(Name = "displayName")]
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get => _DeviceId; set => _DeviceId = value; }

        /// <summary>
        /// DeviceMetadata is passed through as an opaque string; nothing here parses it.
        /// </summary>
        [DataMember(Name = "deviceMetadata")]
        public string DeviceMetadata { get => _DeviceMetadata; set => _DeviceMetadata = value; }

        [DataMember(Name = "deviceVersion")]
        public int? DeviceVersion { get => _DeviceVersion; set => _DeviceVersion = value; }

        [DataMember(Name = "manufacturer")]
        public string Manufacturer { get => _Manufacturer; set => _Manufacturer = value; }

        [DataMember(Name = "model")]
        public string Model { get => _Model; set => _Model = value; }

        [DataMember(Name = "operatingSystem")]
        public string OperatingSystem { get => _OperatingSystem; set => _OperatingSystem = value; }

        [DataMember(Name = "operatingSystemVersion")]
        public string OperatingSystemVersion { get => _OperatingSystemVersion; set => _OperatingSystemVersion = value; }

        [DataMember(Name = "profileType")]
        public string ProfileType { get => _ProfileType; set => _ProfileType = value; }

        [DataMember(Name = "trustType")]
        public string TrustType { get => _TrustType; set => _TrustType = value; }

        /// <summary>
        /// Changing any Name here changes the key that is read and written, so the property would
        /// stay null for payloads that still use the old key.
        /// </summary>
        [DataMember(Name = "accountEnabled")]
        public bool? AccountEnabled { get => _AccountEnabled; set => _AccountEnabled = value; }

        [DataMember(Name = "isCompliant")]
        public bool? IsCompliant { get => _IsCompliant; set => _IsCompliant = value; }

        [DataMember(Name = "isManaged")]
        public bool? IsManaged { get => _IsManaged; set => _IsManaged = value; }

        #endregion
    }
}
