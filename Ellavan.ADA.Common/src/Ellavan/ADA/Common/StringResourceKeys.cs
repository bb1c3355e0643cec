namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its callers: the keys of string resources; each key is its constant's name.
    /// Format stands for the Ellavan.Auditing.String.Format that ExchangeCmdletProcessor called (a
    /// type named String there made System.String ambiguous in this assembly's files).
    /// </summary>
    public static class StringResourceKeys
    {
        /// <summary>
        /// Formats the resource text of formatKey with the texts of the argument keys; a key with
        /// no text in this assembly's resources stands for itself.
        /// </summary>
        public static string Format(string formatKey, params string[] argumentKeys)
        {
            var arguments = new object[argumentKeys.Length];
            for (int i = 0; i < argumentKeys.Length; i++)
            {
                arguments[i] = GetText(argumentKeys[i]);
            }
            return string.Format(GetText(formatKey), arguments);
        }

        private static string GetText(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture) ?? key;
        }

        public const string Exchange_UMEnabled = "Exchange_UMEnabled";
        public const string ObjectPropertyValueModifed_AInitialized_BNotChanged = "ObjectPropertyValueModifed_AInitialized_BNotChanged";
        public const string ObjectPropertyValueModifed_AInitialized_BNotChanged_CBecauseParticularCmdletInvoked = "ObjectPropertyValueModifed_AInitialized_BNotChanged_CBecauseParticularCmdletInvoked";
        public const string ObjectPropertyValuesModifed_ANotInitialized_BChanged = "ObjectPropertyValuesModifed_ANotInitialized_BChanged";
        public const string ObjectPropertyValuesModifed_ANotInitialized_BChanged_CBecauseParticularCmdletInvoked = "ObjectPropertyValuesModifed_ANotInitialized_BChanged_CBecauseParticularCmdletInvoked";
    }
}
