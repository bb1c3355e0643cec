/*
 * Converts a WsPrincipal to and from one text record of five positional values, stored under the
 * WsPrincipals table name. Serialize joins the fields in a fixed order, and Deserialize splits the
 * record back into those same positions.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class PrincipalDescriptor : SerializerBase<WsPrincipal>
{
    public override string TableName
    {
        get { return "WsPrincipals"; }
    }

    public override string Serialize(WsPrincipal wsPrincipal)
    {
        // The field order defines the record layout. Any reader must take the values in this same
        // order.
        return SerializationHelper.Join(new object[] { wsPrincipal.Id, wsPrincipal.Name, wsPrincipal.Sid, SerializationHelper.GetEnumValue(wsPrincipal.PrincipalType), wsPrincipal.JobTitle });
    }

    public override WsPrincipal Deserialize(string data)
    {
        string[] f = SerializationHelper.Split(data, 5);
        // Parsing throws when Id is not an integer or when the type text names no WsPrincipalType
        // value.
        return new WsPrincipal
        {
            Id = int.Parse(f[0]),
            Name = f[1],
            Sid = f[2],
            PrincipalType = (WsPrincipalType)Enum.Parse(typeof(WsPrincipalType), f[3]),
            JobTitle = f[4]
        };
    }
}
