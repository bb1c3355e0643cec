namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
    /// <summary>
    /// Written from its caller (SpoLicenseCounter names the provisioning request whose reply is
    /// missing): the provisioning requests the license count reads.
    /// </summary>
    internal enum RequestType
    {
        ListSubscriptions
    }
}
