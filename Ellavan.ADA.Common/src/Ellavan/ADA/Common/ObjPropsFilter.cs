/*
 * Strips properties from the Hashtables of Active Directory change records, using a container of
 * object-type\property keys that is either loaded for a domain or passed in. FilterObjProps does
 * the work for a caller-supplied predicate. The Exchange variants drop properties found in the
 * container, the Active Directory variants drop those not found, and the ADChangeElem overloads
 * apply either one to both property tables of a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common;
using Ellavan.Common.SimpleDB;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Filter operations on properties of Active Directory objects
    /// </summary>
    public class ObjPropsFilter
    {
        IOmitContainer _exchangePropertyContainer;

        /// <summary>
        /// Properties that no filter removes, whatever the predicate says; they are matched against
        /// the lowercased property name.
        /// </summary>
        List<string> _adDefaultProps = new List<string>() { ADChanges.ADParameter.objectGUID,
                                                    ADChanges.ADParameter.replUpToDateVector,
                                                    ADChanges.ADParameter.WhenCreated};

        public ObjPropsFilter(string domainName)
        {
            ListContainersLoader loader = new ListContainersLoader(domainName, null);
            _exchangePropertyContainer = loader.ExchangePropertyContainer();
        }

        public ObjPropsFilter(IOmitContainer exchangePropertyContainer)
        {
            _exchangePropertyContainer = exchangePropertyContainer;
        }

        /// <summary>
        /// Removes specified properties from hashtables 
        /// </summary>
        /// <param name="objectType">Type of object</param>
        /// <param name="checker">Filter method</param>
        public void FilterObjProps(string objectType, Hashtable props, Func<string,bool> checker)
        {
            if (props.Count == 0) return;
            string key = string.Empty;
            var discardItems = new List<object>();
            foreach (DictionaryEntry item in props)
            {
                // Keys are built as type\property, so objectType user and property mail give
                // user\mail, and that key is what the predicate checks.
                key = string.Format(@"{0}\{1}", objectType, item.Key);
                if (!_adDefaultProps.Contains(item.Key.ToString().ToLower()) && checker(key))
                {
                    discardItems.Add(item.Key);
                }
            }
            // Removal happens after the loop because a Hashtable cannot be changed while it is
            // being enumerated.
            discardItems.ForEach(x => props.Remove(x));
        }

        public void FilterActiveDirectoryObjProps(string objectType, Hashtable props)
        {
            FilterObjProps(objectType, props, x => !_exchangePropertyContainer.Contains(x));
        }

        public void FilterActiveDirectoryObjProps(ADChangeElem elem)
        {
            FilterActiveDirectoryObjProps(elem.strObjectType, elem.htObjProps);
            FilterActiveDirectoryObjProps(elem.strObjectType, elem.htRWObjProps);
        }

        public void FilterExchangeServerObjProps(string objectType, Hashtable props)
        {
            FilterObjProps(objectType, props, x => _exchangePropertyContainer.Contains(x));
        }

        public void FilterExchangeServerObjProps(ADChangeElem elem)
        {
            FilterExchangeServerObjProps(elem.strObjectType, elem.htObjProps);
            FilterExchangeServerObjProps(elem.strObjectType, elem.htRWObjProps);
        }


    }
}
