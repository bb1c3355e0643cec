/*
 * Immutable trustee data: SID, a type byte, a name and a display name, stored without null checks.
 * These fill the SID, Trustee_Type, Trustee_Name and Trustee_DisplayName columns of each uploaded
 * row.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    public class AicTrustee
    {
        private readonly string sid;
        private readonly byte type;
        private readonly string name;
        private readonly string displayName;

        public AicTrustee(string sid, byte type, string name, string displayName)
        {
            this.sid = sid;
            this.type = type;
            this.name = name;
            this.displayName = displayName;
        }

        /// <summary>
        /// Exposes the sid field; it is sent to a VarChar column of length 184.
        /// </summary>
        public string ObjectSid
        {
            get
            {
                return this.sid;
            }
        }

        public byte Type
        {
            get
            {
                return this.type;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }
    }
}
