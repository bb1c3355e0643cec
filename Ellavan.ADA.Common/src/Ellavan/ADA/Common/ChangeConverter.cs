/*
 * Turns audit-model changes into ADChangeElem and ADChangeDetails records, copying object
 * identity, subjects, details and object properties, and flattening value lists into delimited
 * strings. Each overload rejects a null argument through ThrowHelper before converting.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
	public class ChangeConverter
	{
		public const string valueDelimiter = ";";

		public  virtual List<ADChangeElem> ConvertToAdce(IEnumerable<IChange> changes)
		{
			ThrowHelper.ThrowIfNull(changes, "changes");
			return changes.Select(a => ConvertToAdce(a)).ToList();
		}

		public  virtual ADChangeElem ConvertToAdce(IChange change)
		{
			ThrowHelper.ThrowIfNull(change, "change");

			ADChangeElem item = new ADChangeElem();
			item.strObjectType = change.ObjectType;
			item.strObjectPath = change.ObjectPath;
			// The new path starts equal to the old one; nothing here records a rename.
			item.strObjectPath_New = change.ObjectPath;
			item.ctChangeType = change.What;
			item.Subjects.AddRange(change.Subjects);
			// Both maps are keyed by initiator, so a later subject with the same initiator
			// overwrites an earlier one, and when ends up holding the last subject's time.
			foreach(var change_Subject in change.Subjects)
			{
				item.hWhoChanged[change_Subject.Initiator] = change_Subject.ModificationTime;
				item.hWhereChanged[change_Subject.Initiator] = new List<string>(){change_Subject.OriginatingServer};
				item.when = change_Subject.ModificationTime;
			}

			foreach (ChangeDetail change_detail in change.ChangeDetails)
			{
				item.arrDetails.Add(ConvertToAdcd(change_detail));
			}
			foreach (var change_prop in change.ObjectProperties)
			{
                item.htObjProps.Add(change_prop.Key,change_prop.Value);
			}

			return item;
		}

		public  virtual ADChangeDetails ConvertToAdcd(ChangeDetail changeDetail)
		{
			ThrowHelper.ThrowIfNull(changeDetail, "changeDetail");

			ADChangeDetails item = new ADChangeDetails();
			item.strPropName = changeDetail.PropertyName;
			item.strPropName_Full = changeDetail.PropertyNameInternal;
			// Values are joined with the ';' delimiter, so values a and b become "a;b", and an
			// empty list gives an empty string. The Full and Origin copies hold the same joined
			// text.
			item.strOldVal = string.Join(ChangeConverter.valueDelimiter, changeDetail.BeforeValues.ToArray());
			item.strOldVal_Full = item.strOldVal;
            item.strOldValOrigin = item.strOldVal;
			item.strNewVal = string.Join(ChangeConverter.valueDelimiter, changeDetail.AfterValues.ToArray());
            item.strNewValOrigin = item.strNewVal;
			return item;
		}
	}
}
