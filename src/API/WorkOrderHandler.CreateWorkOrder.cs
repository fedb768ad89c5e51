/*
 * Turns a JSON sales order from an HTTP request into service records. The handler reads the order
 * from the request's "data" value. It validates the customer unit, rejects orders whose first line
 * already belongs to an existing work order, and checks required fields and material codes. It
 * then resolves address codes and finds or creates the consumer and their address. Next it writes
 * one product row per unit under a freshly generated work order ID and stores the sales order.
 * When FISINVOICEARLIER1 is set, it also inserts one or two work order records. Every rejection
 * writes an error through APIUtility.OLAjaxReturnInfo and returns at once, and any exception is
 * reported the same way from the catch block.
 */
using System;
using System.Collections.Generic;
using System.Web;


using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;
using System.Net;
using Newtonsoft.Json;

using Bralera.Web.Areas.Sms.Models;




namespace Bralera.Web.WebAPI.API
{
    public   partial class WorkOrderHandler : BaseHandler
    {
        protected void CreateWorkOrder(HttpContext context)
        {
            try
            {
                // HttpRequest's indexer searches query string, form, cookies and server variables.
                // If "data" is absent, the indexer yields null, and ToString throws into the catch
                // block below.
                var DataSource = context.Request["data"].ToString();
                //判断单位
 
                var SaleHelp = new sms_SaleOrderService();//销售单操作类
                // The whole order, including its ProductsEntity lines and the nested Number
                // objects, comes from this single JSON payload. The later null-free member
                // accesses depend on the sender supplying those objects.
                var salemodel = Newtonsoft.Json.JsonConvert.DeserializeObject<sms_SaleOrder>(DataSource);

                if (string.IsNullOrEmpty(salemodel.FCustId))
                {
                    APIUtility.OLAjaxReturnInfo("", "销售单单位不能为空", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                //查找供应商信息
                var sn = salemodel.FCustId.Trim().Replace(" ", "");
                // The trimmed, space-stripped copy only decides whether the unit is blank. For
                // example, "  " becomes "" and is rejected. The lookup below still uses the raw
                // FCustId.
                if (sn == "")
                {
                    APIUtility.OLAjaxReturnInfo("", "销售单单位不能为空", HttpStatusCode.NotImplemented, context, "0");

                    return;
                }
                // The customer unit must exist as a Code in the single-source table. Its Code
                // later becomes the work order's Seller, so an unknown unit is rejected with the
                // same message as a blank one.
                var SourceModel = new sys_SingleSourceService().GetModel(ParamQuery.Instance().Select("Code")
                    .AndWhere("Code", salemodel.FCustId),true) ?? new sys_SingleSource();
                if (string.IsNullOrEmpty(SourceModel.Code))
                {
                    APIUtility.OLAjaxReturnInfo("", "销售单单位不能为空", HttpStatusCode.NotImplemented, context, "0");

                    return;
                }
                var workHelp = new sms_WorkOrderService();//生成4S 工单
                var consumerHelp = new sms_ConsumerService();//客户信息
                var consumerAddHelp = new sms_ConsumerAddressService();//客户地址信息

                var addcodeHelp = new sys_addressCodeService();//地址信息
                var materialHelp = new sms_materialService();//物料信息
                var codeHelp = new sys_codeService();//金蝶基础数据
                var workerHelp = new sms_workerService();//员工信息

                var orderHelp = new sms_SaleOrderService();//销售单接口Helper

                #region 获取唯一判断字段
                var Did = new sms_DeviceRecordService();//生成记录信息
                #endregion
                var workmodel = new sms_WorkOrder();
                var consumerModel = new sms_Consumer();
                var consumerAddModel = new sms_ConsumerAddress();
                var materialModel = new sms_material();
                var worker = new sms_worker();
                var Did_Model = new sms_DeviceRecord();
                var Order_Model = new sms_SaleOrder();

                // The duplicate check runs when either flag is set or the first assistant's number
                // differs from "005". Only in the remaining case can the same sales order be
                // submitted again without being rejected here.
                if ((salemodel.FISINVOICEARLIER1 || salemodel.F_wzrj_NeedBring) || salemodel.F_wzrj_Assistant.Number != "005")
                {
                    
                    // Only the first order line is compared for duplicates. An empty
                    // ProductsEntity list throws here and ends in the catch block.
                    var seven = salemodel.ProductsEntity[0];

                    #region 判断销售订单是否已存在工单

                    // Takes the most recently stored copy of this sales order, matched on both Fid
                    // and FBillno, to learn which work order it was last linked to.
                    Order_Model = orderHelp.GetModel(ParamQuery.Instance()
                              .AndWhere("Fid", salemodel.Fid)
                              .AndWhere("FBillno", salemodel.FBillno)
                              .OrderBy("ID desc"), true) ?? new sms_SaleOrder();
                    if (!string.IsNullOrEmpty(Order_Model.WorkOrderID))
                    {
                        // Maps the linked work order back to its sales order number, so that every
                        // work order created for that number can be inspected, not just the latest
                        // one.
                        var SaleOrderNum = workHelp.GetDynamic(ParamQuery.Instance()
                            .Select("SaleOrderNum").AndWhere("WorkOrderID", Order_Model.WorkOrderID), true);


                        if (SaleOrderNum != null)
                        {
                            List<dynamic> WorkStatus = workHelp.GetDynamicList(ParamQuery.Instance()
                               .Select("WorkOrderID,Status").AndWhere("SaleOrderNum", SaleOrderNum.SaleOrderNum));

                            foreach (var item in WorkStatus)
                            {
                                // Work orders with status "788" are skipped. A match on any other
                                // work order, meaning a product row whose BillNo is that work
                                // order and whose FEntryID equals the first line's, rejects the
                                // request.
                                if (item.Status != "788")
                                {
                                    //存在销售订单已存在工单时
                                    List<dynamic> WorkList = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select("BillNo")
                                        .AndWhere("BillNo", item.WorkOrderID)
                                        .AndWhere("FEntryID", seven.FEntryID));
                                    if (WorkList.Count > 0)
                                    {
                                        APIUtility.OLAjaxReturnInfo("", "销售订单重复！4s已存在工单！", HttpStatusCode.NotImplemented, context, "0");
                                        return;
                                    }

                                }
                            }


                        }





                    }
                    #endregion
                }
                // The new work order ID is drawn before the field checks below. A request that
                // then fails validation still consumes an ID. The same ID is stamped on the
                // product rows, the sales order and the first work order record.
                string newWorkOrderIDs = workHelp.GetNewWorkorderIDs();
                string newWorkOrderIDs1 = "";


                #region 参数验证
                if (salemodel.Fid == 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【Fid】【单据ID】不能为0", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (string.IsNullOrEmpty(salemodel.F_wzrj_TelNo))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【F_wzrj_TelNo】【客户联系方式】必填", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // The three assistant numbers are the province, city and district codes used in
                // the address section, so each must be present.
                if (string.IsNullOrEmpty(salemodel.F_wzrj_Assistant2.Number))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【F_wzrj_Assistant2】必填", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (string.IsNullOrEmpty(salemodel.F_wzrj_Assistant3.Number))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【F_wzrj_Assistant3】必填", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (string.IsNullOrEmpty(salemodel.F_wzrj_Assistant4.Number))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【F_wzrj_Assistant4】必填", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                if (string.IsNullOrEmpty(salemodel.F_wzrj_Address))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【F_wzrj_Address】必填", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }


                // Every line must pass all checks before anything is written. The first bad line
                // aborts the request.
                foreach (var item in salemodel.ProductsEntity)
                {
                    if (item.FEntryID == 0)
                    {
                        APIUtility.OLAjaxReturnInfo("", "字段【FEntryID】【单据明细ID】不能为0", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    if (string.IsNullOrEmpty(item.FMATERIALID))
                    {
                        APIUtility.OLAjaxReturnInfo("", "字段【FMATERIALID】【物料编码】必填", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    if (item.FQty == 0)
                    {
                        APIUtility.OLAjaxReturnInfo("", "字段【FQty】【设备数量】不能为0", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }

                    // This check requires an exact, non-deleted MaterialCode match. The later
                    // product loops use a LIKE lookup and then re-compare exactly.
                    materialModel = materialHelp.GetModel(ParamQuery.Instance().AndWhere("Deleted", 0).AndWhere("MaterialCode", item.FMATERIALID), true) ?? new sms_material();
                    if (string.IsNullOrEmpty(materialModel.MaterialCode))
                    {
                        APIUtility.OLAjaxReturnInfo("", "设备信息错误，物料编码【" + item.FMATERIALID + "】", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                }
                #endregion

                #region 地址信息处理
                //送修省份、市、区县
                string ProvinceName = "";
                string CityName = "";
                string TownName = "";

                string Province = "";
                string City = "";
                string Town = "";
                var addressModel = new sys_addressCode();
                // The province must be a top-level code (pid 0), while city and district are
                // matched on id alone. A code that is not found leaves both id and name as empty
                // strings rather than rejecting the request.
                addressModel = addcodeHelp.GetModel(ParamQuery.Instance().Select("id,name")
                    .AndWhere("id", salemodel.F_wzrj_Assistant2.Number)
                    .AndWhere("pid", 0), true) ?? new sys_addressCode();
                if (!string.IsNullOrEmpty(addressModel.id))
                {
                    Province = addressModel.id;
                    ProvinceName = addressModel.name;
                }
                addressModel = addcodeHelp.GetModel(ParamQuery.Instance().Select("id,name").AndWhere("id", salemodel.F_wzrj_Assistant3.Number), true) ?? new sys_addressCode();
                if (!string.IsNullOrEmpty(addressModel.id))
                {
                    City = addressModel.id;
                    CityName = addressModel.name;
                }
                addressModel = addcodeHelp.GetModel(ParamQuery.Instance().Select("id,name").AndWhere("id", salemodel.F_wzrj_Assistant4.Number), true) ?? new sys_addressCode();
                if (!string.IsNullOrEmpty(addressModel.id))
                {
                    Town = addressModel.id;
                    TownName = addressModel.name;
                }
                #endregion

                #region 处理客户信息
                //客户联系方式
                var Mobile = ApiUtils.FilterSpecial(salemodel.F_wzrj_TelNo);
                // Both numbers pass through FilterSpecial before use. The request is rejected only
                // when both end up empty, so either number alone is enough.
                var Tel = ApiUtils.FilterSpecial(salemodel.F_wzrj_TelNo2);
                if (string.IsNullOrEmpty(Mobile) && string.IsNullOrEmpty(Tel))
                {
                    APIUtility.OLAjaxReturnInfo("", "客户联系方式不能为空", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }
                // Searches non-deleted consumers whose Mobile or Phone equals the number, or whose
                // Tel or SpareMobile contains it. Single quotes are doubled before the number is
                // embedded in this raw SQL fragment.
                if (!string.IsNullOrEmpty(Mobile))
                    consumerModel = consumerHelp.GetModel(ParamQuery.Instance().Select("ConsumerID,Mobile,Tel")
                                .AndWhere("Deleted", "0")
                                .AndWhere("Mobile", string.Format("(Mobile = '{0}' or Tel like '%{0}%' or Phone = '{0}' or SpareMobile like '%{0}%')", Mobile.Replace("'", "''")), Cp.SQL)
                                .AndWhere("Deleted", 0), true) ?? new sms_Consumer();
                //联系方式2 是否已经存在
                if (string.IsNullOrEmpty(consumerModel.ConsumerID) && !string.IsNullOrEmpty(Tel))
                {
                    // The second number is searched only when the first found nobody. It uses the
                    // same four-column condition, so a match on either number reuses that
                    // consumer.
                    consumerModel = consumerHelp.GetModel(ParamQuery.Instance().Select("ConsumerID,Mobile,Tel")
                                .AndWhere("Deleted", "0")
                                .AndWhere("Mobile", string.Format("(Mobile = '{0}' or Tel like '%{0}%' or Phone = '{0}' or SpareMobile like '%{0}%')", Tel.Replace("'", "''")), Cp.SQL)
                                .AndWhere("Deleted", 0), true) ?? new sms_Consumer();

                }


                if (string.IsNullOrEmpty(consumerModel.ConsumerID))
                {
                    // A new consumer key is generated from prefix "KH", pattern "yymmdd" and
                    // length argument 5, and is checked against sms_Consumer.ConsumerID.
                    consumerModel.ConsumerID = consumerHelp.StoreKeyWithType("KH", "yymmdd",5,"sms_Consumer", "ConsumerID");
                    consumerModel.Name = salemodel.F_wzrj_CustName;
                    consumerModel.Mobile = Mobile;
                    consumerModel.Tel = Tel;

                    consumerModel.Type = "1574";
                    consumerModel.Province = Province;
                    consumerModel.City = City;
                    consumerModel.Town = Town;
                    consumerModel.ProvinceName = ProvinceName;
                    consumerModel.CityName = CityName;
                    consumerModel.TownName = TownName;
                    // The detail address is the resolved names run together, followed by the
                    // trimmed street text. For example, names "A", "B", "C" and " 12 Road " give
                    // "ABC12 Road". Unresolved levels add nothing.
                    consumerModel.DetailAddress = ProvinceName + CityName + TownName + salemodel.F_wzrj_Address.Trim();
                    consumerModel.Status = "正常";
                    consumerModel.CreatePerson = "金蝶接口";
                    consumerModel.UpdatePerson = "金蝶接口";
                    consumerModel.CreateDate = DateTime.Now;
                    consumerModel.UpdateDate = DateTime.Now;
                    consumerModel.Deleted = false;
                    // Area separates the same parts with slashes, with "省" appended to the
                    // province name. For example, the values above give "A省/B/C/12 Road".
                    consumerModel.Area = consumerModel.ProvinceName + "省/" + consumerModel.CityName + "/" + consumerModel.TownName + "/" + salemodel.F_wzrj_Address.Trim();
                    // InsertConsumer signals success with a positive return value. Zero or a
                    // negative value rejects the request before any address row is written.
                    int cid = consumerHelp.InsertConsumer(null, consumerModel, "");

                    if (cid > 0)
                    {

                    }
                    else
                    {
                        APIUtility.OLAjaxReturnInfo("", "客户档案信息生成失败", HttpStatusCode.NotImplemented, context, "0");
                        return;

                    }
                    #region consumerAddress
                    // A new consumer always gets a new address row. It copies the consumer's
                    // just-assigned location fields; Zone and Community are still unset on the
                    // fresh model.
                    var newAddModel = new sms_ConsumerAddress();
                    newAddModel.ConsumerID = consumerModel.ConsumerID;
                    newAddModel.Province = consumerModel.Province;
                    newAddModel.ProvinceName = consumerModel.ProvinceName;
                    newAddModel.City = consumerModel.City;
                    newAddModel.CityName = consumerModel.CityName;
                    newAddModel.Town = consumerModel.Town;
                    newAddModel.TownName = consumerModel.TownName;
                    newAddModel.Zone = consumerModel.Zone;
                    newAddModel.ZoneName = consumerModel.ZoneName;
                    newAddModel.Community = consumerModel.Community;
                    newAddModel.CommunityName = consumerModel.CommunityName;
                    newAddModel.DetailAddress = consumerModel.DetailAddress;
                    newAddModel.CreatePerson = "金蝶接口";
                    newAddModel.CreateDate = DateTime.Now;
                    newAddModel.IsActived = true;
                    newAddModel.Deleted = 0;
                    #endregion

                    // The returned ID becomes the work order's ConsumerAddressId later on. A
                    // non-positive ID aborts the request.
                    consumerAddModel.ID = new sms_ConsumerService().InsertInfo(newAddModel);
                    if (consumerAddModel.ID > 0)
                    {

                    }
                    else
                    {
                        APIUtility.OLAjaxReturnInfo("", "客户地址档案信息生成失败", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }

                }
                else
                {




                    // For a known consumer, an address is reused only when DetailAddress matches
                    // the newly built string exactly. Any difference in names or spacing creates
                    // another address row.
                    consumerAddModel = consumerAddHelp.GetModel(ParamQuery.Instance().Select("ID,ConsumerID,Mobile,Tel").AndWhere("ConsumerID", consumerModel.ConsumerID)
                        .AndWhere("DetailAddress", (ProvinceName + CityName + TownName + salemodel.F_wzrj_Address.Trim()))
                        , true) ?? new sms_ConsumerAddress();
                    if (string.IsNullOrEmpty(consumerAddModel.ConsumerID))
                    {
                        #region consumerAddress
                        var newAddModel = new sms_ConsumerAddress();
                        newAddModel.ConsumerID = consumerModel.ConsumerID;
                        newAddModel.Province = Province;
                        newAddModel.ProvinceName = ProvinceName;
                        newAddModel.City = City;
                        newAddModel.CityName = CityName;
                        newAddModel.Town = Town;
                        newAddModel.TownName = TownName;
                        newAddModel.Community = consumerModel.Community;
                        newAddModel.CommunityName = consumerModel.CommunityName;
                        newAddModel.DetailAddress = ProvinceName + CityName + TownName + salemodel.F_wzrj_Address.Trim();
                        newAddModel.CreatePerson = "金蝶接口";
                        newAddModel.CreateDate = DateTime.Now;
                        newAddModel.IsActived = true;
                        // Rows added to an existing consumer are stored with Deleted = 2, while a
                        // new consumer's first address uses 0.
                        newAddModel.Deleted = 2;
                        #endregion

                        consumerAddModel.ID = new sms_ConsumerService().InsertInfo(newAddModel);
                        if (consumerAddModel.ID > 0)
                        {

                        }
                        else
                        {
                            APIUtility.OLAjaxReturnInfo("", "客户地址档案信息生成失败", HttpStatusCode.NotImplemented, context, "0");
                            return;
                        }
                    }

                }


                #endregion

                #region 处理设备信息



                foreach (var item in salemodel.ProductsEntity)
                {
                    // The LIKE lookup can return a different code that merely contains
                    // FMATERIALID. The exact trimmed comparison below replaces such a result with
                    // an empty material, so the product row is still written, but without material
                    // data.
                    materialModel = materialHelp.GetModel(ParamQuery.Instance().AndWhere("Deleted", 0)
                        .AndWhere("MaterialCode", item.FMATERIALID,Cp.Like), true) ?? new sms_material();
                    materialModel.MaterialCode = string.IsNullOrEmpty(materialModel.MaterialCode) ? "" : materialModel.MaterialCode;
                    if (materialModel.MaterialCode.Trim() != item.FMATERIALID)
                        materialModel = new sms_material();
                    var pModel = new sms_WorkOrderProducts();
                    // A line with quantity above 1 is split into one row per unit. For example,
                    // FQty 3 gives three rows of quantity 1. FQty is set to 1 while CreateProduct
                    // runs and restored afterwards, because the second product pass reads it
                    // again.
                    if (item.FQty > 1)
                    {
                        int qty = item.FQty;
                        item.FQty = 1;


                        for (int i = 0; i < qty; i++)
                        {
                            pModel = CreateProduct(item, materialModel, newWorkOrderIDs);
                            // The IMEI is tested after trimming but stored untrimmed. A blank IMEI
                            // leaves whatever SerialNum CreateProduct set.
                            if (!string.IsNullOrEmpty(item.F_wzrj_IMEI.Trim()))
                                pModel.SerialNum = item.F_wzrj_IMEI;
                            var pid = new sms_WorkOrderProductsService().AddProductByOLFactory(pModel);
                            if (pid > 0)
                            {
                            }
                            else
                            {
                                APIUtility.OLAjaxReturnInfo("", "设备生成失败，物料编码【" + item.FMATERIALID + "】", HttpStatusCode.NotImplemented, context, "0");
                                return;

                            }
                        }
                        item.FQty = qty;
                    }
                    else
                    {
                        // Lines with quantity 1 or less get a single row. Validation has already
                        // rejected 0, so only 1 and negative quantities reach this path.
                        pModel = CreateProduct(item, materialModel, newWorkOrderIDs);
                        if (!string.IsNullOrEmpty(item.F_wzrj_IMEI.Trim()))
                            pModel.SerialNum = item.F_wzrj_IMEI;
                        var pid = new sms_WorkOrderProductsService().AddProductByOLFactory(pModel);
                        if (pid > 0)
                        {
                        }
                        else
                        {
                            APIUtility.OLAjaxReturnInfo("", "设备生成失败，物料编码【" + item.FMATERIALID + "】", HttpStatusCode.NotImplemented, context, "0");
                            return;

                        }


                    }


                }
                #endregion


                #region 生成工单表
                //安装日期
                string InstallDate = salemodel.F_wzrj_InstallDate.ToString();
                workmodel.SaleOrderNum = salemodel.FBillno; //销售单号
                workmodel.InformationSources = "49394";  //信息来源：金蝶
                workmodel.UpdateDate = DateTime.Now;   //创建时间
                // materialModel still holds the last order line's material after the product loop,
                // so the service category comes from the final line only.
                workmodel.ServiceCategory = materialModel.MaterialType;//设备类型
                workmodel.Remark = string.IsNullOrEmpty(salemodel.FSHNote) ? "金蝶销售订单接口创建工单" : salemodel.FSHNote;  //备注
                workmodel.ConsumerID = consumerModel.ConsumerID; //客户档案号
                workmodel.ConsumerAddressId = consumerAddModel.ID;//客户地址ID

                workmodel.SaleType = "1671";//销售类型
                workmodel.Seller = SourceModel.Code; //经销商
                workmodel.ExpectDate = string.IsNullOrEmpty(InstallDate) ? DateTime.Now.ToShortDateString().ToString() : InstallDate;  //预约日期
                workmodel.WorkOrderID = newWorkOrderIDs;  //工单号
                workmodel.CreateDate = DateTime.Now;  //创建时间
                workmodel.ReceivePoint = "0401";  //接单点:金蝶接口
                workmodel.Priority = "704";//优先等级
                workmodel.WorkOrderLimitedTime = 0;  //要求完成时间
                // Remark is also prefixed to the raw JSON in the work order log at the end, so a
                // longer FSHNote lengthens every log entry.
                workmodel.Feedback = salemodel.FNote; //备注
                workmodel.BuyDate = DateTime.Now;//购买日期

                // The salesperson is resolved in three steps: a worker name by WorkerCode, then a
                // user name whose UserMobile equals the number, and finally the raw number itself.
                if (!string.IsNullOrEmpty(salemodel.FSalerId.Number.Trim()))
                {
                    var WorkerName = workerHelp.GetModel(ParamQuery.Instance()
                        .Select("WorkerName").AndWhere("WorkerCode", salemodel.FSalerId.Number), true)?.WorkerName;
                    if (string.IsNullOrEmpty(WorkerName))
                    {
                        //判断用户里面是否有员工
                        WorkerName = new sys_userService().GetModel(ParamQuery.Instance()
                            .Select("UserName")
                            .AndWhere("UserMobile", salemodel.FSalerId.Number),true)?.UserName;
                        workmodel.SaleWorkerCode = string.IsNullOrEmpty(WorkerName) ? salemodel.FSalerId.Number : WorkerName;
                    }
                    else
                    {
                        workmodel.SaleWorkerCode = WorkerName;

                    }
                }

                #region 翻单写入工单编码
                //写入销售单高级设置内订单编码
                salemodel.WorkOrderID = newWorkOrderIDs;
                #endregion

                // The sales order is stored with the first work order ID. Its return value alone
                // decides whether the success response is sent at the end.
                int ids = orderHelp.AddOrder(salemodel);


                //生成初次上门
                //只针对送装/维修/预约上门--允许初次上门/開單時選擇-需要帶齊工具
                if (salemodel.FISINVOICEARLIER1)
                {
                    //当初次上门产生的设备不能供给已存在的工单使用时 判断是否插入这个工单id 是否产生变更
                    // 当为否时 销售单明细挂网的工单ID和初次上门工单ID保持一致
                    //否则使用产生的新的工单ID
                    workmodel.ServiceType = "1277";
                    // Status "608" is set once and stays on workmodel, so both work order records
                    // inserted in this branch carry it. The final log entries use the same value.
                    workmodel.Status = "608";
                    workmodel.SteadCollectMoney = salemodel.F_wzrj_AZYsAmount;
                    int newWorkOrderIDs1Result = 0;//插入新工单
                    // Checks whether the first work order ID has product rows that are neither
                    // deleted nor flagged IsInstall.
                    var pmodel = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select("BillNo")
                        .AndWhere("BillNo", workmodel.WorkOrderID)
                        .AndWhere("IsDeleted", 0)
                        .AndWhere("IsInstall", 0)
                        );


                    // When such rows exist, rows of the same work order flagged IsInstall are
                    // soft-deleted. The first work order record is then inserted under the current
                    // ID and remembered in newWorkOrderIDs1.
                    if (pmodel.Count > 0)
                    {
                        new sms_WorkOrderProductsService().Update(ParamUpdate.Instance()
                            .Column("IsDeleted", 1)
                            .AndWhere("BillNo", workmodel.WorkOrderID)
                            .AndWhere("IsInstall", 1));

                        newWorkOrderIDs1Result = workHelp.AddOrderByOLFactory(workmodel, Town);
                        if (newWorkOrderIDs1Result > 0)
                        {
                        }
                        else
                        {
                            // On failure the response message is the serialized work order rather
                            // than a text message.
                            APIUtility.OLAjaxReturnInfo("", JsonConvert.SerializeObject(workmodel), HttpStatusCode.NotImplemented, context, "0");
                            return;

                        }
                        newWorkOrderIDs1 = workmodel.WorkOrderID;
                    }
                    //影响客户确认初次服务完成后客户验收时间
                    workmodel.WorkOrderID = workHelp.GetNewWorkorderIDs();
                    workmodel.ServiceType = "116";
                    workmodel.SteadCollectMoney = salemodel.F_wzrj_AZYsAmount;
                    workmodel.CreateDate = DateTime.Now;
                    int x = 0;
                    foreach (var item in salemodel.ProductsEntity)
                    {
                        // Only materials flagged IsInstall and matching the code exactly get rows
                        // under the second ID. Other lines are skipped silently.
                        materialModel = materialHelp.GetModel(ParamQuery.Instance().AndWhere("Deleted", 0)
                              .AndWhere("MaterialCode", item.FMATERIALID, Cp.Like)
                              .AndWhere("IsInstall", 1), true) ?? new sms_material();
                        materialModel.MaterialCode = string.IsNullOrEmpty(materialModel.MaterialCode) ? "" : materialModel.MaterialCode;
                        if (materialModel.MaterialCode.Trim() != item.FMATERIALID)
                            materialModel = new sms_material();
                        if (string.IsNullOrEmpty(materialModel.MaterialCode))
                        {
                        }
                        else
                        {
                            // x counts matching order lines, not units. One line with FQty 3
                            // raises x by 1 but still adds three rows.
                            x += 1;
                            var pModel = new sms_WorkOrderProducts();
                            if (item.FQty > 1)
                            {
                                int qty = item.FQty;
                                item.FQty = 1;


                                for (int i = 0; i < qty; i++)
                                {
                                    pModel = CreateProduct(item, materialModel, workmodel.WorkOrderID);
                                    if (!string.IsNullOrEmpty(item.F_wzrj_IMEI.Trim()))
                                        pModel.SerialNum = item.F_wzrj_IMEI;
                                    var pid = new sms_WorkOrderProductsService().AddProductByOLFactory(pModel);
                                    if (pid > 0)
                                    {
                                    }
                                    else
                                    {
                                        APIUtility.OLAjaxReturnInfo("", "设备生成失败，物料编码【" + item.FMATERIALID + "】", HttpStatusCode.NotImplemented, context, "0");
                                        return;

                                    }
                                }
                                item.FQty = qty;
                            }
                            else
                            {
                                pModel = CreateProduct(item, materialModel, workmodel.WorkOrderID);
                                if (!string.IsNullOrEmpty(item.F_wzrj_IMEI.Trim()))
                                    pModel.SerialNum = item.F_wzrj_IMEI;
                                var pid = new sms_WorkOrderProductsService().AddProductByOLFactory(pModel);
                                if (pid > 0)
                                {
                                }
                                else
                                {
                                    APIUtility.OLAjaxReturnInfo("", "设备生成失败，物料编码【" + item.FMATERIALID + "】", HttpStatusCode.NotImplemented, context, "0");
                                    return;

                                }
                            }
                        }
                    }
                    // The second work order is inserted only if at least one install line matched.
                    // The sales order is stored again pointing at this second ID, and that result
                    // replaces ids.
                    if (x > 0)
                    {
                        //存在更改
                        salemodel.WorkOrderID = workmodel.WorkOrderID;
                        ids = orderHelp.AddOrder(salemodel);
                        newWorkOrderIDs1Result = workHelp.AddOrderByOLFactory(workmodel, Town);
                        if (newWorkOrderIDs1Result > 0)
                        {

                        }
                        else
                        {
                            APIUtility.OLAjaxReturnInfo("", "工单生成失败", HttpStatusCode.NotImplemented, context, "0");
                            return;
                        }

                        // newWorkOrderIDs1 becomes a comma list. For example, "W1" becomes
                        // "W1,W2", or just "W2" when the first insert was skipped.
                        newWorkOrderIDs1 += (string.IsNullOrEmpty(newWorkOrderIDs1) ? "" : ",") + workmodel.WorkOrderID;
                    }
                }
                #endregion




                // Only a positive result from the last AddOrder produces the success response.
                // Otherwise the handler ends without writing any response of its own.
                if (ids > 0)
                {
                    // The success response is written before the log entries, so it does not wait
                    // on logging.
                    APIUtility.OLAjaxReturnInfo(salemodel.FBillno, "succeed", 0, context, "CreateWorkOrder");
                    // Splitting "W1,W2" gives two IDs, and each is logged. Splitting "W2" or ""
                    // gives a single element, and the log then falls back to
                    // workmodel.WorkOrderID. That value is the second ID when one was generated,
                    // otherwise the first.
                    var orders = newWorkOrderIDs1.Trim().Split(new char[1] { ',' });

                    if (orders.Length > 1)
                    {
                        foreach (var item in orders)
                        {

                            workHelp.InsertWorkOrderLog(item, workmodel.Remark + DataSource, "608", "", "", "");
                        }

                    }
                    else
                    {
                        workHelp.InsertWorkOrderLog(workmodel.WorkOrderID, workmodel.Remark + DataSource, "608", "", "", "");
                    }
                }


            }
            catch (Exception e)
            {
                // The full exception text, including its stack trace, is returned as the response
                // message.
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }

}
