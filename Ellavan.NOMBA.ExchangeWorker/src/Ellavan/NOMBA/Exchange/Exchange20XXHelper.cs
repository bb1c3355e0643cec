/*
 * Two enumerations of Exchange server versions: one that separates service packs and includes
 * 2003, and one with only the 2007 to 2019 releases. Both use zero for Unknown.
 */
namespace Ellavan.NOMBA.Exchange
{
    public enum ExtendedExchangeServerVersion
    {
        Unknown = 0,
        Exchange2003 = 1,
        Exchange2007 = 2,
        Exchange2007SP1 = 3,
        Exchange2007SP2 = 4,
        Exchange2007SP3 = 5,
        Exchange2010 = 6,
        Exchange2010SP1 = 7,
        Exchange2010SP2 = 8,
        Exchange2010SP3 = 9,
        Exchange2013 = 10,
        Exchange2016 = 11,
        Exchange2019 = 12
    }

    /// <summary>
    /// The numbers differ from the extended enum, so a plain cast between them maps to the wrong
    /// member; Exchange2010 is 6 there but 2 here.
    /// </summary>
    public enum ExchangeServerVersion
    {
        Unknown = 0,
        Exchange2007 = 1,
        Exchange2010 = 2,
        Exchange2013 = 3,
        Exchange2016 = 4,
        Exchange2019 = 5
    }
}
