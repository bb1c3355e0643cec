/*
 * Searches deserialized data for a key/value entry whose key matches a given id and keeps the
 * entry's value. Evaluate inspects each DeserializedClass it is given and matches a class of
 * exactly two members. The first member, named key, must hold a class with a Value member whose
 * string primitive equals the id, ignoring case. The second member, named value, supplies the
 * result. GetResult returns null until a match is found.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.Serialization.Deserialized;

internal class ObjectLocator : Ellavan.Common.Services.Serialization.Deserialized.RuntimeEnvironment
{
    public ObjectLocator(string id)
    {
        fSearchFor = id;
    }

    public DeserializedInstance GetResult()
    {
        return fValueToReturn;
    }

    private void SetSearchResult(DeserializedInstance sender)
    {
        fValueToReturn = sender;
    }

    public sealed override void Evaluate(DeserializedClass list)
    {
        // Once a match has been seen, later classes are ignored, so the first matching entry wins.
        if(fIsDoneScanning)
        {
            return;
        }
        if (list.Members != null && list.Members.Count == 2)
        {
            DeserializedMember pa = list.Members[0] as DeserializedMember;
            if (null != pa)
            {
                if (pa.Name.EqualsOrdinalIgnoreCase("key"))
                {
                    DeserializedClass plist = pa.Value as DeserializedClass;
                    if (null != plist)
                    {
                        foreach (DeserializedMember psp in plist.Members)
                        {
                            if (psp.Name.EqualsOrdinalIgnoreCase("Value"))
                            {
                                DeserializedPrimitive fp = psp.Value as DeserializedPrimitive;
                                if (null != fp)
                                {
                                    string found = fp.Value as string;
                                    if (found != null && fSearchFor.EqualsOrdinalIgnoreCase(found))
                                    {
                                        // The flag is set on any key match, before the second
                                        // member is checked. A match without a value member still
                                        // stops later scans and leaves the result null.
                                        fIsDoneScanning = true;
                                        DeserializedMember pa1 = list.Members[1] as DeserializedMember;
                                        if (pa1 != null && pa1.Name.EqualsOrdinalIgnoreCase("value"))
                                        {
                                            SetSearchResult(pa1.Value);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private bool fIsDoneScanning;
    private DeserializedInstance fValueToReturn;
    private readonly string fSearchFor;
}
