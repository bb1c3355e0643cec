/*
 * Sends an agent's risk results through the RiskCountersUploader it owns, always tagged with the
 * tenant id given at construction; disposing the publisher disposes that uploader.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.Counters;

internal sealed class RiskCountersPublisher: IDisposable
{
    Guid tenantId;
    readonly RiskCountersUploader uploader = new RiskCountersUploader();

    public RiskCountersPublisher(Guid tenantId)
    {
        this.tenantId = tenantId;
    }

    public void UploadRisks(Guid agentId, IEnumerable<RiskResult> data)
    {
        this.uploader.Upload(agentId, this.tenantId, data);
    }

    public void Dispose()
    {
        uploader?.Dispose();
    }
}
