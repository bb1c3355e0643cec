/*
 * Turns an Active Directory display-name change into a single group policy change element.
 * InternalConvertTo in the base class builds the element, and its containers are then replaced
 * with one container under the General\detail path. That container holds one detail carrying the
 * new and old values as one-item lists.
 */
using System.Collections.Generic;
using GPReportingLib;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal class DisplayNameChangeConvertor : GroupPolicyChangeConvertor
	{
        public DisplayNameChangeConvertor(IGroupPolicyReportGenerator reportGenerator)
            : base(reportGenerator)
        {
        }

		#region Constants
		/// <summary>
		/// AdChangeDetailMapper matches this name to let the detail through in the General detail
		/// container.
		/// </summary>
		public const string DisplayNameAttribute = "Display Name";
		#endregion

		public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData gpConvertorData, ADChangeElem c, ADChangeDetails changeDetail)
		{
			var res = InternalConvertTo(gpConvertorData, c, changeDetail);

			// Any containers set by InternalConvertTo are discarded here. Both the path and the
			// detail name are the ones AdChangeDetailMapper.IsConvertible accepts.
			res.arrGPChangeContainer = new List<GPChangeContainer>
			{
				new GPChangeContainer
				{
					arrGPChangeDetails = new List<GPChangeDetails>{
						new GPChangeDetails
						{
							strName = DisplayNameAttribute,
							ctChangeType = c.ctChangeType,
							Value = new List<string>{changeDetail.strNewVal},
                            OldValue = new List<string>{changeDetail.strOldVal}
						}
					},
					ctChangeType = c.ctChangeType,
					Path = GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) +
						@"\" + GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralDetailHeaderText)
					
				}
			};

			return new[] { res };
		}
	}
}
