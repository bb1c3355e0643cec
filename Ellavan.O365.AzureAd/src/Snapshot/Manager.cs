/*
 * An AzureAdObject with a display name and a mail string added.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
   public class Manager : AzureAdObject
   {
      public string DisplayName { get; set; }

      public string Mail { get; set; }
   }
}
