/*
 * Serializable record pairing an MOName with a list of computers, whose XML array items are named
 * HostName.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace UAVRServer.Persistence
{
    [Serializable]
    public class MOOmitComputersRecord
    {
        public string MOName;
        [XmlArrayItem("HostName")]
        public List<string> Computers;
    }
}
