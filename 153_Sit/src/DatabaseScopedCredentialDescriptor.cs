using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class DatabaseScopedCredentialDescriptor : SerializerBase<DatabaseScopedCredential>
{
    public string Category
    {
        get
        {
            return NwResource.DatabaseScopedCredential_ObjPath;
        }
    }

    public DatabaseScopedCredential Parse(string content)
    {
        DatabaseScopedCredential cred = new DatabaseScopedCredential();
        // Expects exactly one value after the common fields. That value is CredentialIdentity,
        // matching the single extra value GetContent writes.
        string[] restParams = SerializationHelper.ParseSitObject(content, cred, 1);
        cred.CredentialIdentity = restParams[0];
        return cred;
    }

    public string GetContent(DatabaseScopedCredential credential)
    {
        return SerializationHelper.GetFormattedSitObject(credential, new object[] { credential.CredentialIdentity });
    }
}
