/*
 * Plain holder of a class name, an attribute name and their PropAttributeValue list, all
 * initialized non-null.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropAttribute
    {
        public string ClassName = string.Empty; 
		public string AttributeName = string.Empty;
        public List<PropAttributeValue> Attributes = new List<PropAttributeValue>();
    }
}
