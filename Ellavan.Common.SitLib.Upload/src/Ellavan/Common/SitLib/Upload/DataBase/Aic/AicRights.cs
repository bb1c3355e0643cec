/*
 * Allow and deny values held as bytes and sent as the TinyInt columns Allow_Rights and
 * Deny_rights. They are stored exactly as given, with no check on their bits.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    public class AicRights
    {
        private readonly byte allow;
        private readonly byte deny;

        public AicRights(byte allow, byte deny)
        {
            this.allow = allow;
            this.deny = deny;
        }

        public byte Allow
        {
            get
            {
                return this.allow;
            }
        }

        public byte Deny
        {
            get
            {
                return this.deny;
            }
        }
    }
}
