/*
 * Exposes the dispatch-related work order endpoints of the handler: assigning a worker and service
 * point, moving orders into or out of a pool, binding serial codes, and lookups for consumers,
 * service points and workers. Every method reads form or query values from the HttpContext request
 * and checks the required ones in order, returning an AjaxFail on the first one that is missing.
 * Otherwise it makes one or a few service calls and writes the outcome through APIUtility. Write
 * operations count a positive integer from the service as success. Two consumer lookups scope
 * their queries by an organize code derived from the caller's user record and the master settings.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;

using Bralera.Utils;
using System.Dynamic;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取工单统计列表
        /// </summary>
        /// <param name="context"></param>
        public void WorkOrderStatisticsThird(HttpContext context,SecureWorker user)
        {
            // Looks up data for the caller's WorkerCode only, with no request parameters, and
            // serializes whatever the role service returns as the success payload.
            var data = new sys_roleService().GetRoleMenuCloumnsThird(user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data),"操作成功",context);
        }
        /// <summary>
        /// 修改指派信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void EditDispatch(SecureWorker user,HttpContext context)
        {
            // The parameters are validated in the order WorkOrderID, ServicePoint, WorkerID, so
            // the client sees only the first missing one. ExpectDate, ExpectTimeSlot and Remark
            // are optional.
            var workOrderID = context.Request["WorkOrderID"];
            var workerID = context.Request["WorkerID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "请选择工单后进行分配", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var servicePoint = context.Request["ServicePoint"];
            var expectDate = context.Request["ExpectDate"];
            var expectTimeSlot = context.Request["ExpectTimeSlot"];
            var remark = context.Request["Remark"];
            if (string.IsNullOrEmpty(servicePoint))
            {
                APIUtility.AjaxFail("0", "选择服务网点", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(workerID))
            {
                APIUtility.AjaxFail("0", "选择师傅信息异常", HttpStatusCode.NotAcceptable, context);
                return;
            }
            //进行工单指派
            var result = new sms_WorkDispatchService().EditMuliteWorkOrder(workerID, servicePoint, workOrderID);
            // A positive count from the service means the assignment went through. Only then are
            // the optional schedule fields written; otherwise the request ends with the generic
            // failure at the bottom.
            if (result > 0)
            {                
                var objecUpdate = ParamUpdate.Instance();
                if (!string.IsNullOrEmpty(expectDate))
                {
                    objecUpdate.Column("ExpectDate", expectDate);
                }
                if (!string.IsNullOrEmpty(expectTimeSlot))
                {
                    objecUpdate.Column("ExpectTimeSlot", expectTimeSlot);
                }
                if (!string.IsNullOrEmpty(remark))
                {
                    objecUpdate.Column("Remark", remark);
                }
                // Passes the three optional values exactly as read, empty or not, together with
                // the caller's WorkerCode, so any blank handling happens inside UpdateWorkOrder.
                new sms_WorkDispatchService().UpdateWorkOrder(user.WorkerCode,expectDate,expectTimeSlot,remark,workOrderID);
                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;
            }
            APIUtility.AjaxFail("0", "分派工单失败", HttpStatusCode.NotAcceptable, context);
            return;
        }
        protected void AddToWorkOrderPool(SecureWorker user, HttpContext context)
        {
            var workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "请选择工单后进行分配", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Hands both the full user and its OrganizeCode to the service, and treats a positive
            // return as success.
            var result = new sms_WorkDispatchService().AddToWorkOrderPool(user, workOrderID,user.OrganizeCode);
            if (result > 0)
            {               
                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;
            }
            APIUtility.AjaxFail("0", "分派工单失败", HttpStatusCode.NotAcceptable, context);
            return;
        }
        protected void CancelToWorkOrderPool(SecureWorker user, HttpContext context)
        {
            var workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "请选择工单后进行分配", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Mirrors AddToWorkOrderPool with the same arguments and the same success rule,
            // calling the cancel operation instead.
            var result = new sms_WorkDispatchService().CancelToWorkOrderPool(user, workOrderID, user.OrganizeCode);
            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;
            }
            APIUtility.AjaxFail("0", "分派工单失败", HttpStatusCode.NotAcceptable, context);
            return;
        }
        /// <summary>
        /// 绑定S/N码
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void BindQRCode(SecureWorker user, HttpContext context)
        {
            //1.获取参数集
            //2.解析参数，验证参数为空

            var workOrderID = context.Request["WorkOrderID"];
            // Only WorkOrderID is required here. RowID and SerialNum go to the service unchecked,
            // even when they are empty or absent.
            var rowID = context.Request["RowID"];
            var serialNum = context.Request["SerialNum"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单编号为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var result = new sms_ProductSerialCodeService().BindQRCode(user.WorkerCode, workOrderID, rowID, serialNum);
            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;
            }
            APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            return;
        }
        /// <summary>
        /// 获取消费者信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerInfoByConsumerID(SecureWorker user, HttpContext context)
        {            
            var request = context.Request;
            var consumerID = request["ConsumerID"];
            var consumerAddressID = request["ConsumerAddressID"];
            // Reads the caller's OrganizeCode from the enabled user row matching WorkerCode. If no
            // row is found or the code is empty, ParentOrgCode stays empty.
            var organize = new sys_userService().GetModel(
                ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1));
            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            string ParentOrgCode = "";
            if (organize != null && !string.IsNullOrEmpty(organize.OrganizeCode))
            {
                ParentOrgCode = organize.OrganizeCode;
                // Truncation applies only when HunHeBuShu is set and is not exactly "true". The
                // comparison is case-sensitive, so "True" still truncates. For example, an
                // OrganizeCode of "12345678" becomes "123456", while a code shorter than 6
                // characters is kept whole.
                if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu != "true")
                {
                    if (organize.OrganizeCode.Length >= 6)
                    {
                        ParentOrgCode = organize.OrganizeCode.Substring(0, 6);
                    }
                }
            }
            //获取消费者信息
            var consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("ConsumerID", consumerID)
                .AndWhere("Organize", ParentOrgCode));
            // The consumer must match both ConsumerID and the derived organize code, so a valid ID
            // from another organization also lands here.
            if (consumer == null)
            {
                APIUtility.AjaxFail("0", "消费者信息不存在", HttpStatusCode.NotAcceptable, context);
                return;
            }
            List<object> consumerMobileList = new List<object>();
            // The first phone entry always holds the consumer's own Name, Mobile and Tel, with
            // nulls in Name and Tel replaced by empty strings. The Phone of this entry can still
            // be null.
            consumerMobileList.Add(new
            {
                ConsumerName = consumer.Name ?? "",
                Phone = consumer.Mobile,
                Tel = consumer.Tel ?? ""
            });
            // A second contact entry is added only when Phone is non-empty. It pairs that number
            // with RVPerson and SpareMobile.
            if (!string.IsNullOrEmpty(consumer.Phone))
            {
                consumerMobileList.Add(new
                {
                    ConsumerName = consumer.RVPerson ?? "",
                    Phone = consumer.Phone,
                    Tel = consumer.SpareMobile ?? ""//备用电话
                });
            }
            // The address must belong to the same consumer. ConsumerAddressID is not validated,
            // and the lookup result is serialized as returned, without a null check.
            var consumerAddress = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().Select("*").AndWhere("ID", consumerAddressID)
                .AndWhere("ConsumerID", consumerID));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                Info = consumer,
                PhoneList = consumerMobileList,
                Address = consumerAddress
            }), "操作成功！", context);
        }
        /// <summary>
        /// 根据客户电话获取客户信息列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetConsumerInfoByMobile(SecureWorker user, HttpContext context)
        {            
            var request = context.Request;
            var keywords = request["keywords"];
            if (string.IsNullOrEmpty(keywords))
            {
                APIUtility.AjaxFail("-1", "查询关键字不能为空!", HttpStatusCode.NotAcceptable, context);
                return;
            }            
            // Keywords of 7 characters or fewer return success with an empty data string and run
            // no query. For example, "1380013" returns nothing, while "13800138" searches.
            if (keywords.Length <= 7)
            {
                APIUtility.AjaxSuccess("", "操作成功！", context);
                return;
            }
            var organize = new sys_userService().GetModel(
                ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1));
            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            string ParentOrgCode = "";
            // Same organize-code derivation as in GetConsumerInfoByConsumerID: the full code, or
            // its first 6 characters when HunHeBuShu is set and not "true".
            if (organize != null && !string.IsNullOrEmpty(organize.OrganizeCode))
            {
                ParentOrgCode = organize.OrganizeCode;
                if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu != "true")
                {
                    if (organize.OrganizeCode.Length >= 6)
                    {
                        ParentOrgCode = organize.OrganizeCode.Substring(0, 6);
                    }
                }
            }
            var paramQuery = ParamQuery.Instance();
            // Produces value/text pairs for a picker, with text built as Name(Mobile) followed by
            // the address. There is one row per address, so a consumer with several addresses
            // appears several times. Because b.deleted must equal 0, consumers without an address
            // row drop out despite the left join.
            paramQuery.Select("a.ConsumerID as value ,a.Name+'('+a.Mobile+')'+b.address as text,b.id as ConsumerAddressID ")
                .From(" sms_Consumer a left join  sms_ConsumerAddress b on a.consumerid=b.consumerid ")
                .AndWhere("b.deleted", 0)
                .AndWhere("a.Organize", ParentOrgCode)
                .AndWhere("a.deleted", 0)
                .AndWhere("", string.Format("(a.mobile like '%{0}%' or a.tel like '%{0}%' or a.phone like '%{0}%' or a.SpareMobile like '%{0}%')", keywords.Replace("'", "''")), Cp.SQL);
            // The service result is cast with as, so a non-List result serializes as null.
            var data = new sms_ConsumerService().GetDynamicList(paramQuery) as List<object>;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }        
        /// <summary>
        /// 根据关键词获取服务网点列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetServicePointByKeyWords(SecureWorker user, HttpContext context)
        {
            //1.获取参数集
            //2.解析参数，验证参数为空
            var keyWords = context.Request["KeyWords"];
            if (string.IsNullOrEmpty(keyWords))
            {
                APIUtility.AjaxFail("0", "输入关键字", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string paraStr = string.Format(@" OrganizeCode as value, OrganizeName as text ");            
            // Only organizations flagged both IsValidPoint and IsServicePoint are returned, with
            // their name matched by substring. The keyword is quote-doubled the same way as in the
            // consumer search.
            var result = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select(paraStr)
              .AndWhere("IsValidPoint", "1").AndWhere("IsServicePoint", "1")
              .AndWhere("", string.Format("(OrganizeName like '%{0}%')", keyWords.Replace("'", "''")), Cp.SQL)) as List<object>;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
        }

        /// <summary>
        /// 获取师傅列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetWorkerList(SecureWorker user, HttpContext context)
        {
            //1.获取参数集
            //2.解析参数，验证参数为空
            var workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var servicePoint = context.Request["ServicePoint"];
            if (string.IsNullOrEmpty(servicePoint))
            {
                APIUtility.AjaxFail("0", "请先选择服务网点", HttpStatusCode.NotAcceptable, context);
                return;
            }
            //获取师傅列表
            var result = new sms_WorkDispatchTypeService().GetWorkerListByServicePoint(workOrderID, servicePoint);
            // Setting the key through the IDictionary view of an ExpandoObject wraps the list
            // under a WorkerList property in the serialized output.
            IDictionary<string, object> objectResult = new ExpandoObject();
            objectResult["WorkerList"] = result;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(objectResult), "操作成功!", context);
            return;
        }

        /// <summary>
        /// 获取工单指派师傅与服务网点信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetDispatchWorkerInfo(SecureWorker user, HttpContext context)
        {
            var workOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单信息异常", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Passes the caller's WorkerCode and OrganizeCode along with the order ID, and returns
            // the service result as is, with no success check.
            var result = new sms_WorkDispatchService().GetDispatchWorkerInfo(workOrderID, user.WorkerCode, user.OrganizeCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功!", context);
        }
    }
}
