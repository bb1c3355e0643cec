using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAdAuditDataModel {
public interface IAzureAdChange {
	ActionType Action { get; set; }
	/// <summary>
	/// The path also includes the object name itself.
	/// </summary>
	string ObjectPath { get; set; }//the path inside container, including name
	string ObjectType { get; set; }// some custom type. eg. Group, User, AD Group Policy
	string Name { get; set; } // object name
	/// <summary>
	/// There is no setter, so callers fill in the Subject returned by the getter.
	/// </summary>
	Subject Subject { get; }//computerName, userName or Origination as userName
	List<AzureAdChangeDetail> ChangeDetails { get; }

	List<ChangeObjectProperty> ObjectProperties { get; }

	/// <summary>
	/// Duplicate and change identifiers are kept separately; this model sets no rule linking the
	/// two.
	/// </summary>
	Guid DuplicateId { get; set; }

	Guid ChangeId { get; set; }

	Origination Origination { get; set; }

	LogonInfo LogonInfo { get; }
} //interface IAzureAdChange
} // namespace
