namespace Ellavan.ADA.ExchangeServer
{
    /// <summary>
    /// Templates of the short text forms of mailboxes and recipients.
    /// </summary>
    internal static class Strings
    {
        internal const string HyphenDelimited = "- ";

        internal const string RecipientTabDelimited = "{0}\t{1}\t";

        internal const string RecipientOidTabDelimited = "{0}\t{1}";
    }
}
