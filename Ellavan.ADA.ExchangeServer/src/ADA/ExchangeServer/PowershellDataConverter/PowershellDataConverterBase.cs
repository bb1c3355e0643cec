/*
 * Base PowerShell type converter that accepts every conversion and sends ConvertFrom and ConvertTo
 * through a single overridable DeserializeObj. A static helper binary-serializes a PSObject's
 * BaseObject. Because the default DeserializeObj returns an empty object, a subclass has to
 * override it to supply the real conversion.
 */
using System;
using Ellavan.Common.Services;
using System.IO;
using System.Management.Automation;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.Common.Powershell;

namespace Ellavan.ADA.ExchangeServer.PowershellDataConverter
{
    public class PowershellDataConverterBase : PSTypeConverter
    {
        /// <summary>
        /// Always true; any rejection of input is left to the DeserializeObj override.
        /// </summary>
        public override bool CanConvertFrom(object sourceValue, Type destinationType)
        {
            return true;
        }

        public override object ConvertFrom(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return DeserializeObj(sourceValue, destinationType,
                formatProvider, ignoreCase);
        }

        public override bool CanConvertTo(object sourceValue, Type destinationType)
        {
            return true;
        }

        public override object ConvertTo(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return this.DeserializeObj(sourceValue, destinationType,
                formatProvider, ignoreCase);
        }

        /// <summary>
        /// Returns the BinaryFormatter bytes of psObject.BaseObject; the catch rethrows unchanged.
        /// </summary>
        public static object GetSerializationData(PSObject psObject)
        {
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Serialize(memStream, psObject.BaseObject);
                    var result = memStream.ToArray();
                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Ignores all of its arguments and returns a new plain object that carries no data from
        /// the source.
        /// </summary>
        protected virtual object DeserializeObj(object sourceValue,
            Type destinationType, IFormatProvider formatProvider, bool ignoreCase)
        {
            return new object { };
        }
    }
}
