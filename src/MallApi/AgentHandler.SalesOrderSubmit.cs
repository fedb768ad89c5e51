/*
 * Serves three agent mall API endpoints: a two-level material type tree, a paged material search,
 * and submission of a retail sales order posted as JSON. Each method reads the request, calls a
 * service, and writes its reply through an APIUtility helper.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// Builds the tree by pairing each top-level type with the child types listed under its
        /// value.
        /// </summary>
        public void GetIndustryTypeList(HttpContext context)
        {
            List<object> outList = new List<object>();
            sms_materialTypeService sms_materialTypeService = new sms_materialTypeService();


            List<object> materialTypeList = sms_materialTypeService.GetParentValueTextListByType(false);

            if (materialTypeList.Count > 0)
            {

                // Runs one child query per parent type, so the number of service calls grows with
                // the parent count.
                foreach (dynamic item in materialTypeList)
                {
                    string typeValue = item.value;
                    List<object> materialTypeSunList = sms_materialTypeService.GetValueTextListByParentCode(typeValue, false);
                    outList.Add(new
                    {

                        materialType = item,
                        sunMaterialTypeList = materialTypeSunList

                    });

                }
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(outList), "操作成功", context);//输出json

        }

        //搜索物料列表
        public void GetSalesOrderMaterialPage(SecureWorker user, HttpContext context)
        {
            //行业类型
            string industryType = context.Request["industryType"];
            //使用品牌
            string usedBrand = context.Request["usedBrand"];
            //设备类型
            string equipmentType = context.Request["equipmentType"];
            //搜索关键词
            string key = context.Request["key"];
            //分页
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];

            // A CheckNum result of 0 falls back to 10 rows per page and to page 1. Any other
            // result is used as given.
            int pageSizeNum = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int pageNumNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);

            sms_materialService materialService = new sms_materialService();
            // The order here differs from the order the fields are read: equipment type comes
            // before brand.
            dynamic pagedq = materialService.GetSalesOrderMaterialPage(industryType, equipmentType, usedBrand, key, pageSizeNum, pageNumNum);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(pagedq), "操作成功！", context);

        }

        public void SubmitSalesOrder(SecureWorker user, HttpContext context)
        {
            string json = getJson(context);
            JObject jsonObject = (JObject)JsonConvert.DeserializeObject(json);
            sys_userService service = new sys_userService();
            // Looks up the enabled user whose code matches the worker's code. That record, not the
            // worker, is passed to order creation.
            sys_user user1 = service.GetModel(ParamQuery.Instance()
                                                   .Select("*")
                                                   .AndWhere("UserCode", user.WorkerCode)
                                                   .AndWhere("IsEnable", 1), true);

            dynamic materials = jsonObject["materials"];
            // Rejects a missing or empty materials array before any order is created.
            if (materials == null || materials.Count == 0)
            {
                APIUtility.AjaxFail("0", "提交物料信息异常!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            String billHead = "";
            // A flag of 0 means creation failed. Otherwise billHead carries the bill header that
            // is sent back to the client.
            int flag = new gc_RetailsalesService().CreateRetailsales(jsonObject, user1, materials, out billHead);
            if (flag == 0)
            {
                APIUtility.AjaxFail("-1", "提交失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                APIUtility.AjaxSuccessMsg(billHead, "操作成功", context);
            }
        }

    }
}
