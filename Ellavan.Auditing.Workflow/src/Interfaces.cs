/*
 * Declares contracts only, with no behavior. A factory builds workflows that run. Providers hand
 * out audit data either as a sequence or as named batches read through bookmark-based readers.
 * Converters turn each item, together with its change metadata, into nodes. Conveyors, dump-info
 * updaters, work items, validators and an execution manager drive the processing.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.IO;
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    public interface IWorkflowFactory
    {
        IWorkflow CreateWorkflow();
    }

    public interface IWorkflow
    {
        void Run(); 
    }

    public interface IWorkflowExceptionHandler
    {
        void HandleError(Exception e);
    }

    /// <summary>
    /// Covariant in T, so a provider of a derived type can be used where a provider of its base
    /// type is expected.
    /// </summary>
    public interface IAuditDataProvider<out T>
    {
        IEnumerable<T> CollectAuditData();
    }

    public interface IAuditDataBatchProvider<T>
    {
        IBookmarkBasedBatchProvider<T> CollectAuditData();
    }

    public interface IBookmarkBasedBatchProvider<T>
    {
        IBookmarkBasedBatch<T> CreateBatch(string batchIdentifier);
    }

    public interface IBookmarkBasedBatch<T>
    {
        IBookmarkBasedReader<T> BatchReader { get; }
    }

    /// <summary>
    /// Contravariant in T, so a converter for a base type can stand in for one of a derived type;
    /// it is also IDisposable.
    /// </summary>
    public interface IAuditDataToNodeConverter<in T> : IDisposable
    {
        IEnumerable<IACNode> Convert(T auditData, ChangeMetadata metadata);
    }

    public interface IMembershipToNodeConverter<T> : IDisposable
    {
        IEnumerable<IACNode> Convert(T change, ChangeMetadata metadata);
    }

    public interface IAuditDataConveyor<T>
    {
        void Process(IBookmarkBasedBatchProvider<T> provider);
    }

    public interface IAuditDataDumpInfoUpdater<in T>
    {
        void Update(DumpInfo dumpInfo, T auditData);
    }

    public interface IWorkItem
    {
        void Process();
        string Name { get; }
    }

    public interface IExecutionManager
    {
        void Execute();
    }

    public interface IScopeRepositoryMapper
    {
        string GetRepositoryMapPath(Guid scopeId);
    }
}

namespace Ellavan.Auditing.Workflow.Interfaces
{
    public interface IValidator
    {
        void Validate();
    }
}
