// Stands in for the string resources ErrorMessages of the database job (DatabaseLoader), whose .resx
// was not in the tree. The names are plain in the code; each text is the plain meaning of its name,
// with the placeholders its callers fill. The three column names name the result columns of the
// job's hidden queries by their meaning.
internal static class ErrorMessages
{
    internal const string UnsupportedCast = "Unsupported value {0} of {1}.";
    internal const string DatabaseIsNotOnline = "Database {0} is skipped: its state is {1}.";
    internal const string DatabaseIsInSingleUser = "Database {0} is skipped: its user access is {1}.";
    internal const string DatabaseIsInAvalabilityGroup = "Database {0} is skipped: it is in an availability group ({1}).";
    internal const string DatabaseIsInvalid = "Database {0} is skipped: it is invalid ({1}).";
    internal const string CannotBuildDatabaseInfo = "Cannot read the owner and size of database {0}: {1}";
    internal const string DboId_QueryColumnName = "DboId";
    internal const string DatabaseSize_ColumnName = "DatabaseSize";
    internal const string DatabaseSize_RemoveSuffixString = "MB";
}
