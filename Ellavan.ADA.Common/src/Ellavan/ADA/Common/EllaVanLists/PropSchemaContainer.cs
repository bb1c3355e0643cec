/*
 * Builds a lookup from property name to PropertyInfo out of the entries an IDataReader returns.
 * Each entry value has the form "Syntax;SingleValued". Entries that fail to parse are traced and
 * left out, and lookups that miss are traced and return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropSchemaContainer
    {
        private Dictionary<string, PropertyInfo> _propMap = new Dictionary<string, PropertyInfo>();

        public PropSchemaContainer(IDataReader dataReader)
        {
            var pm = dataReader.GetData(false);
            foreach (var item in pm)
            {
                PropertyInfo newPropInfo = GetNewPropInfo(item.Key, item.Value);
                if (newPropInfo == null)
                    continue;
                // Keys come from a dictionary and so are distinct, which lets Add proceed without
                // a duplicate-key error.
                this._propMap.Add(item.Key, newPropInfo);
            }
        }
        private static readonly char[] separator = { ';' };
        /// <summary>
        /// Lookup is exact with the dictionary's default comparer. A null or empty name throws, and
        /// an unknown name returns null.
        /// </summary>
        public PropertyInfo GetPropertyInfo(string prop)
        {
            if (string.IsNullOrEmpty(prop))
                throw new ArgumentException("Property name cannot be null or empty", "prop");
            PropertyInfo info1;
            if (!this._propMap.TryGetValue(prop, out info1))
            {
                Trace.TraceError("Property [" + prop + "], which is being requested was not defined in PropTypes ANR file");

                return null;
            }
            return info1;
        }

        /// <summary>
        /// For example, "DirectoryString;true" gives Syntax DirectoryString and IsSingleValued
        /// true, and parts after the second are ignored. Enum.Parse here is case-sensitive.
        /// Convert.ToBoolean accepts only true or false in any case, so "1" is rejected and the
        /// entry is skipped.
        /// </summary>
        private PropertyInfo GetNewPropInfo(string name, string param)
        {
            string[] paramArr = param.Split(separator);
            if (paramArr.Length < 2)
            {
                Trace.TraceError("Property [" + name + "], has incorrect Prop-Param format: [" + param + "]");
                return null;
            }
            PropertyInfo newProp = new PropertyInfo();
            try
            {
                newProp.Name = name;
                newProp.Syntax = (ActiveDirectorySyntax)Enum.Parse(typeof(ActiveDirectorySyntax), paramArr[0]);
                newProp.IsSingleValued = Convert.ToBoolean(paramArr[1]);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Property [" + name + "], has incorrect Prop-Param format: [" + param + "]" +
                                 "Exception: [" + ex.ToString());
                newProp = null;
            }
            return newProp;
        }
    }
}
