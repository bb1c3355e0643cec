namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    /// <summary>
    /// Distinguishes credentials that belong to an account from credentials that belong to an
    /// application.
    /// </summary>
    public enum CredentialsType
    {
        Account,
        Application
    }
}
