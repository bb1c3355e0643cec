namespace Ellavan.ADA.AuditDataModel
{
    using System;
    /// <summary>
    /// Serializable network information of a workstation.
    /// </summary>
    [Serializable]
    public class NetworkInfo
    {
        private string _workstation;
        private string _mac;
        private DateTime _logon;
        private DateTime _logoff;
        /// <summary>
        /// empty ctor
        /// </summary>
        public NetworkInfo()
        {
            // Workstation and MAC start as empty strings so Equals and GetHashCode can call into
            // them without a null check; assigning null later makes those calls throw.
            this.Workstation = string.Empty;
            this.MAC = string.Empty;
        }


        /// <summary>
        /// Getter for/ setter of Workstation
        /// </summary>
        public string Workstation
        {
            get => _workstation;
            set => _workstation = value;
        }


        /// <summary>
        /// Getter for/ setter of MAC
        /// </summary>
        public string MAC
        {
            get => _mac;
            set => _mac = value;
        }


        /// <summary>
        /// Getter for/ setter of LogonTime
        /// </summary>
        public DateTime Logon
        {
            get => _logon;
            set => _logon = value;
        }


        /// <summary>
        /// Getter for/ setter of LogoffTime
        /// </summary>
        public DateTime Logoff
        {
            get => _logoff;
            set => _logoff = value;
        }


        /// <summary>
        /// Returns true when both the workstation and MAC are empty/null.
        /// </summary>
        public bool IsEmpty() => !string.IsNullOrEmpty(Workstation) ? false : string.IsNullOrEmpty(MAC);


        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is NetworkInfo networkInfo ? Equals(networkInfo) : false;


        /// <inheritdoc/>
        public bool Equals(NetworkInfo networkInfo) => Workstation.Equals(networkInfo.Workstation, StringComparison.OrdinalIgnoreCase) && MAC.Equals(networkInfo.MAC, StringComparison.OrdinalIgnoreCase);


        /// <inheritdoc/>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Workstation) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.MAC);


        /// <inheritdoc/>
        public override string ToString() => string.Format("{0}/{1} [{2:U} -> {3:U}]", (object)this.Workstation, (object)this.MAC, (object)this.Logon, (object)this.Logoff);


        /// <summary>
        /// Creates a NetworkInfo with an unknown workstation
        /// </summary>
        public static NetworkInfo CreateUnknownNetworkInfo() => new NetworkInfo()
        {
            Workstation = "unknown"
        };
    }
}
