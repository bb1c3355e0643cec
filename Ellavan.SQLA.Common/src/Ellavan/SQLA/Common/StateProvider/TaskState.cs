/*
 * Holds one task's id and overall state as XML attributes, plus its per-target states. The
 * constructor starts Targets as an empty list.
 */
namespace Ellavan.SQLA.Common.StateProvider
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class TaskState
    {
        public TaskState()
        {
            Targets = new List<TargetState>();
        }
        [XmlAttribute]
        public string TaskId { get; set; }
        [XmlAttribute]
        public State State { get; set; }
        [XmlArray(ElementName = "Targets", IsNullable = true)]
        public List<TargetState> Targets { get; set; }
    }
}
