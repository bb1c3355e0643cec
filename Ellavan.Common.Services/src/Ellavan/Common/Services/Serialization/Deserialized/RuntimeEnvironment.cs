namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// Visitor of a deserialized tree: DeserializedInstanceTraversal calls the overload for each
    /// node's kind. Every overload does nothing unless overridden.
    /// </summary>
    public abstract class RuntimeEnvironment
    {
        public virtual void Evaluate(DeserializedClass instance)
        {
        }

        public virtual void Evaluate(DeserializedMember instance)
        {
        }

        public virtual void Evaluate(DeserializedPrimitive instance)
        {
        }

        public virtual void Evaluate(DeserializedReference instance)
        {
        }
    }
}
