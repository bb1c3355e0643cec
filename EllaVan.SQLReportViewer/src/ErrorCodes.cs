/// <summary>
/// Holds the report-server error code that ReportErrorHandler treats as item-not-found.
/// </summary>
internal static class ErrorCodes {
    
    public static readonly string ItemNotFoundCode;

    static ErrorCodes() {
        ItemNotFoundCode = StringDecoder.LookupString(-310020756);
    }
}
