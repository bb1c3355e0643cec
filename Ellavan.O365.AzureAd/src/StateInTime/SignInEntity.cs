/*
 * One sign-in identity: its own running Id, the SignInId of its batch, issuer, sign-in type and
 * issuer-assigned id.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
    public class SignInEntity : StateInTimeEntity
    {
        #region Properties

        public long Id { get; set; }

        public long SignInId { get; set; }

        public IssuerEntity Issuer { get; set; }

        public SignInTypeEntity SignInType { get; set; }

        public string IssuerAssignedId { get; set; }

        #endregion
    }
}
