namespace Ellavan.ADA.Common.AAL
{
    using System;

    using Ellavan.ADA.Common.Exchange2010;

    /// <summary>
    /// Contains method that provides Exchange related event logs.
    /// </summary>
    public static class AALEventAnalyzer
    {
        /// <summary>
        /// Gets property's old value and new value by its name in AAL event.
        /// </summary>
        /// <param name="ev">Event to be processed.</param>
        /// <param name="strPropName">Property name.</param>
        /// <param name="strOldVal">Old value of the property.</param>
        /// <param name="strNewVal">New value of the property.</param>
        /// <returns>Flag indicating if operation is completed successfully.</returns>
        public static bool FindAALPropertyValues(AALResult._Event ev, string strPropName, ref string strOldVal, ref string strNewVal)
        {
            if (ev == null)
            {
                throw new ArgumentNullException("ev");
            }

            if (string.IsNullOrEmpty(strPropName))
            {
                throw new ArgumentException("Can't find database quota property with no property name.", "strPropName");
            }

            bool bPropertiesFound = false;
            // Throws if the event has no modified-property list.
            foreach (AALResult._Event._ModifiedProperties._Property modProp in ev.ModifiedProperties.Properties)
            {
                // Names are compared case-insensitively using the current culture. The first match
                // wins, and the output values stay unchanged when nothing matches.
                if (modProp.Name.ToLower().Equals(strPropName.ToLower()))
                {
                    strOldVal = modProp.OldValue;
                    strNewVal = modProp.NewValue;
                    bPropertiesFound = true;
                    break;
                }
            }

            return bPropertiesFound;
        }


    }
}
