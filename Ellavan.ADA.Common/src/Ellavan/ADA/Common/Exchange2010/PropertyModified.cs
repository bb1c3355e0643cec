/*
 * Marked obsolete; pairs a value string with a matched flag, both set by the constructor and
 * changeable afterwards.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    using System;

    [Obsolete]
	public class PropertyModified
	{
		private	string	m_Value		= string.Empty;
		private	bool	m_Matched;

		public	PropertyModified(string value, bool matched)
		{
			this.m_Value = value;
			this.m_Matched = matched;
		}

		public	string	Value
		{
			get { return this.m_Value; }
			set { this.m_Value = value; }
		}

		public	bool	Matched
		{
			get { return this.m_Matched; }
			set { this.m_Matched = value; }
		}

	}
}
