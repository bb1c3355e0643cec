namespace Ellavan.Common.AzureApi.Common
{
    /// <summary>
    /// Only Upn and AccountEnabled are read-only here; implementations fill them from service data.
    /// </summary>
    public interface IGraphUser : IGraphObject
    {      
        /// <summary>
        /// The User principal name (UPN) of the user.
        /// </summary>
        string Upn { get; }

        bool? AccountEnabled { get; }
        string UserType { get; set; }
        /// <summary>
        /// Indicates whether this object was synced from on-premise directory. The initial value was null. 
        /// If this property is set to true then this user was synced from on-premise directory.
        /// </summary>
        bool? OnPremisesSyncEnabled { get; set; }
    }
}
