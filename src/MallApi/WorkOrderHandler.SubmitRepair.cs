/*
 * Takes a repair or service booking from the mall front end and files it as an sms_WXRepair
 * record, along with any goods lines that were posted with it. It first reads the form and
 * converts the short service code in Type into a type code and an order category. With a DeviceNo,
 * a booking is refused as a duplicate when the same device already has a pending booking or work
 * order of that type. Without a DeviceNo, RepairCheck on the contact mobile and model decides
 * instead. After an insert it notifies the users returned by GetTargetUser, and on the device path
 * it marks the matching push record as declared. Exceptions raised after the type is mapped are
 * written to app_error_log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using Newtonsoft.Json;


namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {

        #region 维修预约
        /// <summary>
        /// 维修预约
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitRepair(HttpContext context)
        {
            HttpRequest Request = context.Request;
            string Mobile = Request["Mobile"];
            string DeviceNo = Request["DeviceNo"];
            string Address = Request["Address"];
            string ServiceTime = Request["ServiceTime"];
            string Remark = Request["Remark"];
            string Type = Request["Type"];
            // The literal text "undefined" counts as no value, so Remark=undefined is stored as an
            // empty remark; FilterDetailed below is handled the same way.
            if (!string.IsNullOrEmpty(Remark) && Remark == "undefined")
            {
                Remark = "";
            }
            string FilterDetailed = Request["FilterDetailed"];
            if (!string.IsNullOrEmpty(FilterDetailed) && FilterDetailed == "undefined")
            {
                FilterDetailed = "";
            }
            string ContactMobile = Request["ContactMobile"];
            // Brand, Model and consumerName fall back to empty when absent, but fields such as
            // DeviceNo, Mobile and ContactMobile can stay null, and the branches below test them
            // with IsNullOrEmpty.
            string Brand = Request["Brand"] ?? "";
            string Model = Request["Model"] ?? "";
            string DeviceName = Request["DeviceName"];
            string consumerName = Request["consumerName"] ?? "";
            string LocationValue = Request["LocationValue"];
            string isActiveWorker = Request["isActiveWorker"];
            string installAddress = Request["installAddress"];
            string installServiceType = Request["installServiceType"];

            string pUrls = Request["pUrls"] ?? "";
            string maintainId = Request["maintainId"] ?? "";
            string pushLogId = Request["pushLogId"] ?? "";
            // totalPrice stays a string and defaults to "0"; it is passed to RepairInsert as is.
            string totalPrice = Request["totalPrice"] ?? "0";
            string barCode = Request["barCode"] ?? "";
            string SecurityProductNO = Request["SecurityProductNO"] ?? ""; // 安康码
            string APPID = Request["APPID"] ?? "";
            // Holds the Organize value found for APPID; it stays empty when APPID is missing or no
            // merchant matches, and is only passed on in the device path.
            string of = "";
            string goodsFormList = Request["goodsFormList"] ?? "";
            string couponCode = Request["couponCode"] ?? "";

            // The goods are parsed before any database work but are saved only after the repair
            // row exists, because InsertList needs that row's ID.
            List<sms_WXRepairGoods> WXRepairGoodsList = new List<sms_WXRepairGoods>();
            if (!string.IsNullOrWhiteSpace(goodsFormList)) // 若不为空
            {
                // goodsFormList is parsed into a dynamic value and iterated, so each element's
                // properties (productType, remark, quantity, deviceNo and so on) are read by name
                // at run time.
                var goodsForms = JsonConvert.DeserializeObject<dynamic>(goodsFormList);
                foreach (var goodsF in goodsForms)
                {
                    sms_WXRepairGoods Obj = new sms_WXRepairGoods();
                    // Format "N" gives 32 hex digits with no hyphens.
                    Obj.RowId = Guid.NewGuid().ToString("N").ToString();
                    Obj.GoodNo = goodsF.productType; // 商品编号
                    Obj.CreateDate = DateTime.Now;
                    Obj.CreatePerson = Mobile;
                    Obj.UpdatePerson = Mobile;
                    Obj.Remark = goodsF.remark;
                    Obj.envImages = goodsF.envImages;
                    Obj.images = goodsF.images;
                    Obj.videos = goodsF.videos;
                    Obj.BillNo = ""; // 安康码
                    Obj.productName = goodsF.productName;
                    Obj.serviceName = goodsF.serviceName;

                    Obj.ServiceTime = goodsF.serviceTime;
                    Obj.serviceVal = goodsF.serviceVal;

                    Obj.quantity = goodsF.quantity; // 数量
                    // InstallNum starts out equal to the requested quantity.
                    Obj.InstallNum = goodsF.quantity;
                    Obj.DeviceNo = goodsF.deviceNo;
                    WXRepairGoodsList.Add(Obj);
                }
            }
            // 查询组织组织名称
            if (!string.IsNullOrEmpty(APPID))
            {
                // Looks up the app settings row whose MerchantNo equals APPID.
                dynamic merchant = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
                if (merchant != null)
                {
                    of = merchant.Organize;
                }
            }


            // When Brand, Model and DeviceNo are all present, both Brand and Model are codes that
            // are turned into their text.
            if (!string.IsNullOrEmpty(Brand) && !string.IsNullOrEmpty(Model))
            {
                if (!string.IsNullOrEmpty(DeviceNo))
                {
                    Brand = new Bralera.Models.sys_codeService().GetTextByCode(Brand);
                    Model = new Bralera.Models.sys_codeService().GetTextByCode(Model);
                }
            }
            // The other case has Model or DeviceNo missing, and then only Brand is translated. The
            // two conditions exclude each other, so Brand is translated at most once; for example
            // Brand="B1", Model="", DeviceNo="D9" reaches only this branch.
            if (!string.IsNullOrEmpty(Brand) && (string.IsNullOrEmpty(Model) || string.IsNullOrEmpty(DeviceNo)))
            {
                Brand = new Bralera.Models.sys_codeService().GetTextByCode(Brand);
            }
            string BuyDate = Request["BuyDate"] ?? "";
            sms_WXRepairService WXRepairService = new sms_WXRepairService();
            sys_WebMessageService self_WebMessageService = new sys_WebMessageService();
            sms_WorkOrderService WorkOrderService = new sms_WorkOrderService();
            string TypeCode = String.Empty;
            string OrderType = String.Empty;
            if (!string.IsNullOrEmpty(Type))
            {
                // TypeCode is the specific service code that is stored and used in duplicate
                // checks. OrderType is one of 116, 117 or 118, and it picks notification
                // recipients on the device path. For example "qx" gives TypeCode 18051, Type 清洗
                // and OrderType 117. An unknown code becomes 保养 with TypeCode 117, but OrderType
                // stays empty.
                switch (Type)
                {
                    case "az":  //安装 
                        TypeCode = "116";
                        Type = "安装";
                        OrderType = "116";
                        break;
                    case "by":  //保养 
                        TypeCode = "117";
                        Type = "保养";
                        OrderType = "117";
                        break;
                    case "wx":  //维修 
                        TypeCode = "118";
                        Type = "维修";
                        OrderType = "118";
                        break;
                    case "yj":  //移机 
                        TypeCode = "19361";
                        Type = "移机";
                        OrderType = "116";
                        break;
                    case "qx":  //清洗 
                        TypeCode = "18051";
                        Type = "清洗";
                        OrderType = "117";
                        break;
                    case "jc":  //水质监测 
                        TypeCode = "18071";
                        Type = "水质监测";
                        OrderType = "117";
                        break;
                    case "hx":  //以旧换新 
                        TypeCode = "49381";
                        Type = "以旧换新";
                        OrderType = "116";
                        break;
                    case "bn":  //包年服务 
                        TypeCode = "49382";
                        Type = "包年服务";
                        OrderType = "118";
                        break;
                    case "bx":  //延长保修 
                        TypeCode = "49383";
                        Type = "延长保修";
                        OrderType = "118";
                        break;
                    default:
                        TypeCode = "117";
                        Type = "保养";
                        break;
                }
                // RepairInsert's return value; only a value above zero counts as a successful
                // insert.
                int result = 0;
                try
                {
                    string ConsumerID = string.Empty;
                    if (!string.IsNullOrEmpty(DeviceNo))
                    {
                        // A missing Mobile, or the literal text "null", is filled in from the
                        // consumer who owns the device. ContactMobile takes that consumer's Tel,
                        // but only when the consumer has a Mobile.
                        if (Mobile == "null" || string.IsNullOrEmpty(Mobile))
                        {
                            Bralera.Models.sms_DeviceRecord DeviceRecordModel = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("DeviceNo", DeviceNo), true);
                            if (DeviceRecordModel != null && !string.IsNullOrEmpty(DeviceRecordModel.ConsumerID))
                            {
                                ConsumerID = DeviceRecordModel.ConsumerID;
                                Bralera.Models.sms_Consumer ConsumerModel = new sms_ConsumerService().GetModel(ParamQuery.Instance().Select("Mobile,Tel").AndWhere("ConsumerID", DeviceRecordModel.ConsumerID), true);
                                if (ConsumerModel != null && !string.IsNullOrEmpty(ConsumerModel.Mobile))
                                {
                                    Mobile = ConsumerModel.Mobile;
                                    ContactMobile = ConsumerModel.Tel;
                                }
                            }
                        }
                        //验证此设备是否已预约
                        ParamQuery pq = ParamQuery.Instance().Select("ID,Type,RepairOrder").From("sms_WXRepair").AndWhere("deviceNo", DeviceNo).AndWhere("Type", TypeCode).AndWhere("ServiceStatus", "0");
                        // A null result is replaced by an empty model, so ID == 0 means no pending
                        // booking with ServiceStatus 0 exists for this device and TypeCode.
                        var model = WXRepairService.GetModel(pq, true) ?? new sms_WXRepair();
                        // A new booking needs both checks to pass: no pending repair here, and
                        // CheckWorkOrderRrepeat reporting no repeat work order. If either fails,
                        // control goes to the duplicate branch below.
                        if (model.ID == 0 && !WorkOrderService.CheckWorkOrderRrepeat(TypeCode, DeviceNo))
                        {
                            // Builds the order number with the "WX" prefix. It is used later to
                            // read back the inserted row and as the response data.
                            string RepairOrder = WXRepairService.GetModelKey(Bralera.Core.Enum.KeyType.Prefix, "RepairOrder", "WX");

                            // Looks up ConsumerID again, because the lookup above runs only when
                            // Mobile was missing.
                            Bralera.Models.sms_DeviceRecord DeviceRecordModel1 = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("DeviceNo", DeviceNo), true);
                            if (DeviceRecordModel1 != null && !string.IsNullOrEmpty(DeviceRecordModel1.ConsumerID))
                            {
                                ConsumerID = DeviceRecordModel1.ConsumerID;
                            }

                            result = WXRepairService.RepairInsert(Mobile, DeviceNo, Address, ServiceTime, Type, TypeCode, Remark, RepairOrder, FilterDetailed, ContactMobile, Model, Brand, DeviceName, consumerName, LocationValue, isActiveWorker, installAddress, installServiceType, barCode, BuyDate, pUrls, "", "", maintainId, pushLogId, totalPrice, "", SecurityProductNO, "", of, ConsumerID);
                            if (result > 0)
                            {
                                // Reads the new row back by RepairOrder to get its generated ID
                                // for the goods lines.
                                Bralera.Models.sms_WXRepair WXRepairModel = WXRepairService.GetModel(ParamQuery.Instance().AndWhere("RepairOrder", RepairOrder), true);
                                if (WXRepairGoodsList.Any() && WXRepairModel != null)
                                {
                                    // 保存商品信息
                                    sms_WXRepairGoodsService WXRepairGoodsService = new sms_WXRepairGoodsService();
                                    WXRepairGoodsService.InsertList(WXRepairGoodsList, WXRepairModel.ID, of);
                                }
                                //自动分单
                                ParamQuery pq11 = ParamQuery.Instance().Select("B.Town").From("sms_DeviceRecord A left join sms_ConsumerAddress B on A.ConsumerAddressId=B.ID").AndWhere("A.DeviceNo", DeviceNo);
                                dynamic dy = WXRepairService.GetDynamic(pq11, true);

                                // Recipients are chosen by town and by the order category from the
                                // switch.
                                List<string> listadmin = self_WebMessageService.GetTargetUser("WXWebMessageService", dy?.Town, OrderType);
                                string zidanshouli = string.Empty;
                                if (listadmin.Count > 0)
                                {
                                    // Joins the user IDs with commas, so ["u1","u2"] becomes
                                    // "u1,u2," and TrimEnd below leaves "u1,u2".
                                    for (int i = 0; i < listadmin.Count; i++)
                                    {
                                        zidanshouli += listadmin[i].ToString() + ",";
                                    }
                                    Bralera.Models.sys_WebMessage model1 = new Bralera.Models.sys_WebMessage
                                    {
                                        WorkOrderID = RepairOrder,
                                        Content = "【" + RepairOrder + "】微信报单有新工单",
                                        OrderType = TypeCode,
                                        Url = "/sms/WXRepair/Index?id=",
                                        CreateDate = DateTime.Now,
                                        Title = "微信报单",
                                        HasCheck = false,
                                        ConsumerID = zidanshouli.TrimEnd(',')
                                    };
                                    self_WebMessageService.SendMsg(model1);
                                }



                                // With a real pushLogId, that push record is marked as declared
                                // and its log's DeclarationNum goes up by one; "undefined" is
                                // treated as no id.
                                if (!string.IsNullOrEmpty(pushLogId) && pushLogId != "undefined")
                                {
                                    //修改推送是否报单状态
                                    int result_WXPushRecord = new sys_WXPushRecordService().Update(ParamUpdate.Instance().Column("IsDeclaration", true).Column("DeclarationTime", DateTime.Now).AndWhere("PushLogID", pushLogId).AndWhere("DeviceNo", DeviceNo));
                                    // A zero row count writes a failure response, but no return
                                    // follows, so the next steps and the final success call still
                                    // run.
                                    if (result_WXPushRecord == 0)
                                        APIUtility.AjaxFail("0", "修改(sys_WXPushRecord)报单状态失败!", System.Net.HttpStatusCode.NotAcceptable, context);
                                    //修改推送总记录报单条数
                                    Bralera.Web.Areas.Sys.Models.sys_WXPushLog sys_WXPushLogModel = new Bralera.Web.Areas.Sys.Models.sys_WXPushLogService().GetModel(ParamQuery.Instance().Select("DeclarationNum").AndWhere("PushLogID", pushLogId), true);
                                    // The count is read and then written back plus one, so a
                                    // DeclarationNum of 4 becomes 5.
                                    int result_WXPushLog = new Bralera.Web.Areas.Sys.Models.sys_WXPushLogService().Update(ParamUpdate.Instance().Column("DeclarationNum", sys_WXPushLogModel.DeclarationNum + 1).AndWhere("PushLogID", pushLogId));
                                    if (result_WXPushLog == 0)
                                        APIUtility.AjaxFail("0", "增加(sys_WXPushLog)报单条数失败!", System.Net.HttpStatusCode.NotAcceptable, context);
                                }
                                else //使用设备SN查询是否有报单，是的报单条数加一
                                {
                                    // Without a pushLogId, the newest type "4" push record for
                                    // this device is used instead, and its PushLogID drives the
                                    // same two updates; their row counts are not checked.
                                    Bralera.Models.sys_WXPushRecord sys_WXPushRecordModel = new sys_WXPushRecordService().GetModel(ParamQuery.Instance().Select(" top 1 * ").AndWhere("type", "4").AndWhere("DeviceNo", DeviceNo).OrderBy(" CreateDate desc "), true);
                                    if (sys_WXPushRecordModel != null && sys_WXPushRecordModel.Id > 0)
                                    {
                                        //修改推送记录表是否报单状态
                                        int result_WXPushRecord = new sys_WXPushRecordService().Update(ParamUpdate.Instance().Column("IsDeclaration", true).Column("DeclarationTime", DateTime.Now).AndWhere("PushLogID", sys_WXPushRecordModel.PushLogID).AndWhere("DeviceNo", DeviceNo));
                                        //修改推送总记录报单条数
                                        Bralera.Web.Areas.Sys.Models.sys_WXPushLog sys_WXPushLogModel = new Bralera.Web.Areas.Sys.Models.sys_WXPushLogService().GetModel(ParamQuery.Instance().Select("DeclarationNum").AndWhere("PushLogID", sys_WXPushRecordModel.PushLogID), true);
                                        int result_WXPushLog = new Bralera.Web.Areas.Sys.Models.sys_WXPushLogService().Update(ParamUpdate.Instance().Column("DeclarationNum", sys_WXPushLogModel.DeclarationNum + 1).AndWhere("PushLogID", sys_WXPushRecordModel.PushLogID));
                                    }

                                }

                            }
                            else
                            {
                                // A failed insert ends the request before any notice is sent or
                                // push record is touched.
                                APIUtility.AjaxFail("0", "预约失败!", System.Net.HttpStatusCode.NotAcceptable, context);
                                return;
                            }


                            // The new order number is returned as the response data.
                            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(RepairOrder), "操作成功", context);




                        }
                        else
                        {
                            // 若是报单安康码，则更新原先工单
                            if (!string.IsNullOrEmpty(SecurityProductNO))
                            {
                                // For a duplicate that carries a SecurityProductNO, the newest
                                // booking for this Mobile and DeviceNo gets the new code when it
                                // differs, and its RepairOrder is returned as a success rather
                                // than being refused.
                                Bralera.Models.sms_WXRepair model_tmp = WXRepairService.GetModel(ParamQuery.Instance().Select("top 1 RepairOrder,SecurityProductNO").AndWhere("Mobile", Mobile).AndWhere("DeviceNo", DeviceNo).OrderBy(" CreateDate desc "), true);
                                if (SecurityProductNO != model_tmp.SecurityProductNO)
                                    WXRepairService.Update(ParamUpdate.Instance().Column("SecurityProductNO", SecurityProductNO).AndWhere("RepairOrder", model_tmp.RepairOrder));
                                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model_tmp.RepairOrder), "操作成功", context);
                            }
                            else
                                APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", System.Net.HttpStatusCode.NotAcceptable, context);
                        }
                    }
                    else
                    {
                        //验证手机号或者住宅地址+设备型号是否已预约
                        if (WXRepairService.RepairCheck(ContactMobile, Model))
                        {
                            Bralera.Models.sms_DeviceRecord DeviceRecordModel = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("DeviceNo", DeviceNo), true);
                            if (DeviceRecordModel != null && !string.IsNullOrEmpty(DeviceRecordModel.ConsumerID))
                            {
                                ConsumerID = DeviceRecordModel.ConsumerID;
                            }
                            string RepairOrder = WXRepairService.GetModelKey(Bralera.Core.Enum.KeyType.Prefix, "RepairOrder", "WX");

                            // Unlike the device path, the organize argument here is always empty.
                            result = WXRepairService.RepairInsert(Mobile, DeviceNo, Address, ServiceTime, Type, TypeCode, Remark, RepairOrder, FilterDetailed, ContactMobile, Model, Brand, DeviceName, consumerName, LocationValue, isActiveWorker, installAddress, installServiceType, barCode, BuyDate, pUrls, "", "", maintainId, pushLogId, totalPrice, "", SecurityProductNO, "", "", ConsumerID);
                            if (result > 0)
                            {
                                Bralera.Models.sms_WXRepair WXRepairModel = WXRepairService.GetModel(ParamQuery.Instance().AndWhere("RepairOrder", RepairOrder), true);
                                if (WXRepairGoodsList.Any() && WXRepairModel != null)
                                {
                                    // 保存商品信息
                                    sms_WXRepairGoodsService WXRepairGoodsService = new sms_WXRepairGoodsService();
                                    WXRepairGoodsService.InsertList(WXRepairGoodsList, WXRepairModel.ID, of);
                                }
                            }
                            else
                            {
                                APIUtility.AjaxFail("0", "预约失败!", System.Net.HttpStatusCode.NotAcceptable, context);
                                return;
                            }
                            //通知小组长抢单

                            List<string> listadmin = self_WebMessageService.GetTargetUser("WXWebMessageService", "", TypeCode);
                            string zidanshouli = string.Empty;
                            if (listadmin.Count > 0)
                            {
                                for (int i = 0; i < listadmin.Count; i++)
                                {
                                    zidanshouli += listadmin[i].ToString() + ",";
                                }
                                // Here the recipient list keeps its trailing comma, for example
                                // "u1,u2,".
                                Bralera.Models.sys_WebMessage model1 = new Bralera.Models.sys_WebMessage
                                {
                                    WorkOrderID = RepairOrder,
                                    Content = "【" + RepairOrder + "】微信报单有新工单",
                                    OrderType = TypeCode,
                                    Url = "/sms/WXRepair/Index?id=",
                                    CreateDate = DateTime.Now,
                                    Title = "微信报单",
                                    HasCheck = false,
                                    ConsumerID = zidanshouli
                                };
                                self_WebMessageService.SendMsg(model1);
                            }

                            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(RepairOrder), "操作成功", context);
                        }
                        else
                        {
                            APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", System.Net.HttpStatusCode.NotAcceptable, context);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Records the type and the user's inputs together with the full exception
                    // text: Mobile and DeviceNo go into errorlevel, and FilterDetailed and Remark
                    // into stacktrace.
                    int result1 = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "微信报单," + Type).Column("errortime", DateTime.Now).Column("errorlevel", Mobile + "," + DeviceNo).Column("stacktrace", FilterDetailed + "," + Remark).Column("errormessage", ex.ToString()));
                }
            }
            else
            {
                // An empty Type skips all processing.
                APIUtility.AjaxFail("0", "未获取业务类型，请刷新页面重或拨打客服热线下单!", System.Net.HttpStatusCode.NotAcceptable, context);
            }


        }

        #endregion
    }
}
