// Part of CRVMLib, missing from the tree and written from its caller (164 VMware VI3 provider): the
// provider's collection runs (sessions), their list and the report comparing two of them. They are the
// change reporters' ones that ADCRLib holds (a session is an XML file, the report an HTML page).
namespace CRVMLib
{
    public class one_session : ADCRLib.one_session
    {
    }

    public class coll_sess : ADCRLib.coll_sess
    {
    }

    public class report_create : ADCRLib.report_create
    {
    }
}
