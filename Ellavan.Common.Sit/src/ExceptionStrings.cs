namespace Ellavan.Common.Sit
{
    // Stands in for the string resources of this assembly (ExceptionStrings.resx), which were not
    // decompiled; each text is the plain meaning of its resource name.
    internal static class ExceptionStrings
    {
        internal static string Param_target => "target";
        internal static string Param_Target => "target";
        internal static string Param_converter => "converter";
        internal static string Param_defaultValueProvider => "defaultValueProvider";
        internal static string Param_dictionary => "dictionary";
        internal static string Param_exceptionHandler => "exceptionHandler";
        internal static string Param_function => "function";
        internal static string Param_FactoryFunc => "factoryFunc";
        internal static string Param_instanceCollection => "instanceCollection";
        internal static string Param_lockPolicy => "lockPolicy";
        internal static string Param_Cannotfindprovideridwithspecifiedcontext => "Cannot find provider id with specified context: {0}";
        internal static string Reference_countable_was_released => "Reference countable was released.";
    }
}
