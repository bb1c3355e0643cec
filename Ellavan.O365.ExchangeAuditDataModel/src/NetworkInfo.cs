/*
 * Holds a workstation name and MAC address, with logon and logoff times, for one network endpoint
 * listed under a Subject. Equality and hashing use only Workstation and MAC, compared
 * case-insensitively, so two entries with different times still compare equal. Equals and
 * GetHashCode call methods on both strings and rely on them being non-null, which is why the
 * constructor starts both as empty.
 */
using System;
using System.Linq;

namespace Ellavan.O365.ExchangeAuditDataModel
{
    /// <summary>
    /// Represents information about a computer on the network. 
    /// </summary>
     [Serializable]
     public class NetworkInfo
    {
		private string workstation;
		private string mac;
		private DateTime logon;
		private DateTime logoff;

		public NetworkInfo()
        {
            this.Workstation = string.Empty;
            this.MAC = string.Empty;
        }

        /// <summary>
        /// Computer name from which a user accessed an application server.
        /// </summary>  
        public string Workstation
        {
			get { return this.workstation; }
			set { this.workstation = value; }
        }

        /// <summary>
        /// MAC address (Media Access Control address) of NIC associated with network address.
        /// </summary>
        public string MAC
        {
			get { return this.mac; }
			set { this.mac = value; }
        }

        public DateTime Logon
        {
			get { return logon; }
			set { logon = value; }
        }

        public DateTime Logoff
        {
			get { return this.logoff; }
			set { this.logoff = value; }
        }

        public bool IsEmpty()
        {
            // Logon and Logoff are ignored, so an entry with only times set still counts as empty.
            return string.IsNullOrEmpty(this.Workstation) && string.IsNullOrEmpty(this.MAC);
        }

        public override bool Equals(object obj)
        {
            NetworkInfo compared = obj as NetworkInfo;
			if (compared == null)
			{
				return false;
			}
			return Equals(compared);
        }

        public bool Equals(NetworkInfo networkInfo)
        { 
            return this.Workstation.Equals(networkInfo.Workstation, StringComparison.OrdinalIgnoreCase) 
                && this.MAC.Equals(networkInfo.MAC, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lowercasing first lets "PC1" and "pc1", which Equals treats as equal, produce the
            // same hash.
            return this.Workstation.ToLower().GetHashCode() ^ this.MAC.ToLower().GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(Workstation)}: {this.Workstation}, {nameof(MAC)}: {this.MAC}, {nameof(Logon)}: {this.Logon}, {nameof(Logoff)}: {this.Logoff}]";
        }

        public static NetworkInfo CreateUnknownNetworkInfo()
        {
            // Marks an endpoint whose computer is not known. MAC stays empty, but Workstation is
            // non-empty, so IsEmpty returns false.
            return new NetworkInfo { Workstation = Subject.Unknown };
        }
    }
}
