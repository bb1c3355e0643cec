using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.WinAPI;
using Ellavan.Common.Interfaces;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EllavanLists
{
	/// <summary>
    /// Transient EllaVan prefixes. 
    /// </summary>
	[Flags]
    public enum EllaVanPrefixes
	{
		/// <summary>
		/// COMPLEX is zero, so HasFlag(COMPLEX) is always true; test it by comparing with zero. The
		/// other members are powers of two and combine.
		/// </summary>
		COMPLEX = 0,
		OPERAND = 1,   //e.g. USER
		MASK = 2,      //e.g. USER_ACCOUNT_FLAGS
		CONTAINS = 4,
		CNAME = 8,
		MULTI = 16,
		SHOWONLYPROPNAME = 32,
		STATIC = 64,
		NOMULTI = 128,  //Don't use MULTI for flag added or removed
		KEY_MAPPING = 256,  //Used for mapping pairs key -> value. Key used for property, value- for property name
		APPLIST = 512, //List should contains keys or masks of app names
		ServerFromCNAME = 1024,
		DAYS = 2048,
		MULTI_ADD = 4096,
		MULTI_REMOVE = 8192
	}
   
}
