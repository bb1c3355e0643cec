using Ellavan.Common.SitLib.Upload.DataBase;

#nullable enable
/// <summary>
/// Supplies a new DatabaseOperator on each GetValue call, built from the connection settings and
/// chunk sizes fixed at construction.
/// </summary>
internal sealed class DatabaseOperatorFactory : IValueSupplier<IDatabaseOperator>
{
    private readonly string connectionString;
    private readonly string storedProcedureSchema;
    private readonly int dataRowsChunkSizeBytes;
    private readonly int descriptorsChunkSizeBytes;

    /// <param name="connectionString">SQL-Server ConnectionString</param>
    /// <param name="storedProcedureSchema">Schema prefix for inserter Stored Procedure. "[dbo]" for example.</param>
    /// <param name="descriptorsChunkSizeBytes">Size in bytes of Descriptor Table chunk</param>
    /// <param name="dataRowsChunkSizeBytes">Size in bytes of Data Table chunk</param>
    public DatabaseOperatorFactory(string connectionString, string storedProcedureSchema, int descriptorsChunkSizeBytes, int dataRowsChunkSizeBytes)
        : this(connectionString, storedProcedureSchema)
    {
        this.dataRowsChunkSizeBytes = dataRowsChunkSizeBytes;
        this.descriptorsChunkSizeBytes = descriptorsChunkSizeBytes;
    }

    /// <summary>
    /// Sets only the connection fields; the public constructor chains here and then assigns the
    /// chunk sizes, so every instance has all four fields set.
    /// </summary>
    private DatabaseOperatorFactory(string connectionString, string storedProcedureSchema)
    {
        this.connectionString = connectionString;
        this.storedProcedureSchema = storedProcedureSchema;
    }

    #region IValueSupplier<IDatabaseOperator> Members

    public IDatabaseOperator GetValue()
    {
        // Arguments go in descriptor-then-data order, not the field declaration order.
        return new DatabaseOperator(connectionString, storedProcedureSchema, descriptorsChunkSizeBytes, dataRowsChunkSizeBytes);
    }

    #endregion
}
