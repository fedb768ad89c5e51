/*
 * Builds work-order product rows from item and material data, and handles an image-sync request
 * that attaches downloaded pictures to a work order's info rows. GetWorkOrderImage parses a JSON
 * array from the "data" request field and finds the work order by the sale order number in its
 * first entry. It logs the raw payload, then loads that order's info rows with TypeCode 661. For
 * each row whose Title matches an entry's FPictureName, it downloads that entry's file and stores
 * the returned URL in Pic.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using System.Net;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Builds the product in memory only, so the caller must persist it. Brand and used-type
        /// display texts are looked up by code through sys_codeService, and Money is SalePrice
        /// times FQty: a price of 12.5 and a quantity of 4 gives 50.
        /// </summary>
        protected sms_WorkOrderProducts CreateProduct(ProductEntity item, sms_material material,string WorkOrderID)
        {
            sys_codeService codeService=new sys_codeService();
            sms_WorkOrderProducts product = new sms_WorkOrderProducts()
            {
                RowId = ApiUtils.GetGUID(),
                BillNo = WorkOrderID,
                GoodNo = material.MaterialCode,
                Brand = material.UsedBrand,
                BrandName = codeService.GetModel(ParamQuery.Instance().AndWhere("Code",material.UsedBrand)).Text,
                Model = material.Model,
                UsedType = material.UsedType,
                UsedTypeName = codeService.GetModel(ParamQuery.Instance().AndWhere("Code", material.UsedType)).Text,
                CreateDate = DateTime.Now,
                CreatePerson = "金蝶接口",
                EquipmentType = sms_materialService.Device,
                IsDeleted = 0,
                Name = material.MaterialName,
                SaleType = material.SaleType,
                MaterialType = material.MaterialType,
                Unit = material.Unit,
                Num = (decimal)item.FQty,
                UnitPrice = material.SalePrice,
                Money = material.SalePrice * (decimal)item.FQty,
                LimitedTime = material.LimitedTime,
                FactoryCode = material.FactoryCode,
                IsInstall = material.IsInstall,
                FEntryID = item.FEntryID,
            };
            return product;
        }

        protected void GetWorkOrderImage(HttpContext context)
        {

            // The payload is read dynamically, so fields such as FBillNo and FileId are resolved
            // only at runtime.
            dynamic data = context.Request["data"].ToString();
            var j = JsonConvert.DeserializeObject(data);
            if (j == null || j.Count == 0)
            {
                APIUtility.OLAjaxReturnInfo("1", "图片信息不能为空", System.Net.HttpStatusCode.NotImplemented, context, "0");
                return;
            }
            sms_WorkOrderInfoService service = new sms_WorkOrderInfoService();
            // Only the first entry's FBillNo is used, so every entry is matched against that one
            // work order.
            string saleOrdeNum = j[0].FBillNo;
            sms_WorkOrderService woService = new sms_WorkOrderService();
            // An unknown sale order yields an empty work order, giving an empty ID instead of a
            // null reference for the check below.
            var workOrder = woService.GetModel(ParamQuery.Instance().Select("WorkOrderID").AndWhere("SaleOrderNum",saleOrdeNum)) ?? new sms_WorkOrder();
            var workOrderID = workOrder.WorkOrderID;
            // The payload is logged before the existence check, so requests for unknown orders are
            // recorded too.
            woService.InsertKingdeeLog(workOrderID, "", "", "", data, "", "", "图片信息", "",true, "");
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.OLAjaxReturnInfo("1", "该工单不存在", System.Net.HttpStatusCode.NotImplemented, context, "0");
                return;
            }
            var orderInfo = service.GetModelList(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderID).AndWhere("TypeCode", "661"));
            if (orderInfo == null || orderInfo.Count == 0)
            {
                APIUtility.OLAjaxReturnInfo(workOrderID, "该工单没有生成完工要求，不符合传图的条件，请检查", HttpStatusCode.NotImplemented, context, "0");
                return;
            }
            KingdeeData.FileService k3File = new KingdeeData.FileService();
            foreach (var item in orderInfo)
            { 
                foreach (var kingdeeData in j)
                {
                    // The break means only the first matching entry per row is downloaded; rows
                    // without a match keep their Pic value.
                    if (kingdeeData.FPictureName == item.Title)
                    {
                        string id = kingdeeData.FileId;
                        var url = k3File.Download(workOrderID, id);
                        service.Update(ParamUpdate.Instance().Column("Pic", url).AndWhere("ID",item.ID));
                        break; 
                    }
                }
            }
            
            // Success is reported even when no titles matched.
            APIUtility.OLAjaxReturnInfo(workOrderID, "succeed", 0, context, "CreateWorkOrder");
        }
    }
}
