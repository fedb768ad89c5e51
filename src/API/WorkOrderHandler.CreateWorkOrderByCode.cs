/*
 * Builds a repair work order from a scanned code and writes it in one transaction on ServiceSmsDB.
 * The code is matched to a device record, whose consumer, address and material are looked up in
 * turn; the first missing record stops the request with a Forbidden reply. The order row and one
 * product row are then inserted. A device install record is added when the site setting is "true",
 * and related material rows are added when the service type is "117". The transaction commits or
 * rolls back on the last result, and the reply carries the new order key.
 */
using System;
using System.Net;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Data;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 根据条码生成维修单
        /// </summary>
        public void CreateWorkOrderByCode(SecureWorker user,HttpContext context)
        {
            // Quantity for the single product row, fixed at 1.
            int num = 1;
            // Each insert or service call overwrites this value, so only the last one assigned
            // decides the commit.
            int result = 0;
            string Code = context.Request["Code"];
            string serviceType = context.Request["servicetype"];
            // Service type "117" gives repair type "1932"; any other value, including a missing
            // one, gives "1803". This repair type is used in the fault lookup and stored on the
            // order.
            string repairType = serviceType == "117" ? "1932" : "1803";
            if (string.IsNullOrEmpty(Code))
            {
                // An empty or missing code is rejected before any database work is done.
                APIUtility.AjaxFail("0", "条码不能为空!", HttpStatusCode.Forbidden, context);
                return;
            }
            IDbContext dbSms = Db.Context("ServiceSmsDB");
            dbSms.UseTransaction(true);
            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            string isqy = siteSettings.IsCompanySite;            
            // Quotes are doubled so the code can sit inside a SQL literal; for example A'1 becomes
            // A''1.
            string safeCode = Code.Replace("'", "''");
            // One code is matched against the device number, the serial number and the position
            // code. A record with an empty DeviceNo is treated as not found.
            var model = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().AndWhere("", "DeviceNo='" + safeCode + "' or SerialNum='" + safeCode + "' or DevicePositionCode='" + safeCode + "'", Cp.SQL), true);
            if (model == null|| string.IsNullOrEmpty(model.DeviceNo))
            {
                APIUtility.AjaxFail("0", "未查询到设备档案,操作失败!", HttpStatusCode.Forbidden, context);
                return;
            }
            // The consumer and the address are found through the IDs stored on the device record.
            var consumerModel = new sms_ConsumerService().GetModel(ParamQuery.Instance().AndWhere("ConsumerID", model.ConsumerID), true);
            if (consumerModel == null)
            {
                APIUtility.AjaxFail("0", "未查询到客户档案,操作失败!", HttpStatusCode.Forbidden, context);
                return;
            }
            var addressmodel = new sms_ConsumerAddressService().GetModel(ParamQuery.Instance().AndWhere("ID", model.ConsumerAddressId), true);
            if (addressmodel == null)
            {
                APIUtility.AjaxFail("0", "未查询到地址信息,操作失败!", HttpStatusCode.Forbidden, context);
                return;
            }
            // The material is looked up by the device's ProductCode, and its fields fill the
            // product row below.
            var productmodel = new sms_materialService().GetModel(ParamQuery.Instance().AndWhere("MaterialCode", model.ProductCode), true);
            // Picks the top-level fault reason (empty or null ParentCode) for the device brand and
            // repair type. It becomes FailurePhenomenon.
            string faultCode = dbSms.Sql("select Code from sys_faultReason where Brand='" + EscapeSqlText(model.Brand) + "' and  RepairType='" + repairType + "' and (ParentCode='' or ParentCode is  null) ").QuerySingle<string>();

            var res = new Bralera.Models.sms_WorkOrder();            
            // The new WorkOrderID is generated on the same connection. It is also the product
            // BillNo, is passed to the material and operate calls, and is returned to the caller.
            string key = NewKey.StoreKeyWithType(dbSms, "WS", "yymmdd", 5, "sms_WorkOrder", "WorkOrderID");
            // The factory is the user whose upstream customer entry has the merchant name 用户自费.
            var factoryCode = dbSms.Sql("select A.UserCode from sys_user A left join [dbo].sys_userFactoryMap B on A.UserCode = B.UserCode left join sms_UpstreamCustomer C on A.UserId=C.MerchantsCode where C.MerchantsName='用户自费'").QuerySingle<string>();
            res.WorkOrderID = key;
            res.FactoryID = factoryCode;
            res.WorkerConfirmTime = DateTime.Now;
            res.Seller = model.PurchasingChannel;
            // This default is replaced by the contract check below.
            res.IsInContract = "803";
            res.Feedback = "";
            res.InformationSources = "";
            res.SaleOrderNum = "";
            res.SaleWorkerCode = "";
            res.ServiceCategory = "01";
            res.BuyDate = model.InstallDate;
            res.SaleType = "1763";
            //查询当前工单负责人归属门店，写入原归属门店字段
            string servicePoint = dbSms.Sql("select OrganizeName from sms_worker where workercode='" + (user.WorkerCode ?? "").Replace("'", "''") + "'").QuerySingle<string>();
            res.ServiceType = serviceType;
            res.RepairType = repairType;
            res.WorkerID = user.WorkerCode;
            res.ServicePoint = servicePoint;
            res.CreatePerson = user.WorkerCode;
            res.ConsumerID = consumerModel.ConsumerID;
            //当前工单状态=待验证
            res.Status = "608";
            res.ReceivePoint = "0401";
            res.Priority = "704";
            res.CreateDate = DateTime.Now;
            res.UpdateDate = DateTime.Now;
            res.AppointedTime = DateTime.Now;
            res.WorkerAppointDate = DateTime.Now.ToString("yyyy-MM-dd");
            res.WorkerTimeSlot = "";
            res.DistributeDate = DateTime.Now;
            res.ConsumerAddressId = Convert.ToInt32(addressmodel.ID);
            res.FailurePhenomenon = faultCode;
            res.ExpectDate = DateTime.Now.ToString("yyyy-MM-dd");            
            res.ExpectTimeSlot = "";
            res.DeviceNo = model.DeviceNo;
            // Status is assigned again here, and this is the value that is inserted.
            res.Status = "613";
            res.SteadCollectMoney = 0m;

                // Install dates that are missing or whose text contains "1900" fall through to
                // BuyDate. A device installed 11 months ago is within a year and gets "802"; one
                // installed 13 months ago gets "803".
                if (model.InstallDate != null && !model.InstallDate.ToString().Contains("1900"))
                {
                    var endTime = Convert.ToDateTime(model.InstallDate).AddYears(1);
                    if (endTime > DateTime.Now)
                    {
                        res.IsInContract = "802";
                    }
                    else res.IsInContract = "803";
                }
                else
                {
                    // With neither a usable install date nor a buy date, the order gets "803".
                    if (model.BuyDate == null)
                    {
                        res.IsInContract = "803";
                    }
                    else
                    {
                        var endTime1 = Convert.ToDateTime(model.BuyDate).AddYears(1);
                        if (endTime1 > DateTime.Now)
                        {
                            res.IsInContract = "802";
                        }
                        else res.IsInContract = "803";
                    }
                }

            // The order row is inserted before the product row that refers to it by key.
            result = dbSms.Insert("sms_WorkOrder", res).AutoMap().Execute();
            var resIns = new sms_WorkOrderProducts();
            // The new GUID row id links the material rows inserted below to this product row.
            string rowId = ApiUtils.GetGUID();
            resIns.RowId = rowId;
            resIns.BillNo = key;
            resIns.Brand = productmodel.UsedBrand;
            // The brand display text comes from sys_code entries of type usedbrand.
            string brandName = dbSms.Sql("select text from sys_code where CodeType='usedbrand' and  code='" + EscapeSqlText(productmodel.UsedBrand) + "'").QuerySingle<string>();
            resIns.BrandName = brandName;
            resIns.Model = model.Model;
            resIns.SerialNum = model.SerialNum;
            resIns.GoodNo = productmodel.MaterialCode;
            resIns.UsedType = productmodel.UsedType;
            // The equipment type display text comes from sys_code entries of type EquipmentType.
            var UsedTypeName = dbSms.Sql("select text from sys_code where CodeType='EquipmentType' and  code='" + EscapeSqlText(productmodel.UsedType) + "'").QuerySingle<string>();
            resIns.UsedTypeName = UsedTypeName;
            resIns.CreateDate = DateTime.Now;
            resIns.CreatePerson = user.WorkerCode;
            resIns.EquipmentType = sms_materialService.Device;
            resIns.IsDeleted = 0;
            resIns.Name = productmodel.MaterialName;
            resIns.SaleType = productmodel.SaleType;
            resIns.MaterialType = productmodel.MaterialType;
            resIns.Unit = productmodel.Unit;            
            // Num is 1 and both UnitPrice and Money take SalePrice, so Money equals one unit's
            // price.
            resIns.Num = num;
            resIns.UnitPrice = productmodel.SalePrice;
            resIns.Money = productmodel.SalePrice;
            resIns.LimitedTime = productmodel.LimitedTime;
            resIns.DeviceNo = model.DeviceNo;
            resIns.FactoryCode = productmodel.FactoryCode;

            result = dbSms.Insert("sms_WorkOrderProducts", resIns).AutoMap().Execute();
            // The install record is created only when IsCompanySite is exactly "true".
            if (!string.IsNullOrEmpty(isqy) && isqy == "true")
            {
                result = new Bralera.Models.sms_WorkOrderService().CreateDeviceRecordInstall(dbSms, res.WorkOrderID, model.SerialNum.ToString(), productmodel.MaterialCode, "", res.WorkerID);
            }
            // Material rows are added only for service type "117" when the product has a material
            // code.
            if (productmodel.MaterialCode != null && (serviceType == "117"))
            {
                // Each related material of the product becomes a material row with Num 0 and
                // UsedSource 0.
                var goodNoList = GetRelationFilterList(resIns.GoodNo);
                    foreach (dynamic goodno in goodNoList)
                    {
                    // Seq becomes 0 when the related entry's Seq is null or empty.
                    sms_WorkOrderMaterials res2 = new sms_WorkOrderMaterials
                        {
                            GoodNo = goodno.MaterialCode.ToString(),
                            Num = 0,
                            Name = goodno.MaterialName.ToString(),
                            UnitPrice = Convert.ToDecimal(goodno.SalePrice),
                            UsedSource = 0,
                            Seq = goodno.Seq == null || string.IsNullOrEmpty(goodno.Seq.ToString()) ? 0 : Convert.ToInt32(goodno.Seq),
                            FactoryCode = goodno.FactoryCode
                        };
                        // Null GoodNo and RowId values are passed as empty strings.
                        InsertMaterials(dbSms, res2, user.WorkerCode, key, resIns.GoodNo == null ? "" : resIns.GoodNo, resIns.RowId == null ? "" : resIns.RowId);
                        // Runs once per material row, and its return becomes the result.
                        result = new Bralera.Models.sms_WorkOrderService().OperateWorkOrderAPI(dbSms, key, servicePoint, user.WorkerCode);
                    }
                }
            
                // With materials, the last OperateWorkOrderAPI return decides the commit;
                // otherwise it is the install result or the product insert count.
                if (result > 0)
            {
                dbSms.Commit();
            }
            else
            {
                dbSms.Rollback();
            }            
            // The context is disposed before the reply is written.
            dbSms.Dispose();
            if (result > 0)
            {
                // The success reply carries the key both as data and inside the message.
                APIUtility.AjaxSuccessMsg(key, "【" + key + "】操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单生成失败", HttpStatusCode.Forbidden, context);
            }            
        }

        /// <summary>
        /// Converts any value to text, turns null into an empty string and doubles single quotes
        /// for use inside SQL literals.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }
    }
}
