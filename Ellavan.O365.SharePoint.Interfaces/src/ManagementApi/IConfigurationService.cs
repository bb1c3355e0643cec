namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  /// <summary>
  /// Starts and stops a subscription, where starting reports success as a bool.
  /// </summary>
  public interface IConfigurationService
  {
    bool StartSubscription();

    void StopSubscription();
  }
}
