namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    internal static class ObjectPropertyNamesDictionary
    {
        public const string SECURITY_SETTING = "Security Setting";
        public const string POLICY = "Policy";
    }
}
