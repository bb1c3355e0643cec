/// <summary>
/// Prepends the fixed "SId=" key, turning "abc" into "SId=abc" and null into "SId=".
/// </summary>
internal static class StringPrefixHelper
{
    public static string PrefixWith(string parameters)
    {
        var newParams = "SId=";

        return newParams + parameters;
    }
}
