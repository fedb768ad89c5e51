using Bralera.Models;
using Bralera.Utils;
using Bralera.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Core.Core;
using Bralera.Data;
using Bralera.VirtualMobile;
using Bralera.WeChat.MP;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
    }
}
