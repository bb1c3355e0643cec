/*
 * Cleans and merges the "who" and "where" attribution of Active Directory change records: an
 * element (ADChangeElem) and its property details (ADChangeDetails). Each who table maps an
 * account name to a DateTime, and each where table maps an account name to its server entries.
 * GetValidEntries drops every key ending in "$" and returns a new table, so the original tables
 * can be cleared or replaced without losing the filtered data. UpdateWhoADElemByDetails rolls the
 * details' attribution up into the element. The two event-based updaters stamp an audit event's
 * caller, run time and server onto a record and drop Exchange-account subjects.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.ActiveDirectory.Services;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common.Validation;

namespace Ellavan.ADA.Common.AAL
{
	public static class AALWhoUpdaterServices
	{
		/// <summary>The member attribute, lower case as AALMemberUpdater compares it.</summary>
		public const string ATTRIBUTE_MEMBER = "member";

		/// <summary>
		/// Rebuilds the element's who, where and Subjects from its own entries plus those of every
		/// detail. Computer-account subjects of the element are removed, while detail subjects are
		/// appended as they are. For a duplicate who key, the element's own time is kept, and
		/// otherwise the first detail's time wins.
		/// </summary>
		public static void UpdateWhoADElemByDetails( ADChangeElem adce )
		{
			Trace.TraceInformation(
				"AALWhoUpdaterServices.UpdateWhoADElemByDetails({0})", adce.strObjectPath + "\\" + adce.strObjectType );

			Hashtable arrWho = AALWhoUpdaterServices.GetADElemValidWho( adce );
			Hashtable arrWhere = AALWhoUpdaterServices.GetADElemValidWhere( adce );

			List<Subject> whoToKeep = new List<Subject>();
			whoToKeep.AddRange( adce.Subjects.Where( s => !AccountUtils.IsComputerAccount( s.Initiator ) ) );

			adce.Subjects.Clear();
			adce.Subjects.AddRange( whoToKeep );

			foreach( ADChangeDetails adcd in adce.arrDetails )
			{
				foreach( string who in GetADDetailValidWho( adcd ).Keys )
				{
					// The cast requires every value in a detail's who table to be a DateTime.
					DateTime oTime = ( DateTime )adcd.hWhoChanged[who];
					if( !arrWho.ContainsKey( who ) )
					{
						arrWho[who] = oTime;
						Trace.TraceInformation(
							"AALWhoUpdaterServices Check who {0} {1} for prop {2} {3}", who, oTime.ToString(), adcd.strPropName, adcd.strPropName_Full );
					}
					else
					{
						Trace.TraceInformation(
							"AALWhoUpdaterServices do not need to add who {0} {1} for prop {2} {3}", who, oTime.ToString(), adcd.strPropName, adcd.strPropName_Full );
					}
				}

				adce.Subjects.AddRange( adcd.Subjects );
			}

			foreach( ADChangeDetails adcd in adce.arrDetails )
			{
				foreach( string where in GetADDetailValidWhere( adcd ).Keys )
				{
					if( !arrWhere.ContainsKey( where ) )
					{
						arrWhere[where] = adcd.hWhereChanged[where];
					}
				}
			}

			// arrWho and arrWhere are separate copies, so clearing the originals does not empty
			// them. When a copy is empty, the record keeps its cleared original table.
			adce.hWhoChanged.Clear();
			if( arrWho.Count > 0 )
			{
				adce.hWhoChanged = arrWho;
			}
			adce.hWhereChanged.Clear();
			if( arrWhere.Count > 0 )
			{
				adce.hWhereChanged = arrWhere;
			}
		}

		/// <summary>
		/// Filters the detail's who and where entries and records the event caller with the event's
		/// run time as the detail's when. It appends the event's originating server to that
		/// caller's where list. Exchange-account subjects are then replaced by one subject for the
		/// caller.
		/// </summary>
		public static void UpdateWhoADDetail( ADChangeDetails adcd, AALResult._Event ev )
		{
			DateTime since;

			Hashtable validWho = GetADDetailValidWho( adcd );
			// A null caller is keyed as the empty string, because a Hashtable key cannot be null.
			var change_initiator = ev.Caller??string.Empty;

			validWho[ change_initiator ] = since = ev.RunDateUTC.ToSqlISODateTime();
			adcd.when = since;

			// The caller was just added, so the count is at least one here.
			if( validWho.Count > 0 )
			{
				adcd.hWhoChanged = validWho;
			}
			Hashtable validWhere = GetADDetailValidWhere( adcd );
			// The caller's server list is created on first use, and each later call appends to it,
			// even when the server is already listed.
			if( !validWhere.Contains( change_initiator ) )
			{
				validWhere[ change_initiator ] = new List<string>();
			}
			((List<string>)validWhere[ change_initiator ]).Add( ev.OriginatingServer );
			adcd.hWhereChanged = validWhere;

			string path;
			// Only the out path is used. It is passed to IsExchangeAccount to decide which
			// subjects go.
			ADsPathDetector.IsCanonicalName( ev.ObjectModified, out path );
			// The loop walks backward so that RemoveAt does not shift entries that are still to be
			// visited.
			for (int i = adcd.Subjects.Count - 1; i >= 0; i--)
			{
				if( ExchangeAccountUtils.IsExchangeAccount( path, adcd.Subjects[ i ].Initiator ) )
				{
					adcd.Subjects.RemoveAt( i );
				}
			}
			// The subject takes ev.Caller itself, not the empty-string key.
			adcd.Subjects.Add( CreateSubject( ev.Caller, (DateTime)validWho[ change_initiator ], ev.OriginatingServer ) );
		}

		/// <summary>
		/// Does the same as UpdateWhoADDetail on the element, then pushes the result down to every
		/// detail.
		/// </summary>
		public static void UpdateWhoADElemAndDetails( ADChangeElem adce, AALResult._Event ev )
		{
			DateTime since;
			Hashtable validWho = GetADElemValidWho( adce );
			var change_initiator = ev.Caller??string.Empty;

			validWho[ change_initiator ] = since = ev.RunDateUTC.ToSqlISODateTime();
			adce.when = since;

			if( validWho.Count > 0 )
			{
				adce.hWhoChanged = validWho;
			}

			Hashtable validWhere = GetADElemValidWhere( adce );
			if( !validWhere.Contains( change_initiator ) )
			{
				validWhere[ change_initiator ] = new List<string>();
			}
			((List<string>)validWhere[ change_initiator ]).Add( ev.OriginatingServer );
			adce.hWhereChanged = validWhere;

			string path;
			ADsPathDetector.IsCanonicalName( ev.ObjectModified, out path );
			for (int i = adce.Subjects.Count - 1; i >= 0; i--)
			{
				if( ExchangeAccountUtils.IsExchangeAccount( path, adce.Subjects[ i ].Initiator ) )
				{
					adce.Subjects.RemoveAt( i );
				}
			}
			adce.Subjects.Add( CreateSubject( ev.Caller, (DateTime)validWho[ change_initiator ], ev.OriginatingServer ) );

			Trace.TraceInformation( "AALWhoUpdaterServices.UpdateWhoADElemAndDetails : Set who {0}", change_initiator );

			SetWhoAndWhereToADElemDetails( adce, change_initiator, path );
		}

		private static void SetWhoAndWhereToADElemDetails( ADChangeElem adce, string who, string path )
		{
			foreach( ADChangeDetails detail in adce.arrDetails )
			{
				Hashtable validWho = GetADDetailValidWho( detail );
				if( validWho.Count > 0 )
				{
					detail.hWhoChanged = validWho;
				}
				Hashtable validWhere = GetADDetailValidWhere( detail );
				if( validWhere.Count > 0 )
				{
					detail.hWhereChanged = validWhere;
				}

				// The empty-string key stands for a null caller and is never copied to the
				// details.
				if( who.Length > 0 && adce.hWhoChanged.Contains( who ) ) // it means that ev.Caller was checked and can be returned to ADChangeDetails
				{
					detail.hWhoChanged[ who ] = adce.hWhoChanged[ who ];
				}

				for (int i = detail.Subjects.Count - 1; i >= 0; i--)
				{
					if( ExchangeAccountUtils.IsExchangeAccount( path, detail.Subjects[ i ].Initiator ) )
					{
						detail.Subjects.RemoveAt( i );
					}
				}
			}
		}

		private static Subject CreateSubject( string who, DateTime when, string server )
		{
			Subject subject = new Subject();
			subject.Initiator = who;
			subject.ModificationTime = when;
			subject.OriginatingServer = server;
			subject.Source = InformationSource.IS_Undefined;
			return subject;
		}

		/// <summary>
		/// Copies every entry whose key does not end in "$" (ordinal compare). For example,
		/// {"user1": t1, "SRV01$": t2} gives {"user1": t1}.
		/// </summary>
		private static Hashtable GetValidEntries( Hashtable start )
		{
			Hashtable validWho = new Hashtable();
			foreach( string eachWho in start.Keys )
			{
				if( eachWho.EndsWith( "$", StringComparison.Ordinal ) )
				{
					continue;
				}
				validWho[ eachWho ] = start[ eachWho ];
			}
			return validWho;
		}

		private static Hashtable GetADDetailValidWhere( ADChangeDetails detail )
		{
			return AALWhoUpdaterServices.GetValidEntries( detail.hWhereChanged );
		}
		private static Hashtable GetADDetailValidWho( ADChangeDetails detail )
		{
			return AALWhoUpdaterServices.GetValidEntries( detail.hWhoChanged );
		}

		/// <summary>
		/// Returns true when the detail's who table is empty or any key ends in "$". Unlike the
		/// Valid filters, this checks the raw table.
		/// </summary>
		public  static bool ADDetailContainsBadWho( ADChangeDetails adcd )
		{
			bool who_is_empty = adcd.hWhoChanged.Count == 0;
			foreach( string who in adcd.hWhoChanged.Keys ) // who contains string "$"
			{
				if( who.EndsWith( "$", StringComparison.Ordinal ) )
				{
					who_is_empty = true;
					break;
				}
			}
			return who_is_empty;
		}

		public static Hashtable GetADElemValidWhere( ADChangeElem adce )
		{
			return AALWhoUpdaterServices.GetValidEntries( adce.hWhereChanged );
		}

		public static Hashtable GetADElemValidWho( ADChangeElem adce )
		{
			return AALWhoUpdaterServices.GetValidEntries( adce.hWhoChanged );
		}

		/// <summary>
		/// Returns true when any subject is a computer account, or when there are no subjects at
		/// all.
		/// </summary>
		public  static bool ADElemContainsBadWho( ADChangeElem adce )
		{
			foreach( Ellavan.ADA.AuditDataModel.Subject subject in adce.Subjects )
			{
				if( AccountUtils.IsComputerAccount( subject.Initiator ) )
				{
					return true;
				}
			}
			return adce.Subjects.Count == 0;
		}
	}
}
