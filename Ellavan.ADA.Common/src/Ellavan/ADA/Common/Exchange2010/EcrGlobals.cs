/*
 * Holds process-wide settings and fixed constants for writing audit-log dump files: text
 * encodings, test credentials, field delimiters, file extensions and a parameter prefix. The
 * static fields are public and writable, so a change made by any caller applies to every later
 * use.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Data.SqlTypes;
using Ellavan.ADA.Common.Exchange2010.DataCollection;

namespace Ellavan.ADA.Common.Exchange2010
{
    public static class EcrGlobals
    {
        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, so all three dump outputs share one encoding.
        /// </summary>
        public static Encoding EncodingDumpFile = Encoding.Unicode;
        public static Encoding EncodingDumpFileNosrt = Encoding.Unicode;
        public static Encoding EncodingDumpErrorFile = Encoding.Unicode;

        public static bool testUseLogin = false;
        public static string testLogin = String.Empty;
        public static string testPassword = String.Empty;

        // ----- dump/csv file constants
        public const char DUMP_DELIM_FIELD = '#';
        /// <summary>
        /// Field, field-name and property separators each use a distinct single character.
        /// </summary>
        public const char DUMP_DELIM_FIELDNAME = '~';
        public const char DUMP_DELIM_PROPS = ';';
        public const string DUMP_FILE_EXT_NOSORT = ".nsrt";
        public const string DUMP_FILE_EXT_TMPSORT = ".srt";
        public const string DUMP_FILE_EXT_ERR = "_errors.txt";
        public const string DUMP_FILE_EXT_ALL_ERROR = "aal_errors.txt";

        /// <summary>
        /// Unlike the neighbouring constants, the dump extension is obtained from a shared helper
        /// on each call.
        /// </summary>
        public static string DumpFileExt()
        {
            return ADSnaps_Shared_functions.ecr_globals_DumpFileExt();
        }

        public const string AAL_FILE_EXT = "exaal";
        public const string AAL_FOLDER_EXT = ".[AAL]";
        public const string AAL_WHO_PREFIX = "";

        // ----- Shared prefixes
        public const string prefixAALParameter = "(Parameter)";
    }
}
