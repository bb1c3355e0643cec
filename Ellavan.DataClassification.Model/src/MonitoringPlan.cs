/*
 * Describes one monitoring plan: an int id, a Guid, a name, a database and a sequence of data
 * sources. It has no constructor, so Name, Database and DataSources stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification
{
	public class MonitoringPlan
	{
		public int Id
        {
			get
            {
				return _id;
            }
			set
            {
				_id = value;
            }
		}

		public Guid Guid
        {
			get
            {
				return _guid;
            }
			set
            {
				_guid = value;
            }
		}

		public string Name
        {
			get
            {
				return _name;
            }
			set
            {
				_name = value;
            }
		}

		public MonitoringPlanDatabase Database
        {
			get
            {
				return _database;
            }
			set
            {
				_database = value;
            }
		}

		/// <summary>
		/// Typed as IEnumerable, so any sequence can be assigned. If a lazy query is assigned,
		/// enumerating it more than once runs the query again.
		/// </summary>
		public IEnumerable<MonitoringPlanDataSource> DataSources
        {
			get
            {
				return _dataSources;
            }
			set
            {
				_dataSources = value;
            }
		}

		private int _id;

		private Guid _guid;

		private string _name;

		private MonitoringPlanDatabase _database;

		private IEnumerable<MonitoringPlanDataSource> _dataSources;
	}
}
