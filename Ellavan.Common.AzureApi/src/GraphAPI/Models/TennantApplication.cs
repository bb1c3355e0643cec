namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Represents a registered application in AAD
  /// </summary>
  public class TennantApplication {
    /// <summary>
    /// Id of the AAD tennant where the application is registered
    /// </summary>
    public readonly string TenantId;

    /// <summary>
    /// Id of the application
    /// </summary>
    public readonly string ApplicationId;

    /// <summary>
    /// Both values are stored as given, without null checks or format validation. They cannot be
    /// changed after construction.
    /// </summary>
    public TennantApplication(string tenantId, string applicationId) {
      TenantId = tenantId;
      ApplicationId = applicationId;
    }

    /// <summary>
    /// Takes the id of the given registration (null when there is none); used by
    /// Ellavan.Common.AzureAPIHelper's ApplicationFactory.
    /// </summary>
    public TennantApplication(string tenantId, Application application)
      : this(tenantId, application?.appId) {
    }
  }
}
