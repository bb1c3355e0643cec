// Stand-ins for the obfuscator's hidden-string classes that this part reads: RestStore3.RestStore4
// (the state-in-time configuration's node names and texts) and DataProcessing.Utils (trace texts
// of the state-in-time configurator). Their classes and encrypted strings are not in the tree. They
// decode nothing: each member returns its own key as text.
internal static class RestStore3
{
    internal static class RestStore4
    {
        internal static class AuditService
        {
            internal static string a7 { get { return "a7"; } }
            internal static string t2 { get { return "t2"; } }
            internal static string t9 { get { return "t9"; } }
            internal static string ub { get { return "ub"; } }
        }

        internal static class ConnectionHandler
        {
            internal static string u8 { get { return "u8"; } }
            internal static string uo { get { return "uo"; } }
            internal static string up { get { return "up"; } }
        }
    }
}

internal static class DataProcessing
{
    internal static class Utils
    {
        internal static string d32 { get { return "d32"; } }
        internal static string d39 { get { return "d39"; } }
        internal static string d55 { get { return "d55"; } }
    }
}
