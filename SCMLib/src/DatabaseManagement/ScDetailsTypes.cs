/*
 * Int-backed kinds an IScDetail reports through DetailType, numbered from 0 in declaration order.
 */
namespace SCMLib.DatabaseManagement
{
    public enum ScDetailsTypes
        :int
    {
        PropertyMultipleChange
        ,DynamicPropertyChange
        ,PropertyChange
        ,PropertyNameChange				//Only Name has been changed
        ,PropertyRevertedChange
        ,AttemptPropertyChange
        ,PropertyErrorCauseMessage
        ,PropertyNameValue
    }//ScDetailsTypes
}
