/*
 * Wraps the UAVR node and works out where session videos are stored, either a custom share path
 * with credentials read from a child node or a named share on the local machine. The constructor
 * sets the node name and fills in missing share attributes. The properties here only read
 * attributes and never write them.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public partial class UavrCommonConfigurationSettings : IACNodeCompatible
	{
		IACNode _node;
		public const string UavrPath = "UAVR";
		public UavrCommonConfigurationSettings(IACNode node)
		{
			_node = node;
			ApplyDefaults();
		}

		void ApplyDefaults()
		{
			if (!_node.Name.Equals(UavrPath))
			{
				_node.Name = UavrPath;
			}			
			if (_node.CheckAttribute(ConfigurationSettingsKeys.CustomShare) == null)
			{
				_node.SetAttribute(ConfigurationSettingsKeys.CustomShare, string.Empty);
			}
			var defaultShare = _node.CheckAttribute(ConfigurationSettingsKeys.DefaultShareName);
			// Unlike the other attributes, the default share name is also replaced when it is
			// present but empty, so the local share path gets a name even when a blank one was
			// saved.
			if (defaultShare == null || string.IsNullOrEmpty(defaultShare.GetString()))
			{ 
				_node.SetAttribute(ConfigurationSettingsKeys.DefaultShareName, DEFAULTVIDEOSHARENAME);
			}
			if (_node.CheckAttribute(ConfigurationSettingsKeys.UseCustomShare) == null)
			{
				_node.SetAttribute(ConfigurationSettingsKeys.UseCustomShare, false);
			}
		}

		public bool UseCustomShare
		{
			get
			{
				return _node.GetAttributeBool(ConfigurationSettingsKeys.UseCustomShare);
			}
		}

		public string VideoShareUncPath
		{
			get
			{
				if (UseCustomShare)
				{
					return _node.GetAttributeString(ConfigurationSettingsKeys.CustomShare);
				}
				else
				{					
					// For machine name HOST and share name Videos this yields \\HOST\Videos; the
					// custom path on the other branch is returned exactly as stored.
					return string.Format(@"\\{0}\{1}", Environment.MachineName, _node.GetAttributeString(ConfigurationSettingsKeys.DefaultShareName));
				}
			}
		}

		public string DefaultVideoShareName
		{
			get
			{
				return _node.GetAttributeString(ConfigurationSettingsKeys.DefaultShareName);
			}
		}

		public System.Net.NetworkCredential VideoShareCustomCredentials
		{
			get
			{
				// Stays null when the custom share is off, so callers must handle null; with the
				// custom share on but no CustomUser child, a credential with an empty user name
				// and password is returned.
				System.Net.NetworkCredential result = null;
				if (UseCustomShare)
				{
					var userData = _node.CheckChildByName(ConfigurationSettingsKeys.CustomUser);
					// User name and password come from the CustomUser child under the SMTP
					// attribute names, with an empty string as the fallback.
					var userName = userData != null ? userData.GetAttributeString(AttributeNames.SmtpUserName, string.Empty) : string.Empty;
					var password = userData != null ? userData.GetAttributeString(AttributeNames.SmtpPass, string.Empty) : string.Empty;
					result = new System.Net.NetworkCredential(userName, password);
				}
				return result;
			}
		}

		public string SessionStorageSubfolder
		{
			get
			{
				return _node.GetAttributeString(ConfigurationSettingsKeys.SubfolderName);
			}
		}
		public IACNode GetNode()
		{
			return _node.CloneNode(true);
		}

		public void Dispose()
		{
			if (_node != null)
			{
				_node.Dispose();
			}
		}
	}
}
