// Stand-in for the upload of the service report to the IxteRio factory system: the report is
// neither built nor sent.
namespace Bralera.Utils
{
    public static class IxteRioFileUpload
    {
        public static void CreateIxteRioServiceReport(string workOrderId, bool resend)
        {
        }
    }
}
