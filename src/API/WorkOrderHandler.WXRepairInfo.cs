/*
 * Returns one repair order's details as JSON, looked up by the "RepairOrder" request value; an
 * unknown order gets a NotAcceptable failure and nothing else runs. The loaded order is then
 * filled in: its ServiceTime is split into date and slot, its address id is taken from retail
 * sales by bill number, and its service and repair types are remapped through the code table. Its
 * goods and the consumer matched by Mobile are added, along with a list of contact entries.
 */
using Bralera.Models;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Utils;
using System.Web;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        //获取维修单信息
        public void WXRepairInfo(SecureWorker user, HttpContext context)
        {
            var list = new List<object>();
            var repairOrder = context.Request["RepairOrder"];

            // The query selects fixed placeholders (0 ConsumerAddressId, '' RepairType) so the
            // dynamic model has these members to overwrite later, and exposes Mobile as ConsumerID
            // for the consumer lookup.
            var model = new sms_WXRepairService().GetDynamic(ParamQuery.Instance().Select($@"0 ConsumerAddressId,Remark,'' RepairType ,ID,ServiceRemark,ServiceStatus,ServiceTime,Type ServiceType,TypeName ServiceTypeName,SaleManMobile,SaleManName,BillNo,Address,[Province],[ProvinceName],[City],[CityName],[Town],[TownName],[Zone],[ZoneName],[Organize],[CancelName],[CancelCode],[BillNo],[IsFinance],[FinanceDate],[FinanceRemark],[FinancePerson],[Mobile] AS ConsumerID")
                  .AndWhere("RepairOrder", repairOrder), true);

            if (model == null)
            {
                APIUtility.AjaxFail("-1", "报单单号有误", HttpStatusCode.NotAcceptable, context);
                return;
            }

            int id = model.ID;

            string repairType = model.RepairType;

            string consumerId = model.ConsumerID;

            string serviceType = model.ServiceType;

            string expectTimeZone = model.ServiceTime;

            // ServiceTime is split on spaces: "A B" gives ExpectDate "A" and ExpectTimeSlot "B",
            // while a value with no space sets only ExpectDate.
            if (!string.IsNullOrWhiteSpace(expectTimeZone))
            {
                string[] arr = expectTimeZone.Split(' ');

                if (arr.Length > 1)
                {
                    model.ExpectTimeSlot = expectTimeZone.Split(' ')[1];
                }


                model.ExpectDate = expectTimeZone.Split(' ')[0];

            }


			string repairOrderCode = model.BillNo;

            if(!string.IsNullOrEmpty(repairOrderCode))
            {

                // This replaces the 0 placeholder only when the order has a bill number.
                var consumerAddressId = new gc_RetailsalesService().GetField<int>(ParamQuery.Instance().Select("ConsumerAddressId").AndWhere("BillNo", repairOrderCode));

                model.ConsumerAddressId = consumerAddressId;

            }



            // Codes 116, 117 and 118 skip the remap, so RepairType stays ''. Otherwise a matching
            // ServiceType code becomes RepairType and its ParentCode becomes ServiceType.
            if (model.ServiceType != "116" && model.ServiceType != "117" && model.ServiceType != "118")
            {
                var serviceTypeCodeModel = new sys_codeService().GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("CodeType", "ServiceType")
                    .AndWhere("Code", serviceType), true);

                //如果存在服务类型
                if (serviceTypeCodeModel != null && !string.IsNullOrEmpty(serviceTypeCodeModel.Code))
                {
                    model.ServiceType = serviceTypeCodeModel.ParentCode;
                    model.RepairType = serviceTypeCodeModel.Code;
                }

            }


            // InstallNum is exposed as Num, and brand and used-type names come from the code
            // table.
            var listInfo =(List<object>) new sms_WXRepairGoodsService().GetDynamicList(ParamQuery.Instance().Select("B.*,B.MaterialType as IndustryType,A.InstallNum as Num,c.text as BrandName,d.text as UsedTypeName")
                .From(" sms_WXRepairGoods a left join sms_material b on a.GoodNo=b.MaterialCode left join sys_code c on b.UsedBrand=c.code left join sys_code d on b.UsedType=d.code")
                 .AndWhere("WXRepairID", id));  

            var sms_Consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("Mobile", consumerId), true);


            var ls = new List<object>();

            // At most two entries: Mobile with Tel, then Phone with SpareMobile when Phone is set.
            // Both fall back to RVPerson when Name is null.
            if (sms_Consumer != null)
                ls.Add(new { fullName = sms_Consumer.Name ?? sms_Consumer.RVPerson, mobile = sms_Consumer.Mobile, phone = sms_Consumer.Tel ?? "" });

            if (sms_Consumer != null && !string.IsNullOrEmpty(sms_Consumer.Phone))
            {
                ls.Add(new { fullName = sms_Consumer.Name ?? sms_Consumer.RVPerson, mobile = sms_Consumer.Phone, phone = sms_Consumer.SpareMobile ?? "" });
            }



            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { model, listInfo, consumer = sms_Consumer, rvConsumer = ls }), "操作成功！", context);
        }
    }
}
