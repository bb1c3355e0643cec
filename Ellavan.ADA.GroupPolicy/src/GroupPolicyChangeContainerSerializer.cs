namespace Ellavan.ADA.GroupPolicy
{
    using Ellavan.ADA.Common.Utils;
    /// <summary>
    /// Serializes and Deserializes GroupPolicyChangeContainer. This will output a container
    /// and not the individual items.
    /// </summary>
    public static class GroupPolicyChangeContainerSerializer
    {
        /// <summary>
        /// Serializes the Group Policy change container.
        /// </summary>
        /// <param name="groupPolicyChangeContainer"></param>
        /// <param name="filename"></param>
        public static void Serialize(GroupPolicyChangeContainer groupPolicyChangeContainer, string filename)
        {
            Serializer<GroupPolicyChangeContainer> serializer = new Serializer<GroupPolicyChangeContainer>();
            serializer.SerializeToXml(groupPolicyChangeContainer, filename);
        }

        /// <summary>
        /// Deserializes the Group Policy change container.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static GroupPolicyChangeContainer Deserialize(string filename)
        {
            Serializer<GroupPolicyChangeContainer> serializer = new Serializer<GroupPolicyChangeContainer>();
            return serializer.DeserializeFromXml(filename);
        }
    }
}
