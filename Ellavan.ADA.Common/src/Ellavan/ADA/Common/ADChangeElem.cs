/*
 * Models one change to a directory object: its change type, paths, GUID and SID strings, property
 * tables, a list of ADChangeDetails in arrDetails, and per-key "who" and "where" hashtables. For
 * Modified changes, the aggregates come from the details. FillWhen, FillWhoHashtables,
 * FillWhereHashtables and RefreshSubjects rebuild them, so call these after the details are added.
 * For other change types, the element's own Subjects and tables are used as they are. There are
 * two ways to copy: the copy constructor copies chosen fields shallowly, while Clone serializes
 * the whole object graph. The ObjectType, ChangeDetails and ObjectProperties members throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
[Serializable]
public class ADChangeElem : ICloneable, IChange, ICloneable<IChange>
{
	/// <summary>
	/// Deep copy through binary serialization, unlike the copy constructor. Nothing in the result
	/// is shared with this instance. Every object reachable from the fields must be serializable or
	/// the call throws.
	/// </summary>
	public object Clone()
	{
		return this.DeepCopy(this);
	}

	/// <summary>
	/// Empty strings and tables keep later string and table calls from meeting null. Setting when
	/// to DateTime.MinValue lets FillWhen's greater-than test accept the first detail's time.
	/// ctChangeType keeps its default value.
	/// </summary>
	public ADChangeElem()
	{
		this.arrDetails = new ArrayList();
		this.when = DateTime.MinValue;
		this.htObjProps = new Hashtable();
		this.htRWObjProps = new Hashtable();
		this.m_RepHeader = new RepFileHeader();
		this.hWhoChanged = new Hashtable();
		this.hWhereChanged = new Hashtable();
		this.strObjectType = string.Empty;
		this.strObjectPath = string.Empty;
		this.strObjectPath_New = string.Empty;
		this.DistinguishedName = string.Empty;
		this.PreviousDistinguishedName = string.Empty;
		this.strObjectGuid = string.Empty;
		this.ObjectSid = string.Empty;
		this.WhenChanged = string.Empty;
		this.objectstring = string.Empty;
		this.bObjectPath = false;
		this.bRepeat = false;
		this.bProcessed = false;
		this.bIsReferencedToAAL = false;
	}

	/// <summary>
	/// The detail list and both property tables are new containers, but their items are the
	/// source's own objects. With copyDetails false, the copy starts with no details. m_RepHeader
	/// is the same reference. Fields not assigned here keep their defaults in the copy, such as
	/// IsUploaded, Name, Synthetic, ItemName and ObjectMembershipGuid.
	/// </summary>
	public ADChangeElem(ADChangeElem adce, bool copyInitiatorOnModifiedChanges = false, bool copyDetails = true)
	{
		this.ctChangeType = adce.ctChangeType;
		this.strObjectType = adce.strObjectType;
		this.strObjectPath = adce.strObjectPath;
		this.strObjectPath_New = adce.strObjectPath_New;
		this.strObjectGuid = adce.strObjectGuid;
		this.ObjectSid = adce.ObjectSid;
		this.bIsExchangeAAL = adce.bIsExchangeAAL;
		this.arrDetails = new ArrayList();
		if (copyDetails)
		{
			foreach (object obj in adce.arrDetails)
			{
				this.arrDetails.Add(obj);
			}
		}
		this.htObjProps = new Hashtable();
		foreach (object obj2 in adce.htObjProps)
		{
			DictionaryEntry dictionaryEntry = (DictionaryEntry)obj2;
			this.htObjProps[dictionaryEntry.Key] = dictionaryEntry.Value;
		}
		this.htRWObjProps = new Hashtable();
		foreach (object obj3 in adce.htRWObjProps)
		{
			DictionaryEntry dictionaryEntry2 = (DictionaryEntry)obj3;
			this.htRWObjProps[dictionaryEntry2.Key] = dictionaryEntry2.Value;
		}
		this.WhenChanged = adce.WhenChanged;
		// Hashtable.Clone is shallow, so the List<string> values in hWhereChanged stay shared with
		// the source.
		this.hWhoChanged = (Hashtable)adce.hWhoChanged.Clone();
		this.hWhereChanged = (Hashtable)adce.hWhereChanged.Clone();
		this.when = adce.when;
		this.ww_timespamp = adce.ww_timespamp;
		this.objectstring = adce.objectstring;
		this.m_RepHeader = adce.m_RepHeader;
		this.strObjectTypeInSchema = adce.strObjectTypeInSchema;
		this.bObjectPath = adce.bObjectPath;
		this.bRepeat = adce.bRepeat;
		this.bProcessed = adce.bProcessed;
		this.bIsReferencedToAAL = adce.bIsReferencedToAAL;
		this.MembershipGuid = adce.MembershipGuid;
		// By default a Modified copy starts with no Subjects, because RefreshSubjects rebuilds
		// them from the details for that type. copyInitiatorOnModifiedChanges forces them to be
		// copied.
		if (this.ctChangeType != ChangeType.Modified || copyInitiatorOnModifiedChanges)
		{
			ListExtensions.AddRange<Subject>(this.Subjects, adce.Subjects);
		}
		this.DistinguishedName = adce.DistinguishedName;
		this.PreviousDistinguishedName = adce.PreviousDistinguishedName;
		this.DuplicateId = adce.DuplicateId;
	}

	/// <summary>
	/// The stream must be rewound to 0 after Serialize, or Deserialize would start reading at the
	/// end of the data.
	/// </summary>
	private ADChangeElem DeepCopy(ADChangeElem source)
	{
		BinaryFormatter binaryFormatter = new BinaryFormatter();
		binaryFormatter.Binder = new SimpleSerializationBinder();
		ADChangeElem adchangeElem = null;
		using (MemoryStream stream = new MemoryStream())
		{
			binaryFormatter.Serialize(stream, source);
			stream.Position = 0L;
			adchangeElem = (ADChangeElem)binaryFormatter.Deserialize(stream);
		}
		return adchangeElem;
	}

	/// <summary>
	/// Returns null in three cases: the service returns null, it throws, or it returns the
	/// placeholder text that GetWorkstation uses for an empty result. Callers never receive that
	/// placeholder from here.
	/// </summary>
	public string GetWhere()
	{
		try
		{
			string where = ActiveDirectoryChangesService.GetWhere(this.hWhereChanged);
			if (where != "guid=Unknown, regInd=Nonspecific")
			{
				if (where != null)
				{
					return where;
				}
			}
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Runs only when the who table exists and is empty while the where table has entries. It then
	/// copies every where key into the who table with this.when as the time, so the two tables have
	/// the same keys. Any exception is only traced.
	/// </summary>
	public void RepairWhoHastables()
	{
		try
		{
			if (this.hWhoChanged != null && this.hWhoChanged.Count == 0 && this.hWhereChanged != null && this.hWhereChanged.Count > 0)
			{
				Trace.TraceInformation("Who is empty, Where = {0}", new object[]
				{
					this.strObjectPath_New
				});
				foreach (object obj in this.hWhereChanged.Keys)
				{
					string text = (string)obj;
					this.hWhoChanged[text] = this.when;
				}
			}
		}
		catch (Exception ex)
		{
			Trace.TraceWarning("RepairWhoHastables", new object[]
			{
				ex.ToString()
			});
		}
	}

	/// <summary>
	/// Does nothing for types other than Modified. For Modified, it clears Subjects and refills
	/// them from every detail, in detail order.
	/// </summary>
	public void RefreshSubjects()
	{
		if (this.ctChangeType != ChangeType.Modified)
		{
			return;
		}
		this.Subjects.Clear();
		foreach (object obj in this.arrDetails)
		{
			ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
			ListExtensions.AddRange<Subject>(this.Subjects, adchangeDetails.Subjects);
		}
	}

	/// <summary>
	/// Hashtable.Add throws ArgumentException on a key already present. If that happens, the keys
	/// added before the duplicate stay in htRWObjProps.
	/// </summary>
	public void AddProperties(Hashtable properties)
	{
		foreach (DictionaryEntry dictionaryEntry in properties)
		{
			this.htRWObjProps.Add(dictionaryEntry.Key, dictionaryEntry.Value);
		}
	}

	/// <summary>
	/// Only raises when, never lowers it. Example: when = MinValue and details at 10:00 and 10:05
	/// give 10:05. With no details, when stays as it was.
	/// </summary>
	public void FillWhen()
	{
		foreach (object obj in this.arrDetails)
		{
			ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
			if (adchangeDetails.when > this.when)
			{
				this.when = adchangeDetails.when;
			}
		}
	}

	/// <summary>
	/// For Modified with at least one detail, rebuilds the who table with the latest time per key
	/// across all details. Example: detail A has dc1→10:00 and detail B has dc1→10:05, so the
	/// result is dc1→10:05. Values are cast to DateTime, so a value of another type throws
	/// InvalidCastException.
	/// </summary>
	public void FillWhoHashtables()
	{
		if (this.ctChangeType == ChangeType.Modified)
		{
			if (this.arrDetails.Count <= 0)
			{
				return;
			}
			this.hWhoChanged.Clear();
			foreach (object obj in this.arrDetails)
			{
				ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
				foreach (object obj2 in adchangeDetails.hWhoChanged.Keys)
				{
					string text = (string)obj2;
					if (!this.hWhoChanged.ContainsKey(text))
					{
						this.hWhoChanged[text] = adchangeDetails.hWhoChanged[text];
					}
					else if ((DateTime)this.hWhoChanged[text] < (DateTime)adchangeDetails.hWhoChanged[text])
					{
						this.hWhoChanged[text] = adchangeDetails.hWhoChanged[text];
					}
				}
			}
		}
	}

	/// <summary>
	/// For Modified with at least one detail, rebuilds the where table as a per-key union of the
	/// details' location lists. With no details, or for other types, the existing table is kept.
	/// </summary>
	public void FillWhereHashtables()
	{
		if (this.ctChangeType == ChangeType.Modified)
		{
			if (this.arrDetails.Count <= 0)
			{
				return;
			}
			this.hWhereChanged.Clear();
			foreach (object obj in this.arrDetails)
			{
				ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
				foreach (object whereKey in adchangeDetails.hWhereChanged.Keys)
				{
					string text = (string)whereKey;
					if (this.hWhereChanged.ContainsKey(text))
					{
						// Union of locations per key, without duplicates. The first detail's list
						// is stored as a copy, so merges leave that detail's own list alone.
						List<string> list = (List<string>)adchangeDetails.hWhereChanged[text];
						List<string> mergedLocations = (List<string>)this.hWhereChanged[text];
						foreach (string location in list)
						{
							if (!mergedLocations.Contains(location))
							{
								mergedLocations.Add(location);
							}
						}
						continue;
					}
					List<string> detailLocations = (List<string>)adchangeDetails.hWhereChanged[text];
					this.hWhereChanged[text] = new List<string>(detailLocations);
				}
			}
		}
	}

	/// <summary>
	/// Takes the text after the last backslash of the new path, or of the old path when the new one
	/// is empty. Example: "a\b\c" gives "c", and a path without a backslash gives an empty string.
	/// </summary>
	[Obsolete("This property is obsolete. Use Name property instead.", false)]
	public string ObjectName
	{
		get
		{
			string text = string.Empty;
			string objectPath = ((!string.IsNullOrEmpty(this.strObjectPath_New)) ? this.strObjectPath_New : this.strObjectPath);
			if (objectPath.Contains("\\"))
			{
				text = objectPath.Substring(objectPath.LastIndexOf('\\') + 1);
			}
			return text;
		}
	}

	/// <summary>
	/// Starts from the unique ConstructedSubjects, appends the details' subjects (Modified) or the
	/// element's own Subjects, and formats the combined list. An empty or null result becomes the
	/// placeholder text that GetWhere filters out.
	/// </summary>
	public string GetWorkstation(SubjectFormatter formatter)
	{
		string text = string.Empty;
		IList<Subject> list = SubjectHelper.UniqueSubjects(this.ConstructedSubjects);
		if (this.ctChangeType == ChangeType.Modified)
		{
			foreach (object obj in this.arrDetails)
			{
				ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
				ListExtensions.AddRange<Subject>(list, adchangeDetails.Subjects);
			}
		}
		else
		{
			ListExtensions.AddRange<Subject>(list, this.Subjects);
		}
		text = formatter.Format(list);
		if (string.IsNullOrEmpty(text))
		{
			text = "guid=Unknown, regInd=Nonspecific";
		}
		return text;
	}

	public Guid MembershipGuid
	{
		get
		{
			return this.membershipGuid;
		}
		set
		{
			this.membershipGuid = value;
		}
	}

	public Guid ObjectMembershipGuid
	{
		get
		{
			return this.objectMembershipGuid;
		}
		set
		{
			this.objectMembershipGuid = value;
		}
	}

	/// <summary>
	/// Created on first read, so this never returns null, even for an instance whose subjects field
	/// was never set.
	/// </summary>
	public IList<Subject> Subjects
	{
		get
		{
			if (this.subjects == null)
			{
				this.subjects = new UniqueList<Subject>();
			}
			return this.subjects;
		}
	}

	/// <summary>
	/// Builds a new list on every read, so adding to it does not change this element or its
	/// details.
	/// </summary>
	public IList<Subject> ConstructedSubjects
	{
		get
		{
			List<Subject> list = new List<Subject>();
			if (this.ctChangeType == ChangeType.Modified)
			{
				foreach (object obj in this.arrDetails)
				{
					ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
					list.AddRange(adchangeDetails.Subjects);
				}
			}
			else
			{
				list.AddRange(this.Subjects);
			}
			return list;
		}
	}

	/// <summary>
	/// Checks the element's own Subjects first. For Modified, it then scans the details and stops
	/// at the first one that has any subject.
	/// </summary>
	public bool ContainsSubject()
	{
		bool hasSubject = this.Subjects.Count > 0;
		if (!hasSubject && this.ctChangeType == ChangeType.Modified)
		{
			foreach (object obj in this.arrDetails)
			{
				ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
				hasSubject |= adchangeDetails.Subjects.Count > 0;
				if (hasSubject)
				{
					break;
				}
			}
		}
		return hasSubject;
	}

	/// <summary>
	/// Each detail's text goes on its own line inside Details=[...]. ToLongString builds the same
	/// format but uses each detail's ToShortString.
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (object obj in this.arrDetails)
		{
			ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
			stringBuilder.AppendLine(adchangeDetails.ToString());
		}
		return "path=" + this.strObjectPath + ", objectGuid=" + this.strObjectGuid + ", ChangeType=" + string.Format("{0}, Details=[{1}]", this.ctChangeType, stringBuilder);
	}

	public string ToLongString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (object obj in this.arrDetails)
		{
			ADChangeDetails adchangeDetails = (ADChangeDetails)obj;
			stringBuilder.AppendLine(adchangeDetails.ToShortString());
		}
		return "path=" + this.strObjectPath + ", objectGuid=" + this.strObjectGuid + ", ChangeType=" + string.Format("{0}, Details=[{1}]", this.ctChangeType, stringBuilder);
	}

	/// <summary>
	/// Wraps the private HWhoChanged field, whose name differs only in letter case.
	/// </summary>
	public Hashtable hWhoChanged
	{
		get
		{
			return this.HWhoChanged;
		}
		set
		{
			this.HWhoChanged = value;
		}
	}

	public bool IsUploaded
	{
		get
		{
			return this.bUploaded;
		}
		set
		{
			this.bUploaded = value;
		}
	}

	public string DistinguishedName
	{
		get
		{
			return this.distinguishedName;
		}
		set
		{
			this.distinguishedName = value;
		}
	}

	public string PreviousDistinguishedName
	{
		get
		{
			return this.previousDistinguishedName;
		}
		set
		{
			this.previousDistinguishedName = value;
		}
	}

	public ChangeType What
	{
		get
		{
			return this.ctChangeType;
		}
		set
		{
			this.ctChangeType = value;
		}
	}

	public string ObjectPath
	{
		get
		{
			return this.strObjectPath;
		}
		set
		{
			this.strObjectPath = value;
		}
	}

	/// <summary>
	/// Throws on both get and set. The type is held in the public strObjectType field.
	/// </summary>
	public string ObjectType
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// On the first read with no name set, this parses DistinguishedName and caches its Value. A
	/// later change to DistinguishedName does not refresh the cached name. The setter replaces it
	/// directly.
	/// </summary>
	public string Name
	{
		get
		{
			if (string.IsNullOrEmpty(this.name) && !string.IsNullOrEmpty(this.DistinguishedName))
			{
				Ellavan.Common.ActiveDirectory.DistinguishedName distinguishedName = new Ellavan.Common.ActiveDirectory.DistinguishedName(this.DistinguishedName);
				this.name = distinguishedName.Value;
			}
			return this.name;
		}
		set
		{
			this.name = value;
		}
	}

	public bool Synthetic
	{
		get
		{
			return this.synthetic;
		}
		set
		{
			this.synthetic = value;
		}
	}

	public List<ChangeDetail> ChangeDetails
	{
		get
		{
			throw new NotSupportedException();
		}
	}

	public List<ChangeObjectProperty> ObjectProperties
	{
		get
		{
			throw new NotSupportedException();
		}
	}

	IChange ICloneable<IChange>.Clone()
	{
		return this.Clone() as IChange;
	}

	/// <summary>
	/// Reads when, which FillWhen raises to the latest detail time.
	/// </summary>
	public DateTime ModificationTime
	{
		get
		{
			return this.when;
		}
	}

	public Guid DuplicateId
	{
		get
		{
			return this.duplicateId;
		}
		set
		{
			this.duplicateId = value;
		}
	}

	public string ItemName
	{
		get
		{
			return this.itemName;
		}
		set
		{
			this.itemName = value;
		}
	}

	public string strObjectTypeInSchema = string.Empty;

	private Guid membershipGuid;

	private Guid objectMembershipGuid;

	public ChangeType ctChangeType;

	public string strObjectType;

	public string strObjectPath;

	public string strObjectPath_New;

	public string strObjectGuid;

	public string ObjectSid;

	public int EventDifferent;

	public bool AllDifferentsEquals;

	public bool bObjectPath;

	public bool bIsExchangeAAL;

	public bool bIsReferencedToAAL;

	/// <summary>
	/// Every loop here casts each item to ADChangeDetails, so any other item type throws
	/// InvalidCastException.
	/// </summary>
	public ArrayList arrDetails;

	public Hashtable htObjProps;

	public Hashtable htRWObjProps;

	private UniqueList<Subject> subjects;

	public string WhenChanged;

	/// <summary>
	/// Maps a string key to a DateTime, the type that FillWhoHashtables casts its values to.
	/// </summary>
	private Hashtable HWhoChanged;

	/// <summary>
	/// Maps a string key to a List&lt;string&gt; of locations, the type that FillWhereHashtables
	/// casts its values to.
	/// </summary>
	public Hashtable hWhereChanged;

	/// <summary>
	/// DateTime.MinValue means no time has been set yet.
	/// </summary>
	public DateTime when;

	public long ww_timespamp;

	public string objectstring;

	public RepFileHeader m_RepHeader;

	public bool bRepeat;

	public bool bProcessed;

	private bool bUploaded;

	private string distinguishedName;

	private string previousDistinguishedName;

	private string name;

	private bool synthetic;

	private Guid duplicateId;

	private string itemName;
}
}
