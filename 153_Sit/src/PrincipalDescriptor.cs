using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class PrincipalDescriptor : SerializerBase<WsPrincipal>
{
    public string Category
    {
        get { return "WsPrincipals"; }
    }

    public string GetContent(WsPrincipal wsPrincipal)
    {
        // The field order defines the record layout. Any reader must take the values in this same
        // order.
        return SerializationHelper.GetFormattedSitObject(new object[] { wsPrincipal.Id, wsPrincipal.Name, wsPrincipal.Sid, SerializationHelper.GetEnumValue(wsPrincipal.PrincipalType), wsPrincipal.JobTitle });
    }       
}
