/*
 * Serves worker-facing read endpoints for work orders. Authenticated GET requests are routed by
 * API key to one of four lookups, each filtered to the calling worker's code and a fixed status.
 * The list lookup returns chosen columns of every matching order, joined with a code table for the
 * service type text. The three detail lookups return one order by WorkOrderID, with coded fields
 * rewritten through inherited helpers before JSON serialization. Plain GET, plain POST and secure
 * POST fall through to the base handler.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json;
using Bralera.Core;
using System.Net;
using Bralera.Core.Core;

namespace Bralera.Web.WebAPI.API
{
    public class WorkReceiveHandler : BaseHandler
    {
        /// <summary>
        /// Unauthenticated GET and POST go straight to BaseHandler, so this class adds no endpoints
        /// of its own there.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            base.HandleHttpGET(apiKey, context);
        }

        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            base.HandleHttpPOST(apiKey, context);
        }

        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            // Matching is exact and case-sensitive. Any other key answers 501 Not Implemented with
            // code "0".
            switch (apiKey)
            {
                case "GetWorkReceive":
                    this.GetWorkReceive(user, context);
                    break;
                case "GetWorkReceiveDetails":
                    this.GetWorkReceiveDetails(user, context);
                    break;
                case "GetWorkCompleteDetails":
                    this.GetWorkCompleteDetails(user, context);
                    break;
                case "GetCompleteWorkDetails":
                    this.GetCompleteWorkDetails(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// Secure POST keeps the base behaviour; every key this class handles is a GET.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            base.HandleSecureHttpPOST(apiKey, user, context);
        }

        /// <summary>
        /// Lists the orders assigned to this worker that are in SEND_SERVICE_STATUS.
        /// </summary>
        protected void GetWorkReceive(SecureWorker user, HttpContext context)
        {
            var mServ = new view_WorkOrderService();
            var query = new ParamQuery();
            query.AndWhere("WorkerID", user.WorkerCode);
            query.AndWhere("Status", CommonString.SEND_SERVICE_STATUS);
            // The left join keeps orders whose ServiceType has no sys_code row, and their
            // ServiceType comes back null instead of the order being dropped.
            query.Select("WorkOrderID,ConsumerID,B.Text as ServiceType,AppointmentDate,DistributeDate,Name,Mobile")
               .From("[dbo].[view_WorkOrder] A left join [dbo].[sys_code] B on A.ServiceType=B.Code");
            // Each dynamic row serializes under the selected column names, so ServiceType carries
            // the joined Text alias and not the code.
            List<dynamic> WorkOrders = mServ.GetDynamicList(query);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(WorkOrders), "操作成功！", context);
        }

        /// <summary>
        /// Returns one order only when its id, worker and SEND_SERVICE_STATUS all match. An order
        /// of another worker or in another status yields null and takes the failure path.
        /// </summary>
        protected void GetWorkReceiveDetails(SecureWorker user, HttpContext context)
        {

            // Request's indexer reads the query string or form. A missing key gives null, which is
            // passed on to the filter unchanged.
            string workorderid = context.Request["WorkOrderID"];
            var param = ParamQuery.Instance().AndWhere("WorkOrderID", workorderid)
               .AndWhere("WorkerID", user.WorkerCode)
               .AndWhere("Status", CommonString.SEND_SERVICE_STATUS);
            view_WorkOrder entity = new view_WorkOrderService().GetModel(param, true);
            // A miss answers with code "0" and status 501, the same status used for unknown keys.
            if (entity == null)
            {
                APIUtility.AjaxFail("0", "id有误", HttpStatusCode.NotImplemented, context);
                return;
            }
            // Each coded field is overwritten in place with the result of an inherited helper.
            // Status is rewritten last, after the query has already filtered on its raw code.
            entity.ServiceType = CodeString(entity.ServiceType);
            entity.RepairType = CodeString(entity.RepairType);
            entity.ReceivePoint = OrganizeCode(entity.ReceivePoint);
            entity.ServicePoint = OrganizeCode(entity.ServicePoint);
            entity.IsInContract = OrganizeCode(entity.IsInContract);
            entity.Province = AddressCode2String(entity.Province);
            entity.City = AddressCode2String(entity.City);
            entity.Town = AddressCode2String(entity.Town);
            entity.Zone = AddressCode2String(entity.Zone);
            entity.Status = CodeString(entity.Status);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(entity), "操作成功", context);
        }

        /// <summary>
        /// Same steps as GetWorkReceiveDetails but for RECEIVING_SERVICE_STATUS. All three detail
        /// methods return the same shape, so any field rewrite added to one must be added to the
        /// others.
        /// </summary>
        protected void GetWorkCompleteDetails(SecureWorker user, HttpContext context)
        {

            string workorderid = context.Request["WorkOrderID"];
            var param = ParamQuery.Instance().AndWhere("WorkOrderID", workorderid)
               .AndWhere("WorkerID", user.WorkerCode)
               .AndWhere("Status", CommonString.RECEIVING_SERVICE_STATUS);
            view_WorkOrder entity = new view_WorkOrderService().GetModel(param, true);
            if (entity == null)
            {
                APIUtility.AjaxFail("0", "id有误", HttpStatusCode.NotImplemented, context);
                return;
            }
            entity.ServiceType = CodeString(entity.ServiceType);
            entity.RepairType = CodeString(entity.RepairType);
            entity.ReceivePoint = OrganizeCode(entity.ReceivePoint);
            entity.ServicePoint = OrganizeCode(entity.ServicePoint);
            entity.IsInContract = OrganizeCode(entity.IsInContract);
            entity.Province = AddressCode2String(entity.Province);
            entity.City = AddressCode2String(entity.City);
            entity.Town = AddressCode2String(entity.Town);
            entity.Zone = AddressCode2String(entity.Zone);
            entity.Status = CodeString(entity.Status);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(entity), "操作成功", context);
        }

        /// <summary>
        /// Same again for COMPLETE_SERVICE_STATUS. Only the status constant in the filter differs.
        /// </summary>
        protected void GetCompleteWorkDetails(SecureWorker user, HttpContext context)
        {

            string workorderid = context.Request["WorkOrderID"];
            var param = ParamQuery.Instance().AndWhere("WorkOrderID", workorderid)
               .AndWhere("WorkerID", user.WorkerCode)
               .AndWhere("Status", CommonString.COMPLETE_SERVICE_STATUS);
            view_WorkOrder entity = new view_WorkOrderService().GetModel(param, true);
            if (entity == null)
            {
                APIUtility.AjaxFail("0", "id有误", HttpStatusCode.NotImplemented, context);
                return;
            }
            entity.ServiceType = CodeString(entity.ServiceType);
            entity.RepairType = CodeString(entity.RepairType);
            entity.ReceivePoint = OrganizeCode(entity.ReceivePoint);
            entity.ServicePoint = OrganizeCode(entity.ServicePoint);
            entity.IsInContract = OrganizeCode(entity.IsInContract);
            entity.Province = AddressCode2String(entity.Province);
            entity.City = AddressCode2String(entity.City);
            entity.Town = AddressCode2String(entity.Town);
            entity.Zone = AddressCode2String(entity.Zone);
            entity.Status = CodeString(entity.Status);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(entity), "操作成功", context);
        }

        /// <summary>
        /// Reports false. If the base type is an IHttpHandler, the runtime does not reuse one
        /// instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
