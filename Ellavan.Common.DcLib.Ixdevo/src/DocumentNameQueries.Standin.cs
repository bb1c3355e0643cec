/// <summary>
/// Stand-in for the store's hidden statements on document names (the schema lines, the three
/// queries DbOperator runs, and the two selects the cleanup fills its temp tables with). The class
/// is not in the tree and, like LabelCatalog and FieldLabels, held only hidden strings: it decodes
/// nothing, each value is its own name as text. The hidden statements are not recreated.
/// </summary>
internal static class DocumentNameQueries
{
    public static readonly string FirstQuery = "DocumentNameQueries.FirstQuery";
    public static readonly string SecondQuery = "DocumentNameQueries.SecondQuery";
    public static readonly string AddName = "DocumentNameQueries.AddName";
    public static readonly string FindIdByName = "DocumentNameQueries.FindIdByName";
    public static readonly string FindNameById = "DocumentNameQueries.FindNameById";
    public static readonly string UnusedDocuments = "DocumentNameQueries.UnusedDocuments";
    public static readonly string UnusedNames = "DocumentNameQueries.UnusedNames";
}
