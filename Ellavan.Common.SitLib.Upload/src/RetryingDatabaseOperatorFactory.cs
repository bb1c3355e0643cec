using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Utils;

#nullable enable
/// <summary>
/// Like DatabaseOperatorFactory, but each GetValue call returns a ReportingDatabaseOperator that
/// shares this one retry policy and cancellation token.
/// </summary>
internal sealed class RetryingDatabaseOperatorFactory : IValueSupplier<IDatabaseOperator>
{
    private readonly string connectionString;
    private readonly string storedProcedureSchema;
    private readonly int descriptorsChunkSizeBytes;
    private readonly int dataRowsChunkSizeBytes;
    private readonly RetryPolicy retryPolicy;
    private readonly ICancellationToken cancellation;

    /// <param name="connectionString">SQL-Server ConnectionString</param>
    /// <param name="storedProcedureSchema">Schema prefix for inserter Stored Procedure. "[dbo]" for example.</param>
    /// <param name="descriptorsChunkSizeBytes">Size in bytes of Descriptor Table chunk</param>
    /// <param name="dataRowsChunkSizeBytes">Size in bytes of Data Table chunk</param>
    /// <param name="retryPolicy">Policy used to repeat failed SQL commands</param>
    /// <param name="cancellation">Cancellation token for the created operators</param>
    public RetryingDatabaseOperatorFactory(string connectionString, string storedProcedureSchema, int descriptorsChunkSizeBytes, int dataRowsChunkSizeBytes, RetryPolicy retryPolicy, ICancellationToken cancellation)
        : this(connectionString, storedProcedureSchema)
    {
        this.descriptorsChunkSizeBytes = descriptorsChunkSizeBytes;
        this.dataRowsChunkSizeBytes = dataRowsChunkSizeBytes;
        this.retryPolicy = retryPolicy;
        this.cancellation = cancellation;
    }

    /// <summary>
    /// Holds the connection fields shared by every operator; the public constructor chains here
    /// before assigning the chunk sizes, policy and token.
    /// </summary>
    private RetryingDatabaseOperatorFactory(string connectionString, string storedProcedureSchema)
    {
        this.connectionString = connectionString;
        this.storedProcedureSchema = storedProcedureSchema;
    }

    #region IValueSupplier<IDatabaseOperator> Members

    public IDatabaseOperator GetValue()
    {
        // The same policy and token instances are passed to every operator created, so cancelling
        // the token affects all of them.
        return new ReportingDatabaseOperator(connectionString, storedProcedureSchema, descriptorsChunkSizeBytes, dataRowsChunkSizeBytes, retryPolicy, cancellation);
    }

    #endregion
}
