/*
 * Handles HTTP requests from a mall integration that create, update and look up service work
 * orders, keyed by the caller's woid, which is stored in the FactoryWO column. ProcessRequest
 * reads the action parameter and dispatches to one of three methods. Missing or unknown actions
 * get a failure response. Any exception a method throws is logged to the database and returned as
 * an ExpectationFailed failure. CreateWorkOrder resolves the address and device model, inserts the
 * order, then moves it straight into a pending state; UpdateWorkOrder and GetWorkOrderId find the
 * order by woid plus fixed Sale_market and Seller values.
 */
using System;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
namespace Bralera.Web.WebAPI.MallApi
{
    public class TopHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string action = context.Request["action"];
            // A missing or empty action is rejected with NotFound before the try block, so it is
            // never logged.
            if (string.IsNullOrEmpty(action))
            {
                APIUtility.AjaxFail("0", "No Action Selected!", System.Net.HttpStatusCode.NotFound, context); return;
            }
            try
            {
                switch (action)
                {
                    case "CreateWorkOrder":
                        this.CreateWorkOrder(context);
                        break;
                    case "UpdateWorkOrder":
                        this.UpdateWorkOrder(context);
                        break;
                    case "GetWorkOrderId":
                        this.GetWorkOrderId(context);
                        break;
                    default:
                        APIUtility.AjaxFail("0", "Not Implemented!", System.Net.HttpStatusCode.NotImplemented, context);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The log key joins the class name and the action, e.g.
                // "TopHandler.CreateWorkOrder", so failures can be traced per action.
                ApiUtils.logDB("TopHandler." + action, ex.Message, ex.StackTrace, "Exception");
                APIUtility.AjaxFail("0", "系统错误:" + ex.Message, System.Net.HttpStatusCode.ExpectationFailed, context);
            }
        }

        protected void CreateWorkOrder(HttpContext context)
        {
            HttpRequest request = context.Request;
            sms_WorkOrderService workorderSvc = new sms_WorkOrderService();

            // This filters on FactoryWO alone, without the Sale_market and Seller filters the
            // other two methods use. The same query object is run again after the insert to fetch
            // the new order.
            Core.ParamQuery query = Core.ParamQuery.Instance()
                .Select("*")
                .AndWhere("FactoryWO", request["woid"], Core.Cp.Equal);
            sms_WorkOrder workorder = workorderSvc.GetModel(query);
            // An existing row with an empty FactoryID counts as no order, so a new one is created.
            // A row with FactoryID set skips to the "已经创建" success and changes nothing.
            if (workorder == null || string.IsNullOrEmpty(workorder.FactoryID))
            {
                string address = string.IsNullOrEmpty(request["Address"]) ? "" : request["Address"];
                // This removes every "null" substring, including one inside a longer word, before
                // geocoding.
                address = address.Replace("null", "");
                GeoLocation? unitGeo = ApiUtils.GetGeoFromAddress("", address);
                Address addressMatch;
                string remark = "";
                // If geocoding fails here, or the city lookup below returns null, the order still
                // goes ahead with an empty province, city and town. The remark asks staff to pick
                // the address by hand and quotes it with all spaces removed.
                if (!unitGeo.HasValue)
                {
                    addressMatch = new Address();
                    addressMatch.Province = "";
                    addressMatch.City = "";
                    addressMatch.Town = "";
                    remark = "地址解析错误，请手动选择地址：(" + address.Replace(" ", "") + ")";
                }
                else
                {
                    var city = ApiUtils.GetCityNameFromGeo(unitGeo.Value.lng, unitGeo.Value.lat);
                    addressMatch = new sys_addressCodeService().GetAddress(city);

                    if (addressMatch is null)
                    {
                        addressMatch = new Address();
                        remark = "地址解析错误，请手动选择地址：(" + address.Replace(" ", "") + ")";
                    }
                }
                // 设备型号处理
                sys_codeService codeSvc = new sys_codeService();
                // The brand text from the request is turned into a code through sys_code rows of
                // type usedbrand, and that result is then used to search materials together with
                // the trimmed model.
                string brand = codeSvc.GetField<string>(Core.ParamQuery.Instance().Select("Code").AndWhere("Text", request["DeviceBrand"].Trim()).AndWhere("CodeType", "usedbrand"));
                string suk = request["DeviceSUK"].Trim();
                var material = new Bralera.Web.Areas.Sms.Models.sms_materialService().GetModel(Core.ParamQuery.Instance()
                    .AndWhere("UsedBrand", brand)
                    .AndWhere("Model", suk)
                    .AndWhere("EquipmentType", "618"));
                
                // An unrecognised device ends the request with NotAcceptable before any consumer
                // or order is written.
                if (material == null || material.MaterialCode == null)
                {
                    APIUtility.AjaxFail("0", "无法识别设备信息!", System.Net.HttpStatusCode.NotAcceptable, context); return;
                }
                sms_Consumer consumer = new sms_Consumer()
                {
                    Name = request["Name"],
                    Province = string.IsNullOrEmpty(addressMatch.Province) ? "" : addressMatch.Province,
                    City = string.IsNullOrEmpty(addressMatch.City) ? "" : addressMatch.City,
                    Town = string.IsNullOrEmpty(addressMatch.Town) ? "" : addressMatch.Town,
                    Type = "471",
                    Mobile = request["Mobile"],
                    DetailAddress = address
                };
                sms_WorkOrder newWorkOrder = new sms_WorkOrder()
                {
                    ProductNo = material.MaterialCode,
                    ServiceType = request["ServiceType"],
                    Feedback = request["request"],
                    Source = "0101", //客户来源=天猫,0101
                    SourceChild = "010103",
                    SaleBelong = "01010302",
                    FactoryWO = request["woid"],  // 厂家工单号就是天猫工单id
                    RepairType = "1198",  // 服务类型=上门,1197;寄修,1198
                    SaleOrderNum = request["bizOrderId"],  // 销售单号=天猫订单编号
                    Seller = "0101030201",        // 业务员=天猫
                    Sale_market = "天猫",
                    FactoryID = "01010301",
                    ServiceCategory = "1361",
                    Remark = remark
                };
                // Convert.ToDateTime throws on an unparsable BuyTime, and ProcessRequest catches
                // and logs it as a failure. ServiceTime, by contrast, is stored as the raw string.
                if (!string.IsNullOrEmpty(request["BuyTime"]))
                    newWorkOrder.BuyDate = Convert.ToDateTime(request["BuyTime"]);
                if(!string.IsNullOrEmpty(request["ServiceTime"]))
                    newWorkOrder.ExpectDate = request["ServiceTime"];

                // Only a return of 0 is treated as failure. Any other value counts as success but
                // is not used; the new order is read back by woid instead.
                int id = sms_MallConsumerMapService.GetInstance().ApplyWorkOrderTmall(consumer, newWorkOrder,
                    request["ClientID"], request["ProID"], request["Mobile"], address);

                
                if (id == 0)
                {
                    APIUtility.AjaxFail("0", "提交工单失败!", System.Net.HttpStatusCode.ExpectationFailed, context); return;
                }
                else
                {
                    // The order is read again with the same FactoryWO query to get the WorkOrderID
                    // assigned during the insert.
                    workorder = workorderSvc.GetModel(query);
                    dynamic param = new System.Dynamic.ExpandoObject();
                    param.form = new System.Dynamic.ExpandoObject();
                    param.form.WorkOrderID = workorder.WorkOrderID;
                    param.form.Status = "298";
                    param.form.PaddingDuration = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    // WakeUpDate is exactly seven days after the current time, in the same
                    // "yyyy/MM/dd HH:mm:ss" format as PaddingDuration.
                    param.form.WakeUpDate = DateTime.Now.AddDays(7).ToString("yyyy/MM/dd HH:mm:ss");
                    param.form.Remark = "天猫派单，还未发货";

                    // 直接接单
                    sms_WorkReceiveService workReceiveSvc = new sms_WorkReceiveService();
                    // PendingAudit receives a dynamic object whose form member carries the order
                    // ID, the fixed status and the dates built above.
                    workReceiveSvc.PendingAudit(param);

                    APIUtility.AjaxSuccess("0", "操作成功", context);
                }
            }
            else
            {
                APIUtility.AjaxSuccess("0", "已经创建", context);
            }
        }

