/*
 * Serializes contracts that have no fields beyond those SerializationHelper handles for the object
 * itself. Serialize appends an empty extra list, and Deserialize lets Split fill a fresh Contract.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class ContractSerializer : SerializerBase<Contract>
{
    public override string TableName => "service_contract_id";

    public override Contract Deserialize(string item)
    {
        var contract = new Contract();
        SerializationHelper.Split(item, contract);
        return contract;
    }

    public override string Serialize(Contract item)
    {
        return SerializationHelper.Join(item, Array.Empty<object>());
    }
}
