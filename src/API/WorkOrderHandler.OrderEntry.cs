/*
 * Request handlers for work orders that read form or query values from HttpContext, call the
 * Bralera services and write JSON replies through APIUtility. The material lookup and order
 * submission first work out which organization code to act for: the user's own code, cut to six
 * characters when the HunHeBuShu setting is non-empty and not "true". The material lookup then
 * also replaces that code with the parent's code when the parent shares material. Order submission
 * saves the order and, if asked, immediately dispatches and completes it for the submitting
 * worker. The code-list and brand methods just serialize service lists.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单接口数据处理
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取销售领料单耗材
        /// </summary>
        /// <param name="context"></param>
        public void GetSalesOrderMaterialPage(SecureWorker user, HttpContext context)
        {
            string industryType = context.Request["industryType"];
            string usedBrand = context.Request["usedBrand"];
            string equipmentType = context.Request["equipmentType"];
            string keyword = context.Request["keyWord"];
            string txtpagesize = context.Request["pageSize"];
            string txtpageindex = context.Request["pageNum"];

            // A CheckNum result of 0 falls back to page size 10 and page 1; any other result is
            // used as is, so pageSize=25 stays 25.
            int pagesize = CheckNum(txtpagesize) == 0 ? 10 : CheckNum(txtpagesize);
            int pageindex = CheckNum(txtpageindex) == 0 ? 1 : CheckNum(txtpageindex);
            string strOrgCode = "";
            //业务需求  本部员工看本部物料  分公司员工看分公司物料
            sys_user userModel = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            // These master settings decide below whether the organization code is truncated.
            SiteSettings st = SettingsManager.GetMasterSettings(false);
            if (userModel != null && !String.IsNullOrEmpty(userModel.OrganizeCode))
            {
                strOrgCode = userModel.OrganizeCode;
                // Truncation happens only when HunHeBuShu is set and is not exactly "true": with
                // "false", code "12345678" becomes "123456", while codes shorter than six
                // characters are kept whole. A null or empty setting keeps the full code.
                if (!String.IsNullOrEmpty(st.HunHeBuShu) && st.HunHeBuShu != "true")
                {
                    if (userModel.OrganizeCode.Length >= 6)
                    {
                        strOrgCode = userModel.OrganizeCode.Substring(0, 6);
                    }
                }
                // Looks up the resolved organization to find its parent. A ParentCode of "0", null
                // or empty leaves strOrgCode unchanged.
                sys_organize orgMocel = new sys_organizeService().GetModel(ParamQuery.Instance().Select("OrganizeCode,ParentCode").AndWhere("organizecode", strOrgCode), true);
                if (orgMocel.ParentCode != "0" && orgMocel.ParentCode != null && orgMocel.ParentCode != "")
                {
                    sys_organize parentMocel = new sys_organizeService().GetModel(ParamQuery.Instance().Select("OrganizeCode,ParentCode,IsShareMaterial").AndWhere("organizecode", orgMocel.ParentCode), true);
                    // Only a parent with IsShareMaterial true takes over, so a branch under a
                    // sharing parent queries the parent's materials instead of its own.
                    if (parentMocel != null && parentMocel.IsShareMaterial == true)
                    {
                        strOrgCode = parentMocel.OrganizeCode;
                    }
                }
            }
            else
            {
                // Used when the user record is missing or has no organization code: the token's
                // OrganizeCode is taken without truncation, but the same parent-sharing check
                // follows.
                strOrgCode = user.OrganizeCode;
                sys_organize orgMocel = new sys_organizeService().GetModel(ParamQuery.Instance().Select("OrganizeCode,ParentCode").AndWhere("organizecode", strOrgCode), true);
                if (orgMocel.ParentCode != "0" && orgMocel.ParentCode != null && orgMocel.ParentCode != "")
                {
                    sys_organize parentMocel = new sys_organizeService().GetModel(ParamQuery.Instance().Select("OrganizeCode,ParentCode,IsShareMaterial").AndWhere("organizecode", orgMocel.ParentCode), true);
                    if (parentMocel != null && parentMocel.IsShareMaterial == true)
                    {
                        strOrgCode = parentMocel.OrganizeCode;
                    }
                }
            }
            // Both queries use the same resolved strOrgCode and keyword. Their results are
            // serialized separately and returned together as two payloads.
            var q = new sms_materialService().GetSalesOrderMaterialPage(strOrgCode, industryType, equipmentType, usedBrand, keyword, pagesize, pageindex);

            var userlist = new sys_userUniversalMapService().GetUserUniversalMapByKeywords(user.WorkerCode, keyword, strOrgCode);
            APIUtility.AjaxSuccessTwo(JsonConvert.SerializeObject(q), JsonConvert.SerializeObject(userlist), "操作成功！", context);
        }
        /// <summary>
        /// 获取工单耗材型号列表
        /// </summary>
        /// <param name="context"></param>
        public void GetEquipmentList(HttpContext context)
        {
            HttpRequest request = context.Request;


            List<object> list = new sys_codeService().GetParentValueTextListByType("EquipmentType");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 提交工单
        /// </summary>
        /// <param name="context"></param>
        public void AddWorkOrder(SecureWorker user, HttpContext context)
        {
            string workOrderId = context.Request["workorderid"];//工单编码
            string workOrderJson = context.Request["workorderjson"];//工单 json
            string RepairOrder =context.Request["RepairOrder"];    //上次维修单编号
            string isDirectFinish = context.Request["isDirectFinish"];    //是否直接完工

            bool isEdit = false;
            // A non-empty workorderid marks an edit of an existing order; an empty one creates a
            // new order.
            if (!String.IsNullOrEmpty(workOrderId))
            {
                isEdit = true;
            }


            sys_user userModel = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            // Settings here come from a new SiteSettings instance rather than
            // SettingsManager.GetMasterSettings. Truncation depends on that instance's HunHeBuShu,
            // and no parent-sharing step follows.
            SiteSettings st = new SiteSettings();
            string strOrgCode = "";
            if (userModel != null && !String.IsNullOrEmpty(userModel.OrganizeCode))
            {
                strOrgCode = userModel.OrganizeCode;
                if (!String.IsNullOrEmpty(st.HunHeBuShu) && st.HunHeBuShu != "true")
                {
                    if (userModel.OrganizeCode.Length >= 6)
                    {
                        strOrgCode = userModel.OrganizeCode.Substring(0, 6);
                    }
                }
            }
            // The service returns the order id, which replaces workOrderId so the direct-finish
            // steps and the reply use the saved order's id.
            workOrderId = new sms_WorkOrderService().AddWorkOrder(workOrderId, RepairOrder, workOrderJson, isEdit, user.WorkerCode, user.WorkerName, strOrgCode);

            // Only the exact value "1" triggers this. The order is first passed to
            // EditMuliteWorkOrder with the worker's code and organization name, then to
            // UpdateWorkOrder with today's short date, the slot "00:00-24:00" and the note 直接完工.
            if (isDirectFinish == "1")
            {
                sms_worker wk = new sms_workerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("WorkerCode",user.WorkerCode), true);
                new sms_WorkDispatchService().EditMuliteWorkOrder(wk.WorkerCode, wk.OrganizeName, workOrderId);
                new sms_WorkDispatchService().UpdateWorkOrder(wk.WorkerCode, DateTime.Now.ToShortDateString(), "00:00-24:00", "直接完工", workOrderId);
            }

            APIUtility.AjaxSuccessMsg(workOrderId, "操作成功！", context);

        }
        /// <summary>
        /// 获取服务类型列表
        /// </summary>
        /// <param name="context"></param>
        public void GetServiceTypeList(HttpContext context)
        {
            HttpRequest request = context.Request;


            // The reply lists the codes of type ServiceType as returned by GetServiceType.
            List<object> list = new sys_codeService().GetServiceType("ServiceType");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 产品品牌
        /// </summary>
        /// <param name="context"></param>
        public void GetBrandList(HttpContext context)
        {
            HttpRequest request = context.Request;


            // The list is built from codes of type UsedBrand by the service's NoPeiJianBrand
            // variant.
            List<object> list = new sys_codeService().GetValueTextListByTypeNoPeiJianBrand("UsedBrand");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 产品品牌
        /// 子公司的品牌编码不区分大小写
        /// </summary>
        /// <param name="context"></param>
        public void GetBrandList(SecureWorker  user,HttpContext context)
        {
            HttpRequest request = context.Request;

            // The worker's OrganizeName selects the UsedBrand code list, so different
            // organizations can get different brand lists.
            sms_worker q = new sms_workerService().GetModel(ParamQuery.Instance().Select("OrganizeName").AndWhere("WorkerCode",user.WorkerCode), true);

            List<object> list = new sys_codeService().GetCodeTextListByTypeNoCache("UsedBrand",q.OrganizeName);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        /// <summary>
        /// 获取工单费用
        /// </summary>
        /// <param name="context"></param>
        public void GetWorkOrderFee(SecureWorker user, HttpContext context)
        {
            HttpRequest request = context.Request;
            // The reply is always the same constant fee value, whatever the user and request
            // contain.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(0.01), "操作成功", context);
        }
    }
}
