/*
 * Two handlers look up consumer product data for the calling worker and write it to the response
 * as JSON, or write a NotAcceptable failure when input is missing. GetConsumerProduct resolves a
 * work order first and takes its consumer and device from it; GetConsumerMaterial takes the
 * consumer ID straight from the request.
 */
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单处理
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取商品资料及该客户维保资料
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerProduct(SecureWorker user, HttpContext context)
        {
            string workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空!", HttpStatusCode.NotAcceptable, context);
                // Returning here keeps the lookup below from running after the failure has been
                // written.
                return;
            }

            Bralera.Models.sms_WorkOrder workorder = new Bralera.Models.sms_WorkOrderService().GetModel
                (ParamQuery.Instance().AndWhere("WorkOrderID", workOrderID), true);
            // A returned model whose WorkOrderID is null is treated the same as no match.
            if (workorder == null || workorder.WorkOrderID == null)
            {
                APIUtility.AjaxFail("0", "工单信息错误!", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // The consumer and device come from the stored work order, not from the request, and
            // the worker's code is passed along with them.
            var ConsumerProduct = new sms_consumerProductService().GetConsumerProduct("", workorder.ConsumerID, workorder.DeviceNo, user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ConsumerProduct), "操作成功！", context);
        }


        /// <summary>
        /// 获取客户单个物料
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerMaterial(SecureWorker user, HttpContext context)
        {
            string SerialNum = context.Request["SerialNum"];
            // ConsumerID is not checked, so it can reach the service as null or empty.
            string ConsumerID = context.Request["ConsumerID"];
            if (string.IsNullOrEmpty(SerialNum))
            {
                APIUtility.AjaxFail("0", "序列号不可为空!", HttpStatusCode.NotAcceptable, context);
                return;
            }

            var Material = new sms_consumerProductService().GetConsumerMaterials(ConsumerID, SerialNum, user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Material), "操作成功！", context);
        }


    }
}
