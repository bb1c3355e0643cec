/*
 * Maps cmdlet/parameter keys to the DetailValueType that decides where the converter puts
 * parameter values. It uses the same props-names file that AALEventMapper reads for action words,
 * loaded here as a composite container.
 */
using System;
using Ellavan.O365.ExchangeAuditDataModel;
using System.Diagnostics;
using Ellavan.Auditing.Services.Lists;
using o = Ellavan.O365.ExchangeOnlineResources.Constants;

namespace Ellavan.O365.ExchangeOnline.AALEventProcessing
{
	internal class AALPropertyTypesProvider
	{
		private INameContainer _namesContainer;

		public AALPropertyTypesProvider()
		{
			this.InitializeContainers();
		}

		public void InitializeContainers()
		{
			try
			{
				string propNamesPath = ListsUtils.GetFilePathByExecModule(o.PropNamesFile);
				// A failed load is only traced and leaves _namesContainer as it was.
				_namesContainer = PropNamesContainersLoader.LoadCompositeContainer(propNamesPath);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(o.LoadingPathPatternsError + ex.ToString());
			}
		}

		/// <summary>
		///    Maps prop name type to the DetailValueType enum
		/// </summary>
		public DetailValueType MapPropertyType(string propName)
		{
			string type = this._namesContainer.ItemName(propName);
			// Matching is case-sensitive; "string", unlisted types and a null lookup result all
			// give NoChanges.
			switch (type)
			{
				case "string": return DetailValueType.NoChanges;
				case "arrayEmptyToStart": return DetailValueType.CollectPropertyValue;
				case "arrayEmptyToAll": return DetailValueType.Unknown;
				default: return DetailValueType.NoChanges;
			}
		}
	}
}
