namespace Ellavan.DDC.SharePointCore
{
  public class SharePointDataClassificationEventsObserver : Ellavan.DataClassification.Core.DataClassificationEventsObserver
  {
    /// <summary>
    /// This passes Restart as the callback, so that a state-in-time upload can restart the
    /// observer's workflow.
    /// </summary>
    protected override void OnUploadSitData()
    {
      InternalUploadSitData(Restart);
    }
  }
}
