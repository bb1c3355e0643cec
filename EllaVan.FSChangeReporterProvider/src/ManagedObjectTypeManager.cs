/*
 * Builds, once per process, a registry that maps four object-type GUIDs to ManagedObjectTypeGuid
 * records carrying decoded names and descriptions, and exposes it through Collection.
 */
using System;
using System.Collections.Generic;

public class ManagedObjectTypeManager
{
    private Dictionary<Guid, ManagedObjectTypeGuid> types = new Dictionary<Guid, ManagedObjectTypeGuid>();

    private ManagedObjectTypeManager()
    {
        // The GUIDs come from the same ids that ManagedObjectGUID decodes, so keys match its
        // values; Dictionary.Add throws if two decode to the same GUID.
        Guid domain = new Guid(EncodedStrings.DecodeString(-606314012));
        this.types.Add(domain, new ManagedObjectTypeGuid(domain, EncodedStrings.DecodeString(-606314152), EncodedStrings.DecodeString(-606314203)));
        Guid organizationUnit = new Guid(EncodedStrings.DecodeString(-606314050));
        this.types.Add(organizationUnit, new ManagedObjectTypeGuid(organizationUnit, EncodedStrings.DecodeString(-606314450), EncodedStrings.DecodeString(-606314488)));
        Guid computerCollection = new Guid(EncodedStrings.DecodeString(-606314031));
        this.types.Add(computerCollection, new ManagedObjectTypeGuid(computerCollection, EncodedStrings.DecodeString(-606313681), EncodedStrings.DecodeString(-606313719)));
        Guid virtualServer = new Guid(EncodedStrings.DecodeString(-606314133));
        this.types.Add(virtualServer, new ManagedObjectTypeGuid(virtualServer, EncodedStrings.DecodeString(-606313008), EncodedStrings.DecodeString(-606313044)));
    }

    /// <summary>
    /// The static initializer runs the private constructor on first use of the type.
    /// </summary>
    private static ManagedObjectTypeManager instance = new ManagedObjectTypeManager();

    public static Dictionary<Guid, ManagedObjectTypeGuid> Collection
    {
        get
        {
            // Returns the live dictionary, not a copy, so a caller that changes it changes it for
            // every user.
            return instance.types;
        }
    }
}
