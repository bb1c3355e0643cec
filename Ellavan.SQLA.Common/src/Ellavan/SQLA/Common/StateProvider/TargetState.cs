/*
 * Records the state of one named target, with both values stored as XML attributes.
 */
namespace Ellavan.SQLA.Common.StateProvider
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class TargetState
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public State State { get; set; }
    }
}
