// Part of sessioninterfaces, written from its caller (092 SessionUserControl): the characters taken out
// of a report's file name, and the progress text shown while a report's data are gathered.
namespace sessioninterfaces
{
    public static class GlobalVariables
    {
        /// <summary>The separator of the parts of a query.</summary>
        public const char AD_QUERY_SEP = '|';
        /// <summary>The path delimiter, which may not stand in a file name.</summary>
        public const char FileNameDisallowed_char_Replacement_path_delim = '\\';
        public const string Initializing_Data_Collection_Label = "Initializing data collection...";
    }
}
