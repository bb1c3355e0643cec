/*
 * Streams admin-audit-log events out of an XML document one at a time. ReadEvents rewinds the held
 * stream, walks it with an XmlReader, and deserializes each Event_ element into an
 * AALResult._Event as it is reached. Dispose closes the stream only when the reader was built to
 * own it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Serialization;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;

/// <summary>
/// Reads AAL events from an XML stream.
/// </summary>
internal sealed class AalResultReader : IDisposable
{
	private Stream m_OpenedStream;
	/// <summary>
	/// True when the reader owns the stream and must close it in Dispose; the file-name constructor
	/// sets it.
	/// </summary>
	private bool m_isDisposable;


	private AalResultReader(Stream xmlSubStream, bool isDisposable)
	{
		this.m_OpenedStream = xmlSubStream;
		this.m_isDisposable = isDisposable;
	}

	/// <summary>Reads the events of an admin-audit-log file, compressed or not; the reader owns the file's stream.</summary>
	internal AalResultReader(string fileName)
		: this(new Ellavan.Common.Services.IO.CompressedFile(fileName).BeginUsingStream(), true)
	{
	}
	internal IEnumerable<AALResult._Event> ReadEvents()
	{
		// Rewinds so every call to ReadEvents starts from the beginning, which requires a seekable
		// stream.
		this.m_OpenedStream.Position = 0;
		using (XmlReader reader = XmlReader.Create(new NonDisposableStreamWrapper(this.m_OpenedStream)))
		{
			try
			{
				reader.MoveToContent();
			}
			catch (XmlException)
			{
				// A stream whose content cannot be reached as XML yields no events instead of
				// throwing.
				yield break;
			}
			XmlSerializer serializer = new XmlSerializer(typeof(AALResult._Event));
			while (reader.Read())
			{
				// This is a while, not an if, because XNode.ReadFrom leaves the reader on the node
				// after the element. Back-to-back Event_ elements are therefore read here, without
				// an outer Read skipping one.
				while (reader.NodeType == XmlNodeType.Element && reader.Name == "Event_")
				{
					XElement el = XNode.ReadFrom(reader) as XElement;

					if (el == null)
					{
						continue;
					}

					// Each event is deserialized from its own XElement, so the document is never
					// loaded as a whole.
					AALResult._Event _event = (AALResult._Event)serializer.Deserialize(el.CreateReader());
					yield return _event;
				}
			}
		}

	}


	private void FillResultHeaders(XElement el, AALResult._Event _event)
	{

		// Value throws NullReferenceException if any of these attributes is missing.
		_event.Caller = el.Attribute("Caller_").Value;
		_event.Cmdlet = el.Attribute("Cmdlet_").Value;
		_event.ObjectModified = el.Attribute("ObjectModified_").Value;
		_event.OriginatingServer = el.Attribute("OriginatingServer_").Value;
		_event.RunDateUTC = el.Attribute("RunDateUTC_").Value;
		_event.Succeeded = el.Attribute("Succeeded_").Value;
		_event.Error = el.Attribute("Error_").Value;
		_event.Identity = el.Attribute("Identity_").Value;
	}


	private AALResult._Event._CmdletParameters._Parameter ExtractResultParameterInfo(XElement el)
	{
		AALResult._Event._CmdletParameters._Parameter param = new AALResult._Event._CmdletParameters._Parameter();
		param.Name = el.Attribute("Name_").Value;
		param.Value = el.Attribute("Value_").Value;
		return param;
	}
	private AALResult._Event._ModifiedProperties._Property ExtractResultPropertyInfo(XElement el)
	{
		AALResult._Event._ModifiedProperties._Property property = new AALResult._Event._ModifiedProperties._Property();
		property.Name = el.Attribute("Name_").Value;
		property.OldValue = el.Attribute("OldValue_").Value;
		property.NewValue = el.Attribute("NewValue_").Value;
		return property;
	}

	public void Dispose()
	{
		// Setting the field to null makes a second Dispose do nothing.
		if (this.m_isDisposable && this.m_OpenedStream != null)
		{
			this.m_OpenedStream.Dispose();
			this.m_OpenedStream = null;
		}
	}
}
