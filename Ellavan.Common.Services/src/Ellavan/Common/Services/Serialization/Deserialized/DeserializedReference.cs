namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// A reference to an object by its id; the reader replaces it with that object once the stream
    /// is read, so only ids that never came stay as references.
    /// </summary>
    public class DeserializedReference : DeserializedInstance
    {
        private int m_referenceId;

        public int ReferenceId
        {
            get { return this.m_referenceId; }
        }

        internal int GetReferenceId()
        {
            return this.m_referenceId;
        }

        internal void SetReferenceId(int referenceId)
        {
            this.m_referenceId = referenceId;
        }

        internal override void Accept(RuntimeEnvironment env)
        {
            env.Evaluate(this);
        }
    }
}
