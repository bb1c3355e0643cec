/*
 * Holds process-wide settings that any code can change: UTF-16 encodings for default, export and
 * import, a flag, and the dump file path and name.
 */
using System;
using Ellavan.ADA.Common;

public static class ReportGlobals
{
    public static System.Text.Encoding DefaultEncoding = System.Text.Encoding.Unicode;
    public static System.Text.Encoding ExportEncoding = System.Text.Encoding.Unicode;
    public static System.Text.Encoding ImportEncoding = System.Text.Encoding.Unicode;

    public static bool FlagEnabled = false;
    public static string DumpFilePath = String.Empty;
    public static string DumpFileName = string.Empty;

    /// <summary>
    /// Asks the shared library for the extension on every call, with no caching.
    /// </summary>
    public static string GetDumpFileExtension()
    {
        string __result = Ellavan.ADA.Common.ADSnaps_Shared_functions.ecr_globals_DumpFileExt();

        return __result;
    }
}
