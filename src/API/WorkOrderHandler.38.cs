using Bralera.Models;
using Bralera.Utils;
using Bralera.Web;
using Newtonsoft.Json;
using Bralera.Models.Core;
using Bralera.Core;
using Bralera.Core.Core;
using Bralera.Data;
using Bralera.VirtualMobile;
using Bralera.WeChat.MP;
using Bralera.WeChat.MP.Common;
using Bralera.WeChat.MP.AdvancedAPIs.Card;
using Bralera.WeChat.MP.Containers;
using Bralera.WeChat.MP.Entities;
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
