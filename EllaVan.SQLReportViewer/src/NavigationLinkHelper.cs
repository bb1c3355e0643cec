/*
 * Reads navigation-link settings that are embedded in a report path, and classifies the parameters
 * those settings describe. GetNavigationLinkParameterString extracts a configuration path found
 * after a marker in the report path. HasNavigationConfig tests whether that path is present, and
 * LoadNavigationConfig deserializes the file it names. The remaining methods compare a parameter's
 * Name or Type with fixed values, ignoring case under the current culture.
 */
using System;
using System.Web.SessionState;
using EllaVan.SQLReportViewer;

internal static class NavigationLinkHelper
{
    public static bool HasNavigationConfig(string reportPath)
    {
        return string.IsNullOrEmpty(GetNavigationLinkParameterString(reportPath)) == false;
    }

    public static NavigationLinkParametersConfiguration LoadNavigationConfig(string reportPath)
    {
		string configPath = GetNavigationLinkParameterString(reportPath); 
		// A path without the marker section has nothing to load, so the method throws here instead
		// of passing an empty path to the serializer.
		if(string.IsNullOrEmpty(configPath))
		{
            throw new ArgumentException(StringDecoder.LookupString(-310050466));
		}
        return EllaVan.CommonHelper.XmlSerializeController<NavigationLinkParametersConfiguration>.Load(configPath);
    }

    public static bool IsFirstParameterName(NavigationLinkParameter parameter)
    {
        return String.Compare(parameter.Name, NavigationParameterNames.FirstParameterName, StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    public static bool IsSecondParameterName(NavigationLinkParameter parameter)
    {
        return String.Compare(parameter.Name, NavigationParameterNames.SecondParameterName, StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    #region isParameterType
    public static bool IsTextParameterType(NavigationLinkParameter parameter)
    {
        return String.Compare(parameter.Type, NavigationParameterNames.TextParameterType, StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    public static bool IsNumberParameterType(NavigationLinkParameter parameter)
    {
        return String.Compare(parameter.Type, NavigationParameterNames.NumberParameterType, StringComparison.CurrentCultureIgnoreCase) == 0;
    }

    public static bool IsDateParameterType(NavigationLinkParameter parameter)
    {
        return String.Compare(parameter.Type, NavigationParameterNames.DateParameterType, StringComparison.CurrentCultureIgnoreCase) == 0;
    }
    #endregion isParameterType
    

    /// <summary>
    /// Returns the text between the first marker and the next marker, or the end of the path.
    /// Example with marker M: "aMbMc" gives "b", and "aMMb" also gives "b" because empty pieces are
    /// dropped. A path with no marker gives an empty string.
    /// </summary>
    private static string GetNavigationLinkParameterString(string path)
    {
        int start = path.IndexOf(NavigationParameterNames.SectionMarker, StringComparison.CurrentCultureIgnoreCase);

        if (start == -1)
            return string.Empty;
        
        string pathTail = path.Substring(start);

        if (string.IsNullOrEmpty(pathTail))
            return string.Empty;

       
        string[] pathPortions = pathTail.Split(new string[] { NavigationParameterNames.SectionMarker }, StringSplitOptions.RemoveEmptyEntries);

        if (pathPortions.Length == 0)
            return string.Empty;

        return pathPortions[0];
    }        
}
