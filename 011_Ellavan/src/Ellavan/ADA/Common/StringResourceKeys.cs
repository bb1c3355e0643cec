namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its callers: the keys of string resources; each key is its constant's name.
    /// </summary>
    public static class StringResourceKeys
    {
        public const string Exchange_UMEnabled = "Exchange_UMEnabled";
        public const string ObjectPropertyValueModifed_AInitialized_BNotChanged = "ObjectPropertyValueModifed_AInitialized_BNotChanged";
        public const string ObjectPropertyValueModifed_AInitialized_BNotChanged_CBecauseParticularCmdletInvoked = "ObjectPropertyValueModifed_AInitialized_BNotChanged_CBecauseParticularCmdletInvoked";
        public const string ObjectPropertyValuesModifed_ANotInitialized_BChanged = "ObjectPropertyValuesModifed_ANotInitialized_BChanged";
        public const string ObjectPropertyValuesModifed_ANotInitialized_BChanged_CBecauseParticularCmdletInvoked = "ObjectPropertyValuesModifed_ANotInitialized_BChanged_CBecauseParticularCmdletInvoked";
    }
}
