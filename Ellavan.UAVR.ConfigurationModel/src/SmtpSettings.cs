/*
 * Wraps a configuration node that holds outgoing mail settings and exposes each setting as a typed
 * property that reads or writes a node attribute directly, so the object keeps no copies of the
 * values. The constructor renames the node and fills in missing attributes before any property is
 * used, so every getter finds its attribute. GetNode hands out a clone made with CloneNode(true),
 * while Dispose releases the wrapped node itself.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public class SmtpSettings : IACNodeCompatible
	{
		IACNode _node;
		public const string EmailNotifications = "EmailNotifications";
		/// <summary>
		/// The given node is changed in place, not copied, so the defaults applied here are seen by
		/// any other holder of the same node.
		/// </summary>
		public SmtpSettings(IACNode node)
		{
			_node = node;
			ApplyDefaults();
		}

		/// <summary>
		/// Writes an attribute only when CheckAttribute returns null, so values already present are
		/// kept, including empty strings and port 0; a bare node ends up with auth and both SSL
		/// flags false, port 25, and empty server, user, sender and password strings.
		/// </summary>
		void ApplyDefaults()
		{
			if (!_node.Name.Equals(EmailNotifications))
			{
				_node.Name = EmailNotifications;
			}
			if (_node.CheckAttribute(AttributeNames.SmtpAuth) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpAuth, false);
			}

			if (_node.CheckAttribute(AttributeNames.SmtpPass) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpPass, string.Empty);
			}
			if (_node.CheckAttribute(AttributeNames.SmtpPort) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpPort, 25);
			}
			if (_node.CheckAttribute(AttributeNames.SmtpUseSSL) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpUseSSL, false);
			}
			if (_node.CheckAttribute(AttributeNames.SmtpUserFrom) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpUserFrom, string.Empty);
			}
			if (_node.CheckAttribute(AttributeNames.SmtpUserName) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpUserName, string.Empty);
			}
			if (_node.CheckAttribute(AttributeNames.UseSSLImplicit) == null)
			{
				_node.SetAttribute(AttributeNames.UseSSLImplicit, false);
			}
			
			if (_node.CheckAttribute(AttributeNames.SmtpServer) == null)
			{
				_node.SetAttribute(AttributeNames.SmtpServer, string.Empty);
			}
		}

		public bool SmtpAuth
		{
			get
			{
				// None of these properties validates input; each setter stores whatever value is
				// passed.
				return _node.GetAttributeBool(AttributeNames.SmtpAuth);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SmtpAuth, value);
			}
		}

		public string SmtpPass
		{
			get
			{
				return _node.GetAttributeString(AttributeNames.SmtpPass);
			}
			set 
			{
				_node.SetAttribute(AttributeNames.SmtpPass, value);
			}
		}

		public int SmtpPort
		{
			get
			{
				return _node.GetAttributeInt32(AttributeNames.SmtpPort);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SmtpPort, value);
			}
		}

		public bool SmtpUseSSL
		{
			get
			{
				return _node.GetAttributeBool(AttributeNames.SmtpUseSSL);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SmtpUseSSL, value);
			}
		}

		public string SmtpUserFrom
		{
			get
			{
				return _node.GetAttributeString(AttributeNames.SmtpUserFrom);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SmtpUserFrom, value);
			}
		}

		public string SmtpUserName
		{
			get
			{
				return _node.GetAttributeString(AttributeNames.SmtpUserName);
			}
			set
			{
				_node.SetAttribute(AttributeNames.SmtpUserName, value);
			}
		}

		public bool UseSSLImplicit
		{
			get
			{
				return _node.GetAttributeBool(AttributeNames.UseSSLImplicit);
			}
			set
			{
				_node.SetAttribute(AttributeNames.UseSSLImplicit, value);
			}
		}

		public string SmtpServer
		{
			get
			{
				return _node.GetAttributeString(AttributeNames.SmtpServer);
			}
			set 
			{
				_node.SetAttribute(AttributeNames.SmtpServer, value);
			}
		}

		/// <summary>
		/// Returns a clone rather than the wrapped node, so callers get their own node to keep or
		/// dispose.
		/// </summary>
		public IACNode GetNode()
		{
			return _node.CloneNode(true);
		}

		/// <summary>
		/// Releases the node that was passed to the constructor, which other code may still hold.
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
