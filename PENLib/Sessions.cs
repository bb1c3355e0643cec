// Part of PENLib, missing from the tree and written from its caller (137 PEN provider): the notifier's
// runs (sessions), their list and the report comparing two of them. They are the change reporters'
// ones that ADCRLib holds (a session is an XML file, the report an HTML page), as CRVMLib's are.
namespace PENLib
{
    public class SessionsNMC : ADCRLib.coll_sess
    {
    }

    public class ReportCreator : ADCRLib.report_create
    {
    }
}
