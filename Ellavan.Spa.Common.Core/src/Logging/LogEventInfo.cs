/*
 * Holds log event data compared by value: Id, Level, Category and the ordered parameter strings.
 * The copy constructor gives each copy its own parameter list, so decorators can insert parameters
 * without touching the source event. Equals and GetHashCode let events serve as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ellavan.Spa.Common.Core.Logging
{
	public class LogEventInfo : IEquatable<LogEventInfo>
	{
        #region Constructors

        /// <summary>
        /// Takes the given strings in order; a call with no arguments yields an empty list.
        /// </summary>
        public LogEventInfo(params string[] parameters)
		{
		    _parameters = new List<string>(parameters);
		}

        public LogEventInfo(LogEventInfo other)
        {
            Id = other.Id;
            Level = other.Level;
            Category = other.Category;
            // A new list, so inserting into the copy's Parameters leaves other's list as it was.
            _parameters = new List<string>(other.Parameters);
        }

        #endregion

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
        
		public LogEventLevel Level
		{
		    get
		    {
		        return _level;
		    }
		    set
		    {
		        _level = value;
		    }
		}

	    public int Category
		{
		    get
		    {
		        return _category; 
		    }
		    set
		    {
		        _category = value; 
		    }
		}
        
	    /// <summary>
	    /// Returns the live list, not a copy, so changes made through it alter equality and the
	    /// hash.
	    /// </summary>
	    public IList<string> Parameters
		{
		    get
		    {
		        return _parameters; 
		    }
		}
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((LogEventInfo) obj);
        }

        public bool Equals(LogEventInfo other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Parameter order matters: ["a", "b"] and ["b", "a"] are not equal.
            return Id == other.Id
                   && Level == other.Level
                   && Category == other.Category
                   && Parameters.SequenceEqual(other.Parameters);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in by multiplying by 397 and XOR-ing, and unchecked lets
                // the result overflow. Example: Id 2, Level converting to 0, Category 3, no
                // parameters: 2*397 = 794, 794^0 = 794, 794*397 = 315218, 315218^3 = 315217, and
                // the empty-list step gives 315217*397 = 125141149.
                var result = Id;
                result = (result * 397) ^ (int) Level;
                result = (result * 397) ^ Category;
                if (Parameters != null && Parameters.Count > 0)
                {
                    result = Parameters.Aggregate(result, (hash, param) => (hash * 397) ^ param.GetHashCode());
                }
                else
                {
                    result = (result * 397);
                }
                return result;
            }
        }

        #region Private fields

	    private int _id;
	    private LogEventLevel _level;
	    private int _category;
	    private readonly IList<string> _parameters;
        #endregion
    }
}
