/*
 * HTTP handler actions that return work-order form data as JSON through APIUtility.AjaxSuccess.
 * WXMaintainInfo looks up a device by DeviceNo and gathers its address, product rows and the
 * owning consumer's contact numbers. WorkOrderSysCode collects the dropdown code lists, with
 * service types nested over their child repair types. WorkOrderSeller and the two
 * WorkOrderRepairType overloads each run a single filtered lookup built with ParamQuery and return
 * the value/text rows. Each action reads its inputs from the request and builds its own service
 * objects, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        public void WXMaintainInfo(SecureWorker user, HttpContext context)
        {
            string DeviceNo = context.Request["DeviceNo"];
            // The select adds empty RepairType and ServiceType columns so the returned dynamic
            // record has those members for the assignments below. The address columns come from a
            // left join, so a device without a ConsumerAddressId still returns with those fields
            // empty.
            var DeviceRecord = new sms_DeviceRecordService().GetDynamic(ParamQuery.Instance().Select(@"'' RepairType,'' ServiceType,DeviceRecord.*,ConsumerAddress.DetailAddress Address ,ConsumerAddress.Province,ConsumerAddress.ProvinceName,ConsumerAddress.City,ConsumerAddress.CityName,ConsumerAddress.Town,ConsumerAddress.TownName,ConsumerAddress.Zone,ConsumerAddress.ZoneName ").From(@" sms_DeviceRecord DeviceRecord  left join sms_ConsumerAddress ConsumerAddress on DeviceRecord.ConsumerAddressId=ConsumerAddress.ID ").AndWhere("DeviceNo", DeviceNo), true);
            if (DeviceRecord == null)
            {
                // The failure response sits in the if branch, and the else branch holds all
                // further work, so a missing device sends only this response.
                APIUtility.AjaxFail("-1", "设备信息不存在", System.Net.HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                //设备信息正常
                DeviceRecord.ServiceType = "117";
                // These fixed codes replace the empty placeholder columns on every found device.
                DeviceRecord.RepairType = "1932";
                //产品信息
                List<dynamic> WXRepairGoodsLis= (List<dynamic>)new sms_WXRepairGoodsService().GetDynamicList(ParamQuery.Instance().Select("B.*,'1' Num ,B.MaterialType as IndustryType,c.text as BrandName,d.text as UsedTypeName").From(@" sms_DeviceRecord a left join sms_material b on a.ProductCode=b.MaterialCode left join sys_code c on b.UsedBrand=c.code left join sys_code d on b.UsedType=d.code").AndWhere("DeviceNo", DeviceNo));
                foreach (var item in WXRepairGoodsLis)
                {
                    // Every "/upload/" or "/Upload/" occurrence is removed before a fixed base
                    // address is prepended. For example, "/upload/a.jpg" becomes the base followed
                    // by "a.jpg". Rows with a null Pic are left unchanged.
                    if (item.Pic != null)
                        item.Pic = "https://apiworker.example/upload/" + item.Pic.Replace("/upload/", "").Replace("/Upload/", "");
                }
                string ConsumerID = DeviceRecord.ConsumerID;
                // When no consumer matches, Consumer stays null. It is then serialized as null and
                // TelLis stays empty.
                sms_Consumer Consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("ConsumerID", ConsumerID), true);
                List<dynamic> TelLis = new List<dynamic>();
                // The first contact entry pairs Mobile with Tel, using "" for a null name or Tel.
                if (Consumer != null)
                    TelLis.Add(new { Name = Consumer.Name??"", TelMobile = Consumer.Mobile, Tel = Consumer.Tel ?? "" });
                // A second entry is added only when Phone is non-empty, pairing Phone with
                // SpareMobile.
                if (Consumer != null && !string.IsNullOrEmpty(Consumer.Phone))
                {
                    TelLis.Add(new { Name = Consumer.Name ?? "", TelMobile = Consumer.Phone, Tel = Consumer.SpareMobile ?? "" });
                }
                // The anonymous object's member names become the JSON keys the client reads.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new {
                    DeviceRecord, WXRepairGoodsLis, Consumer, TelLis
                }), "操作成功！", context);
            }
        }


        public void WorkOrderSysCode(SecureWorker user, HttpContext context)
        {
            List<object> ServiceTypeLis = new List<object>();
            sys_codeService sysCodeService = new sys_codeService();
            // Top-level ServiceType codes. For each one, the child repair types are fetched using
            // the parent's value as ParentCode.
            var ServiceTypeParentLis = sysCodeService.GetParentValueTextListByTypeNoNull("ServiceType");
            if (ServiceTypeParentLis.Count>0) {
                foreach (dynamic ServiceTypeParent in ServiceTypeParentLis)
                {
                    string ParentCode = ServiceTypeParent.value;
                    var RepairTypeList= sysCodeService.GetValueTextListByParentCodeNoNull(ParentCode);
                    var Parent = new
                    {
                        ServiceType= ServiceTypeParent,
                        RepairTypeList=RepairTypeList
                    };
                    ServiceTypeLis.Add(Parent);
                }
            }
            List<object> WarrantyTypeLis = sysCodeService.GetValueTextListByTypeMicro("WarrantyType", "");
            List<object> PriorityLis = sysCodeService.GetValueTextListByTypeMicro("Priority", "");
            List<object> TimeSlotLis = sysCodeService.GetValueTextListByTypeMicro("TimeSlot", "");
            // Only InformationType is scoped by the caller's OrganizeCode. The other lists pass an
            // empty scope.
            List<object> InformationTypeLis= sysCodeService.GetValueTextListByTypeMicro("InformationType", user.OrganizeCode);
            List<object> CustomerTypeLis = sysCodeService.GetValueTextListByTypeMicro("CustomerType", "");
            // IndustryTypeLis is always sent as an empty list.
            List<object> IndustryTypeLis = new List<object>();          
            List<object> OrderSalesTypeLis = sysCodeService.GetValueTextListByTypeMicro("OrderSalesType", "");
            var data = new
            {
                ServiceTypeLis = ServiceTypeLis,              
                WarrantyTypeLis = WarrantyTypeLis,
                PriorityLis = PriorityLis,
                TimeSlotLis = TimeSlotLis,
                InformationTypeLis = InformationTypeLis,
                CustomerTypeLis = CustomerTypeLis,
                IndustryTypeLis = IndustryTypeLis,
                OrderSalesTypeLis = OrderSalesTypeLis
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        //销售方
        public void WorkOrderSeller(HttpContext context)
        {
            string brand = context.Request["brand"];
            string sql = @"sys_SingleSource ss left join [sys_SaleAndSettleCompany] ssc on ss.SelfCode=ssc.SaleID";
            ParamQuery param = ParamQuery.Instance();
            // The join can produce several rows per seller when a brand has more than one
            // settle-company link, and distinct collapses them to one value/text pair per seller.
            param.Select("distinct ss.Code as value,ss.NickName as text").From(sql).AndWhere("ssc.Brand", brand);
            var list = new sys_SingleSourceService().GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        //报修类型
        public void WorkOrderRepairType(HttpContext context)
        {
            string industryType = context.Request["industryType"];
            string serviceType = context.Request["serviceType"];
            // Repair types are sys_code rows of CodeType ServiceType whose ParentCode is the
            // requested service type. They are ordered with defaults first, then by Seq.
            ParamQuery param = ParamQuery.Instance()
                .Select("Code as value,Text as text")
                .From("sys_code A left join [sys_ServiceTypeIndustryType] B on B.RepairTypeCode=A.Code")
                .AndWhere("A.CodeType", "ServiceType")
                .AndWhere("A.IsEnable", 1)
                .AndWhere("A.ParentCode", serviceType)
                .OrderBy("A.IsDefault desc,  A.Seq asc ");
            // The industry filter is added only when industryType is supplied. When it is added,
            // only codes linked to that industry in sys_ServiceTypeIndustryType remain.
            if (!string.IsNullOrEmpty(industryType))
                param.AndWhere("B.IndustryType", industryType);
            var list = new sys_codeService().GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        public void WorkOrderRepairType(SecureWorker user, HttpContext context)
        {
            string industryType = context.Request["industryType"];
            string serviceType = context.Request["serviceType"];
            // Builds the same repair-type query as the overload without a user.
            ParamQuery param = ParamQuery.Instance()
                .Select("Code as value,Text as text")
                .From("sys_code A left join [sys_ServiceTypeIndustryType] B on B.RepairTypeCode=A.Code")
                .AndWhere("A.CodeType", "ServiceType")
                .AndWhere("A.IsEnable", 1)
                .AndWhere("A.ParentCode", serviceType)
                .OrderBy("A.IsDefault desc,  A.Seq asc ");
            // As above, the industry filter applies only when industryType is non-empty.
            if (!string.IsNullOrEmpty(industryType))
                param.AndWhere("B.IndustryType", industryType);
            var list = new sys_codeService().GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
