using Ellavan.SQLA.Sit.ObjectModel;
using System;

internal sealed class ContractSerializer : SerializerBase<Contract>
{
    public string TypeName => "service_contract_id";

    public Contract Deserialize(string item)
    {
        var obj = new Contract();
        SerializationHelper.Deserialize(item, obj);
        return obj;
    }

    public string Serialize(Contract item)
    {
        // No extra values are written after the item, unlike TableSerializer.
        return SerializationHelper.Serialize(item, Array.Empty<object>());
    }
}
