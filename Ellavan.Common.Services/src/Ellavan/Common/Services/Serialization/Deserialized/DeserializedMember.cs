namespace Ellavan.Common.Services.Serialization.Deserialized
{
    /// <summary>
    /// A named member of a class or an array element; its value is another node.
    /// </summary>
    public class DeserializedMember : DeserializedInstance
    {
        private string m_name;
        private DeserializedInstance m_value;

        public string Name
        {
            get { return this.m_name; }
        }

        public DeserializedInstance Value
        {
            get { return this.m_value; }
        }

        internal void SetName(string name)
        {
            this.m_name = name;
        }

        internal void SetValue(DeserializedInstance value)
        {
            this.m_value = value;
        }

        internal override void Accept(RuntimeEnvironment env)
        {
            env.Evaluate(this);
        }
    }
}
