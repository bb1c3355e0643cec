namespace Ellavan.SQLA.Sit.Upload.Importer.Permissions
{
    /// <summary>
    /// Kinds of securable sub-objects used when importing permissions. The values run 0 to 17 with
    /// no gaps, so keep new members at the end and leave existing numbers unchanged.
    /// </summary>
    enum SecurableSubClasses
    {
        ClrOrMultiStatementTvf = 0,
        InlineTvf = 1,
        SystemTable = 2,
        InternalTable = 3,
        Table = 4,
        TableType = 5,
        View = 6,
        ScalarOrAggregateFunction = 7,
        StoredProcedure = 8,
        ServiceQueue = 9,
        Synonym = 10,
        Sequence = 11,
        SecurityPolicy = 12,
        /// <summary>
        /// Column kinds are split by their parent: table or view, multi-statement TVF, or table
        /// type.
        /// </summary>
        Column = 13,
        MultiStatementTvfColumn = 14,
        TableTypeColumn = 15,
        UserMappedToCertOrKey = 16,
        LoginMappedToCertOrKey = 17,
    }
}
