// Written from its callers (151 DcReceiver, AsyncDocumentClassifier, DcFactory, MsSqlDocument,
// MsSqlDocumentClassifierService; 150 DocumentQuery, ClassificationSourceSelector): the SQL Server side
// of the data classification library, declared by no part. Kept in this assembly because its
// classifier service contract is built on this library's MsSqlDocument.
using System;
using System.ServiceModel;
using Ellavan.Common.DcLib;
using Ellavan.SQLA.DcLib.Services;
using Ellavan.SQLA.DcLib.Services.Model;

namespace Ellavan.SQLA.DcLib.Core
{
    /// <summary>A table to classify: its instance, database, schema and name, their ids (may be null)
    /// and the time range its classification is taken from.</summary>
    public interface VelleNoSqlDocumentQuery : IDocumentQuery
    {
        string Instance { get; }

        string Database { get; }

        string Schema { get; }

        string Table { get; }

        int? DatabaseId { get; }

        int? SchemaId { get; }

        int? TableId { get; }

        TimeSpan TimeStampRange { get; }
    }

    /// <summary>Tells whether a database of an instance is a classification source.</summary>
    public interface VelleNoSqlSourceSelector
    {
        bool Check(string instance, string database);
    }

    /// <summary>The classifier service contract for SQL Server tables.</summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface VelleNoSqlDocumentClassifierService : IDocumentClassifierService<MsSqlDocument>
    {
    }
}
