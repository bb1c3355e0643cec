namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Stored as int, so the order of these values must stay fixed.
    /// </summary>
    public enum PropertyAccuracy
        :int
    {
        Normal
        ,Unknown
        ,NotApplicable		//Property not applicable for the object		
    }//PropertyAccuracy
}
