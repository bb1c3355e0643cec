namespace Ellavan.ADA.Common.Configurations
{
    /// <summary>
    /// The Exchange server versions ExchangeConfiguration and ExchangeFilter compare server versions with: the
    /// leading text of an Exchange server's version string (its serialNumber attribute) for each release.
    /// </summary>
    public partial class ExchangeConfiguration
    {
        public const string Exchange2003Version = "Version 6.5";
        public const string Exchange2007Version = "Version 8.";
        public const string Exchange2010Version = "Version 14.";
        public const string Exchange2010RC2Version = "Exchange2010RC2Version";
        public const string Exchange2016Version = "Version 15.1";
    }
}
