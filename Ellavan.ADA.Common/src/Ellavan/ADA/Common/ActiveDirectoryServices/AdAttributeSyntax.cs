/*
 * Describes an attribute's syntax, which defaults to DirectoryString, and its single-valued flag
 * kept as a string whose default comes from a resource string.
 */
using System.DirectoryServices.ActiveDirectory;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
	public class AdAttributeSyntax
	{
		private string singleValued = ResourceStrings.GetString(-1403002439);

		private ActiveDirectorySyntax syntax = ActiveDirectorySyntax.DirectoryString;

		public string SingleValued
		{
			get
			{
				return singleValued;
			}
			set
			{
				singleValued = value;
			}
		}

		public ActiveDirectorySyntax Syntax
		{
			get
			{
				return syntax;
			}
			set
			{
				syntax = value;
			}
		}
	}
}
