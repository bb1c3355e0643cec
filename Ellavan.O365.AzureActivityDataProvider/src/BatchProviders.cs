using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.CoreTransport.Services.Logs.Providers.Batch;
using Ellavan.O365.AzureAdAuditDataModel;

/// <summary>
/// The batches of Teams changes that AzureAdChangeCommandHandler answers with, read from the
/// change enumerator (074's BatchProvider, whose only users these are).
/// </summary>
internal sealed class AzureAdChangeBatchProvider : BatchProvider<AzureAdChange>
{
	public AzureAdChangeBatchProvider(IEnumerator<AzureAdChange> enumerator, int batchSize)
		: base(enumerator, batchSize)
	{
	}
}

/// <summary>
/// The batches of service records that CommandGetServiceRecordsProcessor answers with.
/// </summary>
internal sealed class ServiceRecordBatchedProvider : BatchProvider<ServiceRecord>
{
	public ServiceRecordBatchedProvider(IEnumerator<ServiceRecord> enumerator, int batchSize)
		: base(enumerator, batchSize)
	{
	}
}
