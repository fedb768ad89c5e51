/*
 * Builds a WeChat NATIVE payment package for the sales order tied to a work order ID from the
 * request, and returns it as a JSON string. The order is looked up first. Its bill number and
 * total are passed to the WeChat wrapper, using the configuration for the service point's home
 * company. Each returned field is copied into the JSON along with status 1. If no order is found,
 * it returns status 0 with a fixed message.
 */
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using System;
using System.Collections;
using System.Web;
namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        protected String payNowPC(SecureWorker user, HttpContext context)
        {
            // Scales the order total to an integer amount in hundredths, e.g. 12.34 becomes 1234.
            int payment = 100;
            int WorkOrderID = 0;
            string goodid = string.Empty;
            string openid = string.Empty;

            var request = context.Request;

            // A missing or empty ID leaves WorkOrderID at 0.
            if (!String.IsNullOrEmpty(request["WorkOrderID"]))
            {
                WorkOrderID = Convert.ToInt32(request["WorkOrderID"]);
            }
            var salesOrder = new psi_salesOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true) ?? new psi_salesOrder();
            // An unmatched lookup yields a new empty order, so a null BillNo marks "not found".
            if (salesOrder.BillNo != null)
            {
                var workorder = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                dynamic org = new sys_organizeService().GetHomeCompanyOrgnazie(workorder.ServicePoint);
                var ip = request.UserHostAddress;
                // Addresses starting with "::", such as IPv6 loopback, are sent as IPv4 loopback
                // instead.
                if (ip.StartsWith("::")) ip = "127.0.0.1";
                WXAPI wxapi = APIUtility.GetWXInstance();
                AppSettingConfigGet config = AppSettingConfigGet.GetInstance(org.OrganizeCode.ToString());
                Hashtable ht = wxapi.GetWXPayPackage_General(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey,
         "(订单支付)" + salesOrder.BillNo, salesOrder.BillNo, salesOrder.WorkOrderID ?? "", Convert.ToInt32(salesOrder.TotalMoney * payment),
     ip, AppSettingConfigGet.GetCallBackUrl(), "", "NATIVE", "utf-8");
                var body = "{";
                var first = true;
                // Field order follows Hashtable enumeration, which is not fixed.
                foreach (var currKey in ht.Keys)
                {
                    if (!first) body += ",";
                    body += "\"" + currKey + "\":\"" + ht[currKey] + "\"";
                    first = false;
                }
                body += ",\"status\":\"1\"";
                body += "}";
                return body;
            }
            else
                return "{\"status\":\"0\",\"msg\":\"订单信息获取失败\"}";
        }
    }
}
