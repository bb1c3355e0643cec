namespace Ellavan.Common.DcLib.Ixdevo
{
	public static class IxdevoSvcInterfaceConverter
	{
		/// <summary>
		/// Returns null if the argument is not the provided interface
		/// </summary>
		public static T GetInterface<T>(object obj) where T : class
		{
			// Objects that don't implement ICustomInterface give null here, so callers must
			// null-check rather than catch a cast failure.
			ICustomInterface prov = obj as ICustomInterface;

			if (null == prov) return null;

			return prov.GetInterface<T>();
		}
	}
}
