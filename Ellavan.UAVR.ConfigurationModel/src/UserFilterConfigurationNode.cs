/*
 * Wraps the user filter section, which keeps include and exclude entry lists as child nodes along
 * with two flags that turn each list on or off. The constructor renames the node and creates any
 * missing children and flags, then wraps each list, and the list setters replace and rewrap a
 * child the same way the root configuration does. The flag properties read and write attributes
 * directly.
 */
using System;

using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public class UserFilterConfigurationNode : IACNodeCompatible
	{
		private readonly IACNode _node;
		public const string UserFilterConfigurationRoot = "UserFilterConfiguration";

		private UserFilterEntries _includeFilter;
		private UserFilterEntries _excludeFilter;
		public UserFilterConfigurationNode(IACNode node)
		{
			_node = node;
			// Must come before the wrappers below, because GetChildByName expects the
			// IncludeFilter and ExcludeFilter children that ApplyDefaults adds when missing.
			ApplyDefaults();

			_includeFilter = new UserFilterEntries(_node.GetChildByName(AttributeNames.IncludeFilter));
			_excludeFilter = new UserFilterEntries(_node.GetChildByName(AttributeNames.ExcludeFilter));
		}

		void ApplyDefaults()
		{						
			if (!_node.Name.Equals(UserFilterConfigurationRoot))
			{
				_node.Name = UserFilterConfigurationRoot;
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.IncludeFilter))
			{
				_node.AddChildNoReturnValue(AttributeNames.IncludeFilter);
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.ExcludeFilter))
			{
				_node.AddChildNoReturnValue(AttributeNames.ExcludeFilter);
			}
			// Both flags default to false, so a new section starts with empty lists that are also
			// turned off.
			if (_node.CheckAttribute(AttributeNames.UseIncludeFilter) == null)
			{
				_node.SetAttribute(AttributeNames.UseIncludeFilter, false);
			}
			if (_node.CheckAttribute(AttributeNames.UseExcludeFilter) == null)
			{
				_node.SetAttribute(AttributeNames.UseExcludeFilter, false);
			}
		}

		public UserFilterEntries IncludeFilter
		{
			get { return _includeFilter; }
			// Disposes the old wrapper, copies the given object's node into the tree under the
			// IncludeFilter name, and then wraps that stored copy.
			set
			{
				_includeFilter.Dispose();
				SetNode(AttributeNames.IncludeFilter, value);
				_includeFilter = new UserFilterEntries(_node.GetChildByName(AttributeNames.IncludeFilter));
			}
		}

		public UserFilterEntries ExcludeFilter
		{
			get { return _excludeFilter; }
			set
			{
				_excludeFilter.Dispose();
				SetNode(AttributeNames.ExcludeFilter, value);
				_excludeFilter = new UserFilterEntries(_node.GetChildByName(AttributeNames.ExcludeFilter));
			}
		}

		/// <summary>
		/// Removes any existing child of that name, then adds the given object's GetNode result
		/// renamed to name, so an entry list taken from the other filter is stored under this
		/// filter's name.
		/// </summary>
		private void SetNode(string name, IACNodeCompatible newNode)
		{
			using (var oldNode = _node.CheckChildByName(name))
			{
				if (oldNode != null)
				{
					_node.RemoveChild(oldNode);
				}
			}
			using (var node = newNode.GetNode())
			{
				node.Name = name;
				_node.AddChild(node);
			}
		}
		public bool UseIncludeFilter
		{
			get { return _node.GetAttributeBool(AttributeNames.UseIncludeFilter); }
			set { _node.SetAttribute(AttributeNames.UseIncludeFilter, value); }
		}
		public bool UseExcludeFilter
		{
			get { return _node.GetAttributeBool(AttributeNames.UseExcludeFilter); }
			set { _node.SetAttribute(AttributeNames.UseExcludeFilter, value); }
		}
		
		#region IACNodeCompatible
		public IACNode GetNode()
		{
			return _node.CloneNode(true);
		}

		/// <summary>
		/// Disposes only this section's node; the two list wrappers are not disposed here.
		/// </summary>
		public void Dispose()
		{
			if (_node != null)
			{
				_node.Dispose();
			}
		}
		#endregion
	}
}
