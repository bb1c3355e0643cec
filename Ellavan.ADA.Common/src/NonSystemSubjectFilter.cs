/*
 * Passes only subjects from an unknown source or the event log whose initiator is not a computer
 * account and that are not marked as system.
 */
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Validation;

internal sealed class NonSystemSubjectFilter : IFilter<Subject>
{
    public bool Filter(Subject subject)
    {
        if (subject.Source != InformationSource.Unknown && subject.Source != InformationSource.EventLog)
            return false;

        if (AccountUtils.IsComputerAccount(subject.Initiator))
            return false;

        return !subject.IsSystem();
    }
}
