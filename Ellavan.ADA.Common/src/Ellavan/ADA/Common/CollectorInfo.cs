/*
 * Holds descriptive data about a collector product: code, internal and display names, numeric id,
 * family name and session provider, each as a plain get/set property with no checks.
 */
using System;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common
{
    public class CollectorInfo
    {
        String mProductCode;
        string mStrProductInternalName;

        string mProductDisplayName;
        int mSolution;
        string mProductFamilyName;

        eSessionProvider mProvider;

        /// <summary>
        /// The string properties stay null until they are assigned.
        /// </summary>
        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }
        public string ProductInternalName
        {
            get { return mStrProductInternalName; }
            set { mStrProductInternalName = value; }
        }
        public string ProductDisplayName
        {
            get { return mProductDisplayName; }
            set { mProductDisplayName = value; }
        }
        /// <summary>
        /// ProductId reads and writes the mSolution field and is 0 until set.
        /// </summary>
        public int ProductId
        {
            get { return mSolution; }
            set { mSolution = value; }
        }
        public string ProductFamilyName
        {
            get { return mProductFamilyName; }
            set { mProductFamilyName = value; }
        }
        public eSessionProvider Provider
        {
            get { return mProvider; }
            set { mProvider = value; }
        }
    }
}
