// Stand-in for the upload of the service report to the IxteRio factory system: records the work
// orders whose report was asked for (Reports) instead of building and sending it.
using System.Collections.Generic;

namespace Bralera.Utils
{
    public static class IxteRioFileUpload
    {
        public static readonly List<string> Reports = new List<string>();

        public static void CreateIxteRioServiceReport(string workOrderId, bool resend)
        {
            lock (Reports)
                Reports.Add(workOrderId);
        }
    }
}
