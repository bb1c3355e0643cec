/*
 * Serializable holder for a list of schema objects plus a modification time stamp;
 * SchemaFileLoader saves and loads it as a whole.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Configurations.Schema
{
    [Serializable()]
    public class SchemaObjectsContainer
    {
        DateTime modifyTimeStamp;

        public SchemaObjectsContainer()
        {
            Objects = new List<SchemaObject>();
        }

        /// <summary>
        /// The given list is stored as is, so a null argument leaves Objects null, unlike the
        /// parameterless constructor.
        /// </summary>
        public SchemaObjectsContainer(List<SchemaObject> objects)
        {
            this.Objects = objects;
        }

        public DateTime ModifyTimeStamp
        {
            get
            {
                return modifyTimeStamp;
            }
            set
            {
                modifyTimeStamp = value;
            }
        }

        public List<SchemaObject> Objects;
    }
}
