namespace Ellavan.SQLA.Sit.ObjectModel
{
    public interface IReadOnlySitObject
    {
        ObjectType ObjectType { get; }
    }

    public interface IReadOnlySitSecurableObject : IReadOnlySitObject
    {
        int MajorId { get; }
        int MinorId { get; }
        int? DbScope { get; }
        string Name { get; }
        string Path { get; }
        int? Owner { get; }
        ObjectId ParentId { get; }
        ObjectId ObjectId { get; }
        SecurableObjectId SecurableId { get; }
    }

    /// <summary>
    /// Addresses an object of a snapshot: its id within its kind, and the database (DbScope) and
    /// object (ObjectScope) it is scoped to. Compared by value.
    /// </summary>
    public class ObjectId
    {
        public int Id { get; set; }
        public ObjectType Type { get; set; }
        public int? DbScope { get; set; }
        public int? ObjectScope { get; set; }

        public override bool Equals(object obj)
        {
            ObjectId other = obj as ObjectId;
            return other != null && Id == other.Id && Type == other.Type && DbScope == other.DbScope && ObjectScope == other.ObjectScope;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Type.GetHashCode() ^ DbScope.GetHashCode() ^ ObjectScope.GetHashCode();
        }
    }

    /// <summary>
    /// Addresses a securable the way SQL Server's permission catalogs do: class, major and minor id.
    /// </summary>
    public struct SecurableObjectId
    {
        public int MajorId { get; set; }
        public int MinorId { get; set; }
        public SecurableObjectType Type { get; set; }

        public static bool operator ==(SecurableObjectId left, SecurableObjectId right) =>
            left.MajorId == right.MajorId && left.MinorId == right.MinorId && left.Type == right.Type;

        public static bool operator !=(SecurableObjectId left, SecurableObjectId right) => !(left == right);

        public override bool Equals(object obj) => obj is SecurableObjectId other && this == other;

        public override int GetHashCode() => MajorId ^ (MinorId << 8) ^ (int)Type;
    }

    /// <summary>
    /// An object that can be granted permissions. ObjectId and SecurableId are built from the ids
    /// set by the loaders (SecurityLoader).
    /// </summary>
    public abstract class SitSecurableObject : SitObject, IReadOnlySitSecurableObject
    {
        public int MajorId { get; set; }
        public int MinorId { get; set; }
        public int? DbScope { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int? Owner { get; set; }
        public ObjectId ParentId { get; set; }

        public abstract SecurableObjectType SecurableType { get; }

        public virtual ObjectId ObjectId
        {
            get { return new ObjectId { Id = MajorId, Type = ObjectType, DbScope = DbScope }; }
        }

        public SecurableObjectId SecurableId
        {
            get { return new SecurableObjectId { MajorId = MajorId, MinorId = MinorId, Type = SecurableType }; }
        }
    }
}
