/*
 * Wraps an XPathNavigator to walk XML whose elements are identified by a "name" attribute and,
 * optionally, a numeric "type" attribute, and whose data sits in a "value" attribute. GetChild
 * returns null when no child matches, and the indexers throw instead. Navigators derived from one
 * another share a single document, so DeleteSelf on a child changes what ToString returns on its
 * ancestors.
 */
namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.XPath;

	public class Navigator : IEnumerable<Navigator>
	{
		private readonly XPathNavigator nav;

		public Navigator(string xml)
		{
			XmlDocument xd = new XmlDocument();
			xd.LoadXml(xml);
			this.nav = xd.CreateNavigator();
		}

		public Navigator(System.Xml.XmlNode xd)
		{
			this.nav = xd.CreateNavigator();
		}

		private Navigator(XPathNavigator nav)
		{
			// The clone keeps this position fixed when the source navigator moves, as the
			// SelectChildren iterator does while enumerating.
			this.nav = nav.Clone();
		}

		public Navigator GetChild(string name)
		{
			XPathNavigator child = GetChildNode(name);
			if (child == null)
				return null;
			return new Navigator(child);
		}

		public Navigator GetChild(string name, int type)
		{
			XPathNavigator child = GetChildNode(name, type);
			if (child == null)
				return null;
			return new Navigator(child);
		}

		public void DeleteSelf()
		{
			nav.DeleteSelf();
		}

		private XPathNavigator GetChildNode(string name)
		{
			// Returns only the first matching child, and direct children only; deeper descendants
			// are not searched.
			return nav.SelectSingleNode("child::node()[@name = '" + name + "']");
		}

		private XPathNavigator GetChildNode(string name, int type)
		{
			return nav.SelectSingleNode(string.Format(
				"child::node()[@name =\'{0}\'][@type = \'{1}\']", name, type));
		}

		public Navigator this[string name]
		{
			get
			{
				Navigator res = GetChild(name);
				if (res == null)
					throw new ArgumentOutOfRangeException("name", name, null);
				return res;
			}
		}

		public Navigator this[string name, int type]
		{
			get
			{
				Navigator res = GetChild(name, type);
				if (res == null)
					throw new ArgumentOutOfRangeException("name", name, type.ToString());
				return res;
			}
		}

		public IEnumerable<Navigator> Children()
		{
			foreach (XPathNavigator item in nav.SelectChildren(XPathNodeType.Element))
				yield return new Navigator(item);
		}

		public string Name
		{
			// XPathNavigator.GetAttribute returns an empty string when the attribute is absent, so
			// a missing name cannot be told apart from an empty one.
			get { return nav.GetAttribute("name", string.Empty); }
		}

		public bool HasChildren
		{
			// Counts child nodes of any kind, including text, whereas Children yields elements
			// only.
			get { return nav.HasChildren; }
		}

		public string Value
		{
			get
			{
				return nav.GetAttribute("value", string.Empty);
			}
		}

		public IEnumerator<Navigator> GetEnumerator()
		{
			return this.Children().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.Children().GetEnumerator();
		}

		public override string ToString()
		{
			// On a navigator built from a string, this is the whole document including any
			// deletions made through its children.
			return nav.OuterXml;
		}
	}
}
