namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// A value read in place: a primitive, a string, or null.
    /// </summary>
    public class DeserializedPrimitive : DeserializedInstance
    {
        private object m_value;

        public object Value
        {
            get { return this.m_value; }
        }

        internal void SetValue(object value)
        {
            this.m_value = value;
        }

        internal override void Accept(RuntimeEnvironment env)
        {
            env.Evaluate(this);
        }
    }
}
