/*
 * Holds a sign-in type, an issuer and an issuer-assigned id as strings.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
   public class Identity
   {
      public string SignInType { get; set; }

      public string Issuer { get; set; }

      public string IssuerAssignedId { get; set; }
   }
}
