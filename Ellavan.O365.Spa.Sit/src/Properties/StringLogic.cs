// Written from its one caller (RequestLibrary.PrettifyXml): the string resource class whose .resx
// is not in the tree; its one text, the log line for a request template that is not well-formed
// XML, in its plainest form ({0} the template, {1} the error).
namespace Ellavan.O365.Spa.Sit.Properties
{
    internal static class StringLogic
    {
        internal static string BrokenTemplateTracerErrorIn => "Broken request template {0}: {1}";
    }
}
