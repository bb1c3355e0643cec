// Stand-in for System.Management.Automation.PSTypeConverter: the base class of a type converter that
// PowerShell's type system calls to convert a value from and to a type.
namespace System.Management.Automation
{
    public abstract class PSTypeConverter
    {
        public abstract bool CanConvertFrom(object sourceValue, Type destinationType);

        public abstract object ConvertFrom(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase);

        public abstract bool CanConvertTo(object sourceValue, Type destinationType);

        public abstract object ConvertTo(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase);
    }
}
