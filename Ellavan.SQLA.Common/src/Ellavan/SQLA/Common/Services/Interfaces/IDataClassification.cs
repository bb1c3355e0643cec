// Written from its implementers (DataClassificationClient here, 150 DataClassificationProcessor) and
// its data contracts in Interfaces.cs; the original contract was lost.
namespace Ellavan.SQLA.Common.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [ServiceContract]
    public interface IDataClassification
    {
        [OperationContract]
        void StartCollect(string moId, ICollection<ServerInfo> servers, DataClassificationConfiguration config);

        [OperationContract]
        ICollection<StatusInfo> GetStatus(string moId, TimeSpan delay);

        [OperationContract]
        ICollection<TaxonomiesInfo> GetClassifications(string moId, ICollection<DocumentKey> dKeys);

        [OperationContract]
        void RemoveMo(string moId);
    }

    public interface IHostServiceProvider
    {
        void CheckHostService();

        IDataClassification GetDataClassificationClient();
    }

    [DataContract]
    public enum Severity
    {
        [EnumMember]
        Information = 0,
        [EnumMember]
        Warning = 1,
        [EnumMember]
        Fatal = 2,
    }
}
