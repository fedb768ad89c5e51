/*
 * Serves worker requests about a work order's settlement and about applying for a remote fee or a
 * re-dispatch. For the settlement detail, the handler reads WorkOrderID from the request and loads
 * the order. It then gathers materials, products, services, packages, transfer records and a money
 * total, and returns them as one serialized JSON object. Both application methods look up the
 * calling worker by worker code to get the organize name, pass it to a service, and turn that
 * service's integer result into a success or failure message. All responses are written to the
 * given HttpContext through APIUtility.AjaxSuccess or AjaxFail.
 */
using Bralera.Core;
using Bralera.Utils;
using System.Web;
using Bralera.Models;
using System;
using System.Net;
using Newtonsoft.Json;


namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        public void GetConsumerOrder(HttpContext context)
        {
        }

        public void GetSettlementsDetail(SecureWorker user, HttpContext context)
        {
            var WorkOrderID = context.Request["WorkOrderID"];
            // A missing or empty ID fails with NotAcceptable before any database lookup is made.
            if (string.IsNullOrEmpty(WorkOrderID))
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
            else
            {
                // Falling back to an empty view_WorkOrder keeps the WorkOrderID null check below
                // working when no row matches, instead of failing on a null model.
                var WorkOrder = new view_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true) ?? new view_WorkOrder();
                // The sms_WorkOrder model, not the view, feeds the package lists and the time
                // values further down.
                var wo = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                if (WorkOrder.WorkOrderID == null)
                    APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                else
                {
                    var sms_WorkOrderMaterialsService = Bralera.Models.sms_WorkOrderMaterialsService.GetInstance();
                    var sms_consumerMaterialService = Bralera.Models.sms_consumerMaterialService.GetInstance();
                    // These list queries are filtered by the calling worker's code, while the
                    // content and the money totals use only the work order ID.
                    var MaterialList = sms_WorkOrderMaterialsService.GetWorkOrderMaterial(WorkOrderID, user.WorkerCode);
                    var productList = sms_WorkOrderMaterialsService.GetWorkOrderProductNew(WorkOrderID, user.WorkerCode);
                    var serviceList_new = sms_WorkOrderMaterialsService.GetWorkOrderService(WorkOrderID, user.WorkerCode);
                       
                    var content = sms_WorkOrderInfoService.GetInstance().GetWorkOrderInfoContent(WorkOrderID, null);
                    var TempPackageList = sms_WorkOrderMaterialsService.GetWorkOrderTempPackage(WorkOrderID, user.WorkerCode);

                    Object PackageList;
                    var wsss = sms_consumerMaterialService.GetPackageList(wo, null);
                    PackageList = wsss;
                    object PackageDate;
                    var str = sms_consumerMaterialService.GetPackageListData(wo, null);
                    PackageDate = str;

                    // A limit of zero on the order means the shared default from Common is used
                    // instead.
                    var Timeliness = wo.WorkOrderLimitedTime == 0 ? Bralera.Core.Core.Common.WorkOrderUsedTime : wo.WorkOrderLimitedTime;
                    // Casting to double before dividing keeps the fraction, so 90 becomes 1.5
                    // rather than 1.
                    var UsedTime = Convert.ToDouble((double)wo.UsedTime / 60);

                    //增加转账记录费用
                    var sms_WOMoney = new sms_WorkOrderMoneyStorageService();
                    Object Moneylist;
                    Moneylist = sms_WOMoney.GetWorkOrderMoneyStorage(WorkOrderID);


                    decimal TotalMoney = default(decimal);
                    // The total is material money plus service money plus stored transfer money,
                    // for example 100 + 50 + 20 = 170.
                    TotalMoney += sms_WorkOrderMaterialsService.GetWorkOrderMaterialTotalMoney(WorkOrderID) + sms_WorkOrderMaterialsService.GetWorkOrderServiceTotalMoney(WorkOrderID) + sms_WOMoney.GetWorkOrderMoneyStorageTotalMoney(WorkOrderID);


                    var settlementStandard = new sms_WorkerSettlementStandardService().GetDynamic(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
                    // These property names become the JSON keys in the response, so renaming one
                    // changes what the client receives.
                    var obj = new
                    {
                        WorkOrder = EncodeWorkOrder(WorkOrder),
                        MaterialList = MaterialList,
                        productList = productList,
                        TempPackageList = TempPackageList,
                        serviceList = serviceList_new,
                        content = content,
                        PackageList = PackageList,
                        PackageDate = PackageDate,
                        Moneylist = Moneylist,
                        TotalMoney = TotalMoney,
                        settlementStandard = settlementStandard
                    };

                    // The object is serialized here and passed to AjaxSuccess as its data
                    // argument.
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(obj), "操作成功！", context);
                }
            }
        }


        //获取客户方签字服务，用于做验证处理。
        public void GetClientSaveShow(SecureWorker user, HttpContext context)
        {
            var WorkOrderID = context.Request["WorkOrderID"];

            int IsSave = 1;
            // This always answers with the quoted string "1", whatever WorkOrderID holds.
            APIUtility.AjaxSuccess("\"" + IsSave + "\"", "操作成功！", context);

        }



        public void ApplyRemoteFee(SecureWorker user, HttpContext context)
        {
            var Fee = CheckDecimal(context.Request["Fee"]);
            var Distance = CheckDecimal(context.Request["Distance"]);
            var WorkOrderID = context.Request["WorkOrderID"];
            var Remark = context.Request["Remark"];
            // The worker's OrganizeName is looked up here so it can be stored with the
            // application.
            var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
            var Result = new sms_RemoteFeeApplyService().RemoteFeeApply(WorkOrderID, user.WorkerCode, worker.OrganizeName, Fee, Distance, Remark);
            // A positive result means the application was recorded, -1 means one already exists
            // for the order, and 0 means a system error.
            if (Result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (Result == -1)
            {
                APIUtility.AjaxFail("0", "已申请远程费,不可重复申请!", HttpStatusCode.NotAcceptable, context);
            }
            else if (Result == 0)
            {
                APIUtility.AjaxFail("0", "系统错误,稍后再试!", HttpStatusCode.NotAcceptable, context);
            }


        }



        public void ApplyReDispatch(SecureWorker user, HttpContext context)
        {
           
            var WorkOrderID = context.Request["WorkOrderID"];
           
            var Remark = context.Request["Remark"];
            var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
            // A positive result means success, 0 means a system error, and -1 means the order's
            // status does not allow re-dispatch.
            var Result = new sms_WorkOrderService().ApplyReDispatch(WorkOrderID, user.WorkerCode, worker.OrganizeName,  Remark);
            if (Result > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (Result==0)
            {
                APIUtility.AjaxFail("0", "系统错误,稍后再试!", HttpStatusCode.NotAcceptable, context);
            }
            else if (Result == -1)
            {
                APIUtility.AjaxFail("0", "工单状态异常,不可申请改派!", HttpStatusCode.NotAcceptable, context);
            }


        }
    }
}
