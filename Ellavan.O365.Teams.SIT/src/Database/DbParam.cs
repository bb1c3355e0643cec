/*
 * Plain holder for one command parameter's name, DbType, direction and value, which
 * DbCommandRunner turns into a provider parameter. Direction defaults to Output and value to null,
 * so new DbParam(name, type) describes an output parameter. The value is applied only for Input
 * direction.
 */
using System.Data;

namespace Ellavan.O365.Teams.SIT.Database
{
    public class DbParam
    {
        private string _name;
        private DbType _type;
        private ParameterDirection _direction;
        private object _value;

        public DbParam(string name, DbType type, ParameterDirection direction = ParameterDirection.Output, object value = null)
        {
            Name = name;
            Type = type;
            Direction = direction;
            Value = value;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DbType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public ParameterDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
