/*
 * Root of the UAVR configuration tree: it wraps the node named UavrConfiguration, makes sure the
 * four section children and the retention and reporting attributes exist, and builds one typed
 * wrapper per section. Section getters return those wrappers, which edit the tree in place, and
 * section setters replace a child with a copy of the given object's node and then wrap it again.
 * The retention and interval properties read and write attributes on the root node directly.
 * GetNode returns a clone of the whole tree for callers that need a detached copy.
 */
using System;

using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	/// <summary>
	/// Represent all needed settings
	/// </summary>
	public class UavrConfigurationNode : IACNodeCompatible
	{
		private readonly IACNode _node;

		/// <summary>
		/// Guid and DisplayName are plain fields that are never written to the node, so neither
		/// GetNode nor the clone it returns carries them.
		/// </summary>
		public string Guid;
		public string DisplayName;

		public const string UavrConfigurationRoot = "UavrConfiguration";
		public const string NameAttribute = "Name";

		VideoConfigurationNode _videoSettings;
		SessionConfigurationNode _sessionSettings;
		UserFilterConfigurationNode _userFilterSettings;
		ApplicationFilterConfigurationNode _appFilterSettings;
		public UavrConfigurationNode(IACNode node)
		{
			_node = node;
			// ApplyDefaults must run before the wrappers below are built, because it adds any
			// missing section child that GetChildByName then looks up.
			ApplyDefaults();

			_videoSettings = new VideoConfigurationNode(_node.GetChildByName(AttributeNames.VideoConfiguration));
			_sessionSettings = new SessionConfigurationNode(_node.GetChildByName(AttributeNames.SessionConfiguration));
			_userFilterSettings = new UserFilterConfigurationNode(_node.GetChildByName(AttributeNames.UserFilterConfiguration));
			_appFilterSettings = new ApplicationFilterConfigurationNode(_node.GetChildByName(AttributeNames.ApplicationFilterConfiguration));
		}

		void ApplyDefaults()
		{
			if (!_node.Name.Equals(UavrConfigurationRoot))
			{
				_node.Name = UavrConfigurationRoot;
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.VideoConfiguration))
			{
				// apply video settings defaults
				_node.AddChildNoReturnValue(AttributeNames.VideoConfiguration);				
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.SessionConfiguration))
			{
				_node.AddChildNoReturnValue(AttributeNames.SessionConfiguration);
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.UserFilterConfiguration))
			{
				_node.AddChildNoReturnValue(AttributeNames.UserFilterConfiguration);			
			}
			if (_node.CheckIfNoChildWithName(AttributeNames.ApplicationFilterConfiguration))
			{
				_node.AddChildNoReturnValue(AttributeNames.ApplicationFilterConfiguration);
			}
			// For a new tree, retention is enabled with period 0 and the session report interval
			// is 60000; existing values are left as they are.
			if (_node.CheckAttribute(AttributeNames.VideoRetentionEnabled) == null)
			{
				_node.SetAttribute(AttributeNames.VideoRetentionEnabled, true);
			}
			if (_node.CheckAttribute(AttributeNames.VideoRetentionPeriod) == null)
			{
				_node.SetAttribute(AttributeNames.VideoRetentionPeriod, 0);
			}
			if (_node.CheckAttribute(AttributeNames.SessionReportInterval) == null)
			{
				_node.SetAttribute(AttributeNames.SessionReportInterval, 60000);
			}
		}

		public VideoConfigurationNode VideoConfiguration
		{
			get { return _videoSettings; }
			// Disposes the old wrapper, writes a deep copy of the new object's node into the tree
			// and wraps that copy, so later edits through the getter reach the tree.
			set 
			{
				// The old wrapper is disposed before SetNode removes its child from the tree.
				_videoSettings.Dispose();
				SetNode(AttributeNames.VideoConfiguration, value);
				_videoSettings = new VideoConfigurationNode(_node.GetChildByName(AttributeNames.VideoConfiguration));
			}
		}

		public SessionConfigurationNode SessionConfiguration
		{
			get { return _sessionSettings; }
			set 
			{
				_sessionSettings.Dispose();
				SetNode(AttributeNames.SessionConfiguration, value);
				_sessionSettings = new SessionConfigurationNode(_node.GetChildByName(AttributeNames.SessionConfiguration));
			}
		}

		public UserFilterConfigurationNode UserFilterConfiguration
		{
			get { return _userFilterSettings; }
			set 
			{
				_userFilterSettings.Dispose();
				SetNode(AttributeNames.UserFilterConfiguration, value);
				_userFilterSettings = new UserFilterConfigurationNode(_node.GetChildByName(AttributeNames.UserFilterConfiguration));
			}
		}

		public ApplicationFilterConfigurationNode ApplicationFilterConfiguration
		{
			get { return _appFilterSettings; }
			set 
			{
				_appFilterSettings.Dispose();
				SetNode(AttributeNames.ApplicationFilterConfiguration, value);
				_appFilterSettings = new ApplicationFilterConfigurationNode(_node.GetChildByName(AttributeNames.ApplicationFilterConfiguration));
			}
		}

		/// <summary>
		/// Shared by all four section setters: it removes the current child of that name if there
		/// is one, then adds the new object's GetNode result renamed to name, so the section can be
		/// found by name whatever the source node was called. The using blocks release the local
		/// handles once the tree has been updated.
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

		#region access to module-specific settings
		public bool VideoRetentionEnabled
		{
			get
			{
				return _node.GetAttributeBool(AttributeNames.VideoRetentionEnabled);
			}
			set
			{
				_node.SetAttribute(AttributeNames.VideoRetentionEnabled, value);
			}
		}

		/// <summary>
		/// The property name carries the unit, but the stored attribute is VideoRetentionPeriod and
		/// nothing converts the value.
		/// </summary>
		public int VideoRetentionPeriodDays
		{
			get
			{
				return _node.GetAttributeInt32(AttributeNames.VideoRetentionPeriod);
			}
			set
			{
				_node.SetAttribute(AttributeNames.VideoRetentionPeriod, value);
			}
		}

		public int SessionReportInterval
		{
			get
			{
				return _node.GetAttributeInt32(AttributeNames.SessionReportInterval);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SessionReportInterval, value);
			}
		}
		#endregion

		public IACNode GetNode()
		{
			return _node.CloneNode(true);
		}

		/// <summary>
		/// Disposes only the root node handle; the four section wrappers hold their own handles and
		/// are not disposed here.
		/// </summary>
		public void Dispose()
		{
			if (_node != null)
			{
				_node.Dispose();
			}
		}
	}
}
