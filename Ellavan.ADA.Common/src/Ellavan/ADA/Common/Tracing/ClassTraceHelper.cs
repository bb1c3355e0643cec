/*
 * Formats objects as text for tracing without letting formatting errors escape. SafeObj2Str turns
 * one value into text and hands ArrayLists to SafeObjAsArray, which calls back into SafeObj2Str
 * for each item, so nested lists are expanded. ClassToString lists an object's public instance
 * fields, then its public instance properties, one tab-indented "Name = value" line each, skipping
 * the given names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ellavan.ADA.Common.Tracing
{
    public class ClassTraceHelper
    {

        #region private method

        /// <summary>
        /// An ArrayList holding 1 and null yields "size(2) values: {1}{NULL} "; any other object
        /// yields "NOT ArrayList", and an exception while listing yields "ERROR".
        /// </summary>
        protected static string SafeObjAsArray(Object obj)
        {
            string strRes = String.Empty;
            if (obj is ArrayList)
            {
                try
                {
                    ArrayList arr = (ArrayList)obj;
                    strRes ="size(";
                    
                    strRes += arr.Count.ToString();
                    strRes += ") values: ";
                    foreach (Object o in arr)
                    {
                        strRes = strRes + "{" + SafeObj2Str(o);
                        strRes += "}";
                    }

                    strRes += " ";
                }
                catch (Exception)
                {
                    strRes = "ERROR";
                }
            }
            else
            {
                strRes = "NOT ArrayList";
            }

            return strRes;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Null gives "NULL", and a ToString that throws gives "Object2String Exception" instead of
        /// propagating.
        /// </summary>
        public static string SafeObj2Str(Object obj)
        {
            string strRes = String.Empty;
            try
            {
                if (obj == null) return "NULL";

                if ( obj is ArrayList)
                {
                    return SafeObjAsArray(obj);
                }

                strRes = obj.ToString();
            }
            catch (Exception)
            {
                strRes = "Object2String Exception";
            }
            return strRes;
        }

        public static string ClassToString<T>(T someClass, IEnumerable<String> omitPropertiesAndFields)
        {
            try
            {
                Type type = someClass.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
                PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                StringBuilder SB = new StringBuilder();
                foreach (FieldInfo nextFieldInfo in fields)
                {
                    // Names are matched exactly with the default string comparison, so case
                    // matters.
                    if (omitPropertiesAndFields.Contains(nextFieldInfo.Name)) continue;

                    string val = nextFieldInfo.Name;
                    val += " = ";

                    val += SafeObj2Str(nextFieldInfo.GetValue(someClass));

                    val += " ";

                    SB.Append("\t" + val + Environment.NewLine);
                }

                foreach (PropertyInfo nextPropertyInfo in properties)
                {
                    if (omitPropertiesAndFields.Contains(nextPropertyInfo.Name)) continue;

                    string val = nextPropertyInfo.Name;
                    val += " = ";

                    object property;
                    try
                    {
                        // A getter that throws, including an indexed property read without an
                        // index, is recorded as "<ERROR>" with the exception type and message, and
                        // the listing goes on.
                        property = nextPropertyInfo.GetValue(someClass, null);
                    }
                    catch (Exception e)
                    {
                        property = "<ERROR> " + e?.GetType() + " " + e?.Message;
                    }

                    val += SafeObj2Str(property);

                    val += " ";

                    SB.Append("\t" + val + Environment.NewLine);
                }
                return SB.ToString();
            }
            catch (Exception e)
            {
                // A null object or a null omit list throws inside the try; the error is traced and
                // an empty string is returned.
                Trace.TraceError(e.ToString());
            }
            return String.Empty;
        }

        #endregion
    }
}