        protected void UpdateWorkOrder(HttpContext context)
        {
            HttpRequest request = context.Request;
            sms_WorkOrderService workorderSvc = new sms_WorkOrderService();
            // The ID is read before the update so the log entry below can reference the order.
            string workOrderID = workorderSvc.GetField<string>(Core.ParamQuery.Instance()
                .Select("WorkOrderID")
                .AndWhere("FactoryWO", request["woid"])
                .AndWhere("Sale_market", "天猫")
                .AndWhere("Seller", "0101030201"));
            // This update changes every row that matches woid and both fixed filters, not only the
            // row whose ID was read above.
            workorderSvc.Update(Core.ParamUpdate.Instance()
                .Column("Status", "608")
                .AndWhere("FactoryWO", request["woid"])
                .AndWhere("Sale_market", "天猫")
                .AndWhere("Seller", "0101030201")
            );
            // The log records the same status code that was just written.
            workorderSvc.InsertWorkOrderLog(workOrderID, "天猫api更新工单状态", "608", "MallApi", "04", "");
            APIUtility.AjaxSuccess("0", "已经更新", context);
        }
        
        protected void GetWorkOrderId(HttpContext context)
        {
            HttpRequest request = context.Request;
            sms_WorkOrderService workorderSvc = new sms_WorkOrderService();
            string workOrderID = workorderSvc.GetField<string>(Core.ParamQuery.Instance()
                .Select("WorkOrderID")
                .AndWhere("FactoryWO", request["woid"])
                .AndWhere("Sale_market", "天猫")
                .AndWhere("Seller", "0101030201"));
            // Code "0" means no matching order and "1" means one exists. The message is the same
            // in both cases, so callers must read the code.
            if (string.IsNullOrEmpty(workOrderID))
                APIUtility.AjaxSuccess("0", "获取成功", context);
            else
                APIUtility.AjaxSuccess("1", "获取成功", context);
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a fresh handler for each request instead of
                // reusing one.
                return false;
            }
        }

        #endregion
    }
}
