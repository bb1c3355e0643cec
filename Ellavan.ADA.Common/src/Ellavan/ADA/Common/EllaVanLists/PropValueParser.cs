/*
 * Applies attribute rules loaded into a ValueContainer to change details. ParseDetail finds the
 * first rule key matching "objectType:property" and rewrites the old and new values through
 * MapOrigValue. It then reads the first rule expression's prefixes to set the show-only-name and
 * multi-value flags and to split multi-values. MapOrigValue tries the rule's expressions in order,
 * and a COMPLEX prefix lets later expressions add to the result, joined by ';'. DomainName should
 * be set before parsing, because the KEY_MAPPING and CNAME handling read it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.Exchange2010;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class PropValueParser
    {
        /// <summary>
        /// AttributeValues maps a rule key pattern to a PropAttribute whose Attributes holds the
        /// expressions.
        /// </summary>
        ValueContainer attributeValues;
        string DomName = string.Empty;
        public PropValueParser()
        {
            attributeValues = new ValueContainer();
        }
        public PropValueParser(IDataReader reader, bool readCommentedRows)
        {
            attributeValues = new ValueContainer(reader, false);
        }
        public string DomainName { get { return DomName; } set { DomName = value; } }
        /// <summary>
        /// Takes the first rule whose key matches objectType:prop. It returns the prefix keys of
        /// that rule's first expression whose AttributeName equals prop ignoring case. It returns
        /// an empty list when nothing matches, and any exception is traced and the list is returned
        /// as it stands.
        /// </summary>
        public List<EllaVanPrefixes> GetPropertyPrefixes(string objectType, string prop)
        {
            var res = new List<EllaVanPrefixes>();

            try
            {
                PropAttribute pa = null;

                foreach (var key in attributeValues.AttributeValues.Keys)
                {
                    if (IsInWildCards(key, objectType, prop))
                    {
                        pa = attributeValues.AttributeValues[key];
                        break;
                    }
                }
                if (pa != null)
                {
                    foreach (PropAttributeValue item in pa.Attributes)
                    {
                        if (item.AttributeName.Equals(prop, StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (EllaVanPrefixes u in item.Prefixes.Keys)
                                res.Add(u);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}", ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Joins type and property, for example "user:title", and tests that text against the rule
        /// key s.
        /// </summary>
        private bool IsInWildCards(string s, string objectType, string prop)
        {
            return AD_Utils.IsInWildcards(String.Concat(objectType, ":", prop), s);
        }

        /// <summary>
        /// multiOrNomultiIsSet is only ever set to true here, so a value already true on entry
        /// stays true.
        /// </summary>
        public void ParseDetail(ADChangeElem adce, ADChangeDetails adcd, ref bool multiOrNomultiIsSet)
        {
            string prefMatch = null;
            PropAttribute pa = null;
            foreach (string key in attributeValues.AttributeValues.Keys)
            {
                if (IsInWildCards(key, adce.strObjectType, adcd.strPropName_Full))
                {
                    prefMatch = key;
                    break;
                }
            }
            if (prefMatch != null)
            {
                pa = attributeValues.AttributeValues[prefMatch];

                // Old value maps strOldVal_Full into strOldVal, and new value maps strNewValOrigin
                // into strNewVal. When no expression applies, the target is left as it was.
                MapOrigValue(pa, adcd.strOldVal_Full, ref adcd.strOldVal);
                MapOrigValue(pa, adcd.strNewValOrigin, ref adcd.strNewVal);
            }
            //Prepare prefixes
            if (pa != null)
                if (pa.Attributes != null)
                {
                    //for simplicity we support only one expression now
                    PropAttributeValue p = pa.Attributes[0];
                    // Assigned on every matched rule, so a rule without SHOWONLYPROPNAME clears
                    // the flag.
                    adcd.bShowOnlyPropName = p.Prefixes.ContainsKey(EllaVanPrefixes.SHOWONLYPROPNAME);

                    string defaultMultiSep = ";";

                    // MULTI applies only when the detail is not already multi. Its prefix value,
                    // if non-empty, replaces the ';' separator, so a detail that was already multi
                    // keeps ';' even when the rule names another separator.
                    if (!adcd.bMulti && p.Prefixes.ContainsKey(EllaVanPrefixes.MULTI))
                    {
                        multiOrNomultiIsSet = true;
                        adcd.bMulti = true;
                        var multisep = p.Prefixes[EllaVanPrefixes.MULTI];
                        if (multisep.Length > 0) defaultMultiSep = multisep; //else use default separator
                    }
                    // Checked after MULTI, so a rule carrying both prefixes ends with bMulti
                    // false.
                    if (adcd.bMulti && p.Prefixes.ContainsKey(EllaVanPrefixes.NOMULTI))
                    {
                        adcd.bMulti = false;
                        multiOrNomultiIsSet = true;
                    }
                    // Shows the mapped new value in place of the property name and turns off
                    // multi-value handling.
                    if (adcd.bShowOnlyPropName)
                    {
                        adcd.bMulti = false;
                        adcd.strPropName = adcd.strNewVal;
                        multiOrNomultiIsSet = true;
                    }
                    //prepare values for multi-processing
                    if (adcd.bMulti)
                    {
                        multiOrNomultiIsSet = true;
                        // Copies the mapped values back into the full and origin fields.
                        // ProcessMultiValue then reads the mapped text and writes its split
                        // results into strOldVal and strNewVal.
                        adcd.strNewValOrigin = adcd.strNewVal;
                        adcd.strOldVal_Full = adcd.strOldVal;
                        Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.MultiValue.ProcessMultiValue(
                            adcd.strOldVal_Full,
                            adcd.strNewValOrigin,
                            ref adcd.strOldVal,
                            ref adcd.strNewVal,
                            defaultMultiSep);
                        //must be unescaped
                        adcd.IsCurrentValueUnescaped = true;
                        adcd.IsPreviousValueUnescaped = true;
                    }
                }
        }

        /// <summary>
        /// Returns true when some expression produced a value. newVal is then replaced by all
        /// produced values joined with ';'. On an exception the trace is written, false is
        /// returned, and newVal is left unchanged because it is assigned only after the loop.
        /// </summary>
        private bool MapOrigValue(PropAttribute p, string orig, ref string newVal)
        {
            bool bModified = false;
            bool bComplex = false;
            List<string> resMulti = new List<string>();
            try
            {
                foreach (var expr in p.Attributes)
                {
                    // Branch order decides the outcome: DAYS, KEY_MAPPING, APPLIST and
                    // ServerFromCNAME are checked before any value match, and an expression with
                    // several prefixes takes only the first branch that fits.
                    if (expr.Prefixes.ContainsKey(EllaVanPrefixes.DAYS))
                    {
                        resMulti.Add(AALPropValsParsers.StripDomain(orig));
                        bModified = true;
                    }
                    else
                    if (expr.Prefixes.ContainsKey(EllaVanPrefixes.KEY_MAPPING))
                    {
                        // orig is reassigned, so later COMPLEX expressions work on the key-mapped
                        // value.
                        orig = AALPropvalsProcessor.ProcessKeyMapping(this.DomainName, orig);
                        resMulti.Add(AALPropValsParsers.ConvertPropertyValues(orig));
                        bModified = true;
                    }
                    else
                    if (expr.Prefixes.ContainsKey(EllaVanPrefixes.APPLIST))
                    {
                        resMulti.Add(AALPropValsParsers.RemoveEntryPrefixes(orig));
                        bModified = true;
                    }
                    else if (expr.Prefixes.ContainsKey(EllaVanPrefixes.ServerFromCNAME))
                    {
                        resMulti.Add(AALPropValsParsers.TrimAfterLastTag(orig));
                        bModified = true;
                    }
                    else if (MapSingleParam(expr, orig) || MapConst(expr, orig))//if we have only one parameter and if it is for mask or OPERAND
                    {
                        resMulti.Add(expr.ReportValue);
                        bModified = true;
                    }
                    else if (expr.Prefixes.ContainsKey(EllaVanPrefixes.CNAME))
                    {
                        resMulti.Add(GetContainer(orig));
                        bModified = true;
                    }
                    // Evaluated once, at the first expression that produced a value. Without
                    // COMPLEX the loop stops there; with COMPLEX every following expression that
                    // applies also adds its value.
                    if (bModified && !bComplex)
                    {
                        if (!expr.Prefixes.ContainsKey(EllaVanPrefixes.COMPLEX))
                            break;
                        bComplex = true;
                    }
                }
                if (bModified)
                {
                    newVal = MultiValue.MultiValueToString(resMulti, ";", false);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Cannot process prfix APPLY for value {0}; error message {1}", orig, ex.ToString());
                bModified = false;
            }
            return bModified;
        }

        /// <summary>
        /// Exact, case-sensitive match of the whole value against AttributeValue.
        /// </summary>
        private bool MapConst(PropAttributeValue expr, string orig)
        {
            return string.Compare(expr.AttributeValue, orig) == 0;
        }

        /// <summary>
        /// The MASK and OPERAND test runs first, and CONTAINS is tried only when it fails.
        /// </summary>
        private bool MapSingleParam(PropAttributeValue expr, string orig)
        {
            return MapMaskOrOperand(expr, orig) ||
            MapContains(expr, orig);
        }

        /// <summary>
        /// Case-insensitive substring test. For example, orig "CN=Admins" matches AttributeValue
        /// "admin".
        /// </summary>
        private bool MapContains(PropAttributeValue expr, string orig)
        {
            bool res = false;
            if (expr.Prefixes.ContainsKey(EllaVanPrefixes.CONTAINS))
            {
                res = orig.ToLower().Contains(expr.AttributeValue.ToLower());
            }
            return res;
        }

        /// <summary>
        /// Needs both MASK and OPERAND. All three numbers must parse as Int32, or the exception
        /// aborts the whole MapOrigValue. For example, orig 514, mask 2, AND, value 2 matches. "OR"
        /// compares the bitwise OR and any other operand compares the product.
        /// </summary>
        private bool MapMaskOrOperand(PropAttributeValue expr, string orig)
        {
            bool bMasked = false;
            if (expr.Prefixes.ContainsKey(EllaVanPrefixes.MASK))
            {
                if (expr.Prefixes.ContainsKey(EllaVanPrefixes.OPERAND))
                {
                    int intOrig = Convert.ToInt32(orig);
                    int intMask = Convert.ToInt32(expr.Prefixes[EllaVanPrefixes.MASK]);
                    int intRes = Convert.ToInt32(expr.AttributeValue);
                    string operand = expr.Prefixes[EllaVanPrefixes.OPERAND];
                    // Operand names are matched case-sensitively, so "and" falls into the default
                    // case. For example, orig 3, mask 2 and value 6 match there, because 3*2 is 6.
                    switch (operand)
                    {
                        case "AND":
                            bMasked = ((intOrig & intMask) == intRes);
                            break;
                        case "OR":
                            bMasked = (((intOrig | intMask) == intRes));
                            break;
                        default: bMasked = ((intOrig * intMask) == intRes);
                            break;
                    }
                }
            }
            return bMasked;
        }

        /// <summary>
        /// Returns DN unchanged when either DomName or DN is empty; otherwise returns the object
        /// path that AD_Utils.DNToObjectPath builds with its flag set to true.
        /// </summary>
        private string GetContainer(string DN)
        {
            string convertedDN = DN;
            if (false == string.IsNullOrEmpty(DomName))
            {
                if (false == string.IsNullOrEmpty(DN))
                {
                    convertedDN = string.Empty;
                    AD_Utils.DNToObjectPath(DN, DomName, false);
                    convertedDN = AD_Utils.DNToObjectPath(DN, DomName, true);
                }
            }
            return convertedDN;
        }
    }
}
