/*
 * Keeps one TrackedObject per pair of object GUID and schema type, and numbers them from 1.
 * GetOrAdd returns the stored object for a pair, creating it on first sight and otherwise clearing
 * its IsNew flag. Register adds an object if its pair is unknown and numbers the stored object the
 * first time, then copies that id onto the passed object. The counter advances only in that first
 * case, so each pair gets exactly one id.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.DBReporting;

internal sealed class ObjectTracker
{
    private Dictionary<TrackerKey, TrackedObject> objects = new Dictionary<TrackerKey, TrackedObject>();
    private long nextId = 1L;

    public TrackedObject GetOrAdd(string name, Guid objectGuid, SchemaObjectType objectType)
    {
        TrackerKey key = new TrackerKey(objectGuid, objectType);
        TrackedObject trackedObject;
        if (!objects.TryGetValue(key, out trackedObject))
        {
            TrackedObject created = new TrackedObject();
            created.ObjectGuid(objectGuid);
            created.ObjectType(objectType);
            created.Name(name);
            trackedObject = created;
            objects.Add(key, trackedObject);
        }
        else
        {
            // Only repeat lookups set IsNew to false; a freshly created object is returned as
            // constructed.
            trackedObject.IsNew = false;
        }

        return trackedObject;
    }

    public void Register(TrackedObject trackedObject)
    {
        TrackerKey key = new TrackerKey(trackedObject.ObjectGuid(), trackedObject.ObjectType());
        TrackedObject existing;
        if (!objects.TryGetValue(key, out existing))
        {
            objects.Add(key, trackedObject);
            existing = trackedObject;
        }

        // Id 0 means not yet numbered, as with an object from GetOrAdd or one just added. It takes
        // nextId (1 on the first call, after which nextId becomes 2), the passed object is marked
        // new, and the stored object receives the same id.
        if (existing.Id() == 0L)
        {
            trackedObject.IsNew = true;
            long id = nextId;
            nextId = id + 1L;
            trackedObject.Id(id);
            existing.Id(trackedObject.Id());
            return;
        }

        // Already numbered: a different instance with the same key adopts the stored id, and its
        // IsNew is left untouched.
        trackedObject.Id(existing.Id());
    }

    /// <summary>
    /// Value key, so two objects with the same GUID but different schema types are tracked
    /// separately.
    /// </summary>
    private struct TrackerKey : IEquatable<TrackerKey>
    {
        private readonly Guid objectGuid;
        private readonly SchemaObjectType objectType;

        internal TrackerKey(Guid objectGuid, SchemaObjectType objectType)
        {
            this.objectGuid = objectGuid;
            this.objectType = objectType;
        }

        internal Guid GetObjectGuid()
        {
            return objectGuid;
        }

        internal SchemaObjectType GetObjectType()
        {
            return objectType;
        }

        public override bool Equals(object obj)
        {
            if (obj is TrackerKey)
            {
                TrackerKey other = (TrackerKey)obj;
                return Equals(other);
            }

            return false;
        }

        public bool Equals(TrackerKey other)
        {
            if (!(GetObjectGuid() == other.GetObjectGuid()))
            {
                return false;
            }

            return GetObjectType() == other.GetObjectType();
        }

        public override int GetHashCode()
        {
            Guid guid = GetObjectGuid();
            int guidHash = guid.GetHashCode();
            SchemaObjectType type = GetObjectType();
            // XOR of the two hashes; equal keys always produce equal hashes, which is what
            // Dictionary relies on.
            return guidHash ^ type.GetHashCode();
        }
    }
}
