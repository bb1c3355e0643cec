/*
 * Name/value pair for a command argument. The constructor stores both through private setters, so
 * neither can be replaced afterwards. Neither is checked, so either may be null.
 */
namespace Ellavan.Common.Messaging
{
    public class CommandParameter
    {
        private string _name;
        /// <summary>
        /// Typed as object, so callers must cast Value back to the type they expect.
        /// </summary>
        private object _value;

        public CommandParameter( string name, object value )
        {
            SetName( name );
            SetValue( value );
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        private void SetName( string value )
        {
            _name = value;
        }

        public object Value
        {
            get
            {
                return _value;
            }
        }

        private void SetValue( object value )
        {
            _value = value;
        }


    }
}
