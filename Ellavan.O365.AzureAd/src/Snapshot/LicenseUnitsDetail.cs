namespace Ellavan.O365.AzureAd.Snapshot
{
   /// <summary>
   /// These are license unit counts per state, as read from the snapshot.
   /// </summary>
   public class LicenseUnitsDetail
   {
      /// <summary>
      /// Gets or sets amount of Enabled licenses.
      /// </summary>
      public int Enabled { get; set; }

      /// <summary>
      /// Gets or sets amount of Suspended licenses.
      /// </summary>
      public int Suspended { get; set; }

      /// <summary>
      /// Gets or sets amount of Warning licenses.
      /// </summary>
      public int Warning { get; set; }
   }
}
