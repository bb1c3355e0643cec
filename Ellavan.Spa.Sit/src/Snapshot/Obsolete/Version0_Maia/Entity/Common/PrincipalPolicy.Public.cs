/*
 * Holds a principal policy that ties a principal id to a web application id, with an
 * operate-as-system flag, a zone and a name. It converts the policy to and from a six-field CSV
 * record. Unlike the other entities here, its converters are internal, and the name is the last
 * column rather than the second.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common.Obsolete.Meissa_9_96;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common
{
	internal class PrincipalPolicy
	{
		private readonly int _id;
		public int Id { get { return _id; } }

		private readonly int _principalId;
		public int PrincipalId { get { return _principalId; } }

		private readonly int _webAppId;
		public int WebAppId { get { return _webAppId; } }

		private readonly bool _operateAsSystem;
		public bool OperateAsSystem { get { return _operateAsSystem; } }

		private readonly Zone _zone;
		public Zone Zone { get { return _zone; } }

		private readonly string _name;
		public string Name { get { return _name; } }

		public PrincipalPolicy(int id, int principalId, int webAppId, bool operateAsSystem, Zone zone, string name)
		{
			_id = id;
			_principalId = principalId;
			_webAppId = webAppId;
			_operateAsSystem = operateAsSystem;
			_zone = zone;
			_name = name;
		}

		internal static string ConvertToCsv(PrincipalPolicy principalPolicy)
		{
			// The zone is written as its integer value and the flag as "True" or "False". For
			// example, id 4, principal 9, web app 1, false, zone 0 and name "Web" yield the fields
			// 4, 9, 1, False, 0 and Web.
			var arr = new[]
			{
				principalPolicy.Id.ToString()
				,principalPolicy.PrincipalId.ToString()
				,principalPolicy.WebAppId.ToString()
				,principalPolicy.OperateAsSystem.ToString()
				,((int)principalPolicy.Zone).ToString()
				,principalPolicy.Name
			};

			return CsvHelper.Join(arr);
		}

		internal static PrincipalPolicy ConvertFromCsv(string str)
		{
			// bool.Parse accepts "True" and "False" in any letter case, so records from
			// ConvertToCsv parse back; any other text throws FormatException.
			var arr = CsvHelper.Split(str, 6);

			return new PrincipalPolicy(
				int.Parse(arr[0])
				, int.Parse(arr[1])
				, int.Parse(arr[2])
				, bool.Parse(arr[3])
				, (Zone)int.Parse(arr[4])
				, arr[5]
				);
		}
	}
}
