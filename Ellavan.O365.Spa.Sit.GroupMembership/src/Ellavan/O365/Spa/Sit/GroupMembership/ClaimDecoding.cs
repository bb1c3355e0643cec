/*
 * Parses a pipe-delimited claim-encoded principal once, in the constructor, into a prefix segment
 * and one or two value segments. Characters 0 and 3 to 5 of the prefix become byte codes, and the
 * last segment becomes the claim value, with a middle segment, when present, as the issuer.
 * Results are read-only; when the input is invalid, the other fields keep their defaults.
 */
using System;

namespace Ellavan.O365.Spa.Sit.GroupMembership
{
	public class ClaimDecoding
	{
		private string m_name;

		private bool m_valid;

		private string m_claimValue;

		private string m_issuer;

		private byte m_identityType;

		private byte m_claimType;

		private byte m_claimValueType;

		private byte m_issuerType;

		public string Name => m_name;

		public bool IsValid => m_valid;

		public string ClaimValue => m_claimValue;

		public string OriginalIssuer => m_issuer;

		public byte IdentityType => m_identityType;

		public byte ClaimType => m_claimType;

		public byte ClaimValueType => m_claimValueType;

		public byte IssuerType => m_issuerType;

		public ClaimDecoding(string principal)
		{
			m_name = principal;
			Decode();
		}

		private void SetIsValid( bool valid )
		{
			m_valid = valid;
		}

		private void SetClaimValue( string claimValue )
		{
			m_claimValue = claimValue;
		}

		private void SetOriginalIssuer( string issuer )
		{
			m_issuer = issuer;
		}

		private void SetIdentityType( byte identityType )
		{
			m_identityType = identityType;
		}

		private void SetClaimType( byte claimType )
		{
			m_claimType = claimType;
		}

		private void SetClaimValueType( byte claimValueType )
		{
			m_claimValueType = claimValueType;
		}

		private void SetIssuerType( byte issuerType )
		{
			m_issuerType = issuerType;
		}

		public bool CompareClaimType( byte ct )
		{
			return ct == ClaimType;
		}

		/// <summary>
		/// 105 is the character code of 'i', so this holds when the prefix starts with 'i'.
		/// </summary>
		public bool IsIdentity => IdentityType == 105;

		private void Decode()
		{
			// Empty entries are removed, so leading, trailing or doubled pipes do not create
			// segments; "a||b" yields two.
			string[] array = m_name.Split( new char[1]
			{
				'|'
			}, StringSplitOptions.RemoveEmptyEntries );
			if ( array.Length < 2 || array.Length > 3 )
			{
				SetIsValid( false );
			}
			// Characters 1-2 of every encoded claim prefix ("i:0#.f", "c:0o.c") are ":0".
			else if ( array[ 0 ].Substring( 1, 2 ) != ":0" )
			{
				SetIsValid( false );
			}
			else
			{
				SetIdentityType( (byte) array[ 0 ][ 0 ] );
				SetClaimType( (byte) array[ 0 ][ 3 ] );
				SetClaimValueType( (byte) array[ 0 ][ 4 ] );
				SetIssuerType( (byte) array[ 0 ][ 5 ] );
				// With three segments the middle one is the issuer; with two, OriginalIssuer stays
				// null.
				if ( array.Length == 3 )
				{
					SetOriginalIssuer( array[ 1 ] );
					SetClaimValue( array[ 2 ] );
				}
				else
				{
					SetClaimValue( array[ 1 ] );
				}
				SetIsValid( true );
			}
		}
	}
}
