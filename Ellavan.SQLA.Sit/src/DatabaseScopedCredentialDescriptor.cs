/*
 * Converts a DatabaseScopedCredential to and from a string. The shared helper handles the common
 * fields, and CredentialIdentity is the one extra value appended after them.
 */
using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class DatabaseScopedCredentialDescriptor : SerializerBase<DatabaseScopedCredential>
{
    public override string TableName
    {
        get
        {
            return NwResource.DatabaseScopedCredential_ObjPath;
        }
    }

    public override DatabaseScopedCredential Deserialize(string content)
    {
        DatabaseScopedCredential cred = new DatabaseScopedCredential();
        // The 1 pairs with the one-element array that Serialize passes to Join, so restParams[0]
        // is read back as CredentialIdentity.
        string[] restParams = SerializationHelper.Split(content, cred, 1);
        cred.CredentialIdentity = restParams[0];
        return cred;
    }

    public override string Serialize(DatabaseScopedCredential credential)
    {
        return SerializationHelper.Join(credential, new object[] { credential.CredentialIdentity });
    }
}
