namespace Ellavan.Powershell
{
    /// <summary>
    /// Constants of the Exchange remote PowerShell session.
    /// </summary>
    public static class PowershellConstants
    {
        /// <summary>
        /// The session configuration that New-PSSession names for on-premises Exchange.
        /// </summary>
        public const string DefaultPowershellSessionConfigName = "Microsoft.Exchange";
    }
}
