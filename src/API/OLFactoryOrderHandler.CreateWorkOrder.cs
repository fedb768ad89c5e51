/*
 * Turns one partner work-order push into a local work order. It first rejects a repeat dispatch
 * and resolves the pushed product to a commercial material record. It then finds or creates the
 * customer and maps the slash-separated service address onto province, city, district and town
 * IDs. Next it either re-tags a matching earlier revisit order or inserts a product line and then
 * a new work order under an ID reserved at the start. Each failure replies with
 * HttpStatusCode.NotImplemented and returns; success replies with code 0 and a work-order ID.
 */
using System;
using System.Net;
using System.Web;
using Bralera.Utils;


using Bralera.Models;
    
using Bralera.Core;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 欧琳创建工单
    /// </summary>
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {

        /// <summary>
        /// Reads model.data.action, order and product as dynamic objects, so missing members only
        /// fail at run time. service_contact_phone and service_address must be non-null, because
        /// their Length is read. Any exception is turned into the generic NotImplemented reply by
        /// the catch at the end.
        /// </summary>
        protected void CreateWorkOrder(HttpContext context, AcceptWorkOrder model)
        {
            // Quantity for the product line. Because it is 1, UnitPrice and Money below both take
            // the material's SalePrice.
            int number = 1;
            var action = model.data.action;
            var order = model.data.order;
            var product = model.data.product;
            try
            { 
                sms_WorkOrderService srv = new sms_WorkOrderService();
                sms_WorkOrder info = new sms_WorkOrder();
                // The ID is reserved before any check. It is used as both the product line's
                // BillNo and the new order's WorkOrderID, so the two rows stay linked.
                string newWorkorderIDNo = srv.GetNewWorkorderIDs();

                sys_codeService cs = new sys_codeService();
                sys_ServiceTypeSettleConditionService taskserv = new sys_ServiceTypeSettleConditionService();
                sms_WorkOrderProductsService wopSrv = new sms_WorkOrderProductsService();

                //判断工单是否已经派发过
                var workInfo = srv.GetModel(ParamQuery.Instance().Select("WorkOrderID").AndWhere("FactoryWO", action.order_number)) ?? new sms_WorkOrder();

                // An existing FactoryWO blocks the request only when action.type is the dispatch
                // type. Other action types with the same order number go on and may match an
                // earlier order below or create another one.
                if (!string.IsNullOrEmpty(workInfo.WorkOrderID)&&action.type=="工单派发")
                {
                    APIUtility.OLAjaxReturnInfo("", "请不要重复派发工单", HttpStatusCode.NotImplemented, context, "0");
                    return ;
                }

                // Each lookup reads .Code straight off GetModel's result. If no code row matches,
                // the dereference throws and the catch answers NotImplemented.
                string usedBrand = cs.GetModel(ParamQuery.Instance().AndWhere("Text","zenreza").AndWhere("CodeType","UsedBrand")).Code; //代码
                // gj and lmkh are the ordinary and VIP customer-type codes, chosen between when
                // ConsumerType is set.
                string gj = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "普通用户").AndWhere("CodeType", "CustomerType")).Code;
                string lmkh = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "VIP用户").AndWhere("CodeType", "CustomerType")).Code;
                string BasicUnit = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "个").AndWhere("CodeType", "BasicUnit")).Code;
                string ManagementStyle = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "序列号").AndWhere("CodeType", "ManagementStyle")).Code;
                // Code stored as the new order's InformationSources.
                string informationCode = new sys_codeService().GetModel(ParamQuery.Instance().AndWhere("Text", "厂家派单").AndWhere("CodeType", "InformationType")).Code;

                //获取物料   根据工厂代码 品牌 的物料信息获取物料编码 便于后续派工供使用
                sms_materialService wms = new sms_materialService();
                Bralera.Web.Areas.Sms.Models.sms_material materialInfo = new Bralera.Web.Areas.Sms.Models.sms_material();
                // The cast to string makes the dynamic value's null-or-empty check a plain string
                // check. The first lookup matches on the partner's product_code against
                // FactoryCode.
                if (!string.IsNullOrEmpty((string)product.product_code))
                {
                    // Only enabled, non-deleted, commercial materials of the looked-up brand
                    // qualify, and top 1 takes the first row the query returns.
                    materialInfo = wms.GetModel(ParamQuery.Instance().Select("top 1 *").AndWhere("Deleted", 0).AndWhere("UsedBrand", usedBrand)
                        .AndWhere("IsEnable", 1).AndWhere("FactoryCode", product.product_code)
                        .AndWhere("EquipmentType", (int)EquipmentType.商用)) ?? new sms_material();//略过型号匹配条件，获取的只有商用机信息
                }


                // Fallback used when product_code is empty or found nothing: match the partner's
                // machine_type against the material's Model under the same filters.
                if (string.IsNullOrEmpty(materialInfo.MaterialCode))
                {
                    materialInfo = wms.GetModel(ParamQuery.Instance().Select("top 1 *").AndWhere("Deleted", 0).AndWhere("UsedBrand", usedBrand)
                        .AndWhere("IsEnable", 1)
                        .AndWhere("Model", product.machine_type).AndWhere("EquipmentType", (int)EquipmentType.商用)) ?? new sms_material();
                }


                string equipmentTypeCode = "";
                string usedTypeName = "";


                // Ends the request when neither lookup found a material, replying that the device
                // was not found.
                if (string.IsNullOrEmpty(materialInfo.MaterialCode))
                {
                    APIUtility.OLAjaxReturnInfo("", "未在4s内找到对应的设备！", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }

                if (!string.IsNullOrEmpty(materialInfo.MaterialCode))
                {
                    //根据物料编码获取物料属性
                    equipmentTypeCode = materialInfo.UsedType;
                    // The material's UsedType is an EquipmentType code, and its Text becomes the
                    // product line's UsedTypeName.
                    usedTypeName = cs.GetModel(ParamQuery.Instance().AndWhere("Code", equipmentTypeCode).AndWhere("CodeType", "EquipmentType")).Text;
                }

                //新增客户
                sms_ConsumerService consumerService = new sms_ConsumerService();
                sms_Consumer consumerInfo = new sms_Consumer();
                sys_addressCodeService adCodeSrv = new sys_addressCodeService();
                sms_DeviceRecordService devSrv = new sms_DeviceRecordService();
                sms_DeviceRecord devInfo = new sms_DeviceRecord();
                string customerName = order.customer_name;//客户姓名
                string customerContact = order.service_contact;
                string customerContactPhone = order.service_contact_phone;



                string mobileTel = "";
                string fixedTel = "";
                // An 11-character value is stored as the mobile number; any other length, such as
                // a landline with area code and hyphen, goes to the fixed telephone.
                if (customerContactPhone.Length == 11)
                    mobileTel = customerContactPhone;
                else
                    fixedTel = customerContactPhone;


                //根据联系电话查找客户
                string safePhone = customerContactPhone.Replace("'", "''");
                // Single quotes are doubled so the phone stays inside the SQL string literal. It
                // matches Mobile or Phone exactly, or any Tel or SpareMobile containing it. When
                // no customer matches, an empty sms_Consumer takes its place and a new customer is
                // created below.
                consumerInfo = consumerService.GetModel(ParamQuery.Instance().AndWhere("Deleted", "0").AndWhere("", string.Format("(Mobile = '{0}' or Tel like '%{0}%' or Phone = '{0}' or SpareMobile like '%{0}%')", safePhone), Cp.SQL).AndWhere("Deleted", 0)) ?? new sms_Consumer();



                string ProvinceId = "";
                string ProvinceName = "";
                string CityId = "";
                string CityName = "";
                string DistrictId = "";
                string DistrictName = "";
                string TownId = "";
                string TownName = "";
                string serviceAddress = order.service_address;


                //客户地址解析
                if (serviceAddress.Length != 0)
                {
                    // Segments are read by position: 0 province, 1 city, 2 district, 3 town.
                    // Segments past index 3 are ignored, and a shorter address leaves the later
                    // IDs and names empty. For example, "A省/B市/C区" fills the first three and
                    // leaves TownId "".
                    string[] strAgg = serviceAddress.Split('/');

                    var provinceInfo = new sys_addressCode();
                    var cityInfo = new sys_addressCode();
                    var countyInfo = new sys_addressCode();
                    for (int i = 0; i < strAgg.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                // Provinces are top-level rows (pid 0) whose name contains the
                                // segment. If none match, the segment is retried without its last
                                // character, so "浙江省" becomes "浙江". An empty segment makes
                                // Remove(-1) throw, which the catch reports as NotImplemented.
                                provinceInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name").
                                    AndWhere("name", "(name like '%" + strAgg[i].Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", 0)) ?? new sys_addressCode();
                                if (string.IsNullOrEmpty(provinceInfo.id))
                                {
                                    provinceInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name").
                                        AndWhere("name", "(name like '%" + strAgg[i].Remove(strAgg[i].Length - 1,1).Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", 0)) ?? new sys_addressCode();

                                    if (string.IsNullOrEmpty(provinceInfo.id))
                                    {
                                        APIUtility.OLAjaxReturnInfo("", "地址格式有误!", HttpStatusCode.NotImplemented, context, "0");
                                        return;
                                    }
                                }
                                ProvinceId = provinceInfo.id;
                                ProvinceName = provinceInfo.name;
                                break;
                            case 1:
                                // City is searched only under the resolved ProvinceId, first by
                                // the full segment and then by the segment minus its last
                                // character.
                                cityInfo = adCodeSrv.GetModel(ParamQuery.Instance().
                                    Select("id,name").AndWhere("name", "(name like '%" + strAgg[i].Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", ProvinceId)) ?? new sys_addressCode();
                                if (string.IsNullOrEmpty(cityInfo.id))
                                {
                                    cityInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name").
                                        AndWhere("name", "(name like '%" + strAgg[i].Remove(strAgg[i].Length - 1, 1).Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", ProvinceId)) ?? new sys_addressCode();

                                    if (string.IsNullOrEmpty(cityInfo.id))
                                    {
                                        APIUtility.OLAjaxReturnInfo("", "地址格式有误!", HttpStatusCode.NotImplemented, context, "0");
                                        return;
                                    }
                                }

                                CityId = cityInfo.id;
                                CityName = cityInfo.name;
                                break;
                            case 2:
                                countyInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name")
                                    .AndWhere("name", "(name like '%" + strAgg[i].Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", CityId));
                                // countyInfo is decided by this lookup, which uses the segment
                                // minus its last character under CityId. If nothing is found, the
                                // request ends with the address-format message.
                                countyInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name")
                                    .AndWhere("name", "(name like '%" + strAgg[i].Remove(strAgg[i].Length - 1, 1).Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", CityId)) ?? new sys_addressCode();
                                if (string.IsNullOrEmpty(countyInfo.id))
                                {
                                    APIUtility.OLAjaxReturnInfo("", "地址格式有误!", HttpStatusCode.NotImplemented, context, "0");
                                    return;
                                }
                                DistrictId = countyInfo.id;
                                DistrictName = countyInfo.name;
                                break;
                            case 3:
                                countyInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name")
                                    .AndWhere("name", "(name like '%" + strAgg[i].Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", DistrictId));
                                // Town is resolved the same way as the district but under
                                // DistrictId, and it fills TownId and TownName, which later become
                                // the customer's Zone.
                                countyInfo = adCodeSrv.GetModel(ParamQuery.Instance().Select("id,name")
                                    .AndWhere("name", "(name like '%" + strAgg[i].Remove(strAgg[i].Length - 1, 1).Replace("'", "''") + "%')", Cp.SQL).AndWhere("pid", DistrictId)) ?? new sys_addressCode();
                                if (string.IsNullOrEmpty(countyInfo.id))
                                {
                                    APIUtility.OLAjaxReturnInfo("", "地址格式有误!", HttpStatusCode.NotImplemented, context, "0");
                                    return;
                                }
                                TownId = countyInfo.id;
                                TownName = countyInfo.name;
                                break;
                        }
                    }
                }

                // Holds the consumer address row ID for an existing customer. It stays 0 for a new
                // customer, which makes ConsumerAddressId fall back to a lookup of that customer's
                // first address.
                int InsertResult = 0;
                if (string.IsNullOrEmpty(consumerInfo.ConsumerID))
                {
                    // StoreKeyWithType is given the prefix "KH", date format "yymmdd" and width 5
                    // for the sms_Consumer.ConsumerID column.
                    consumerInfo.ConsumerID = consumerService.StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID"); //客户编号
                    consumerInfo.Name = customerContact;  //客户名称
                    consumerInfo.Mobile = mobileTel;   //手机号码
                    consumerInfo.Tel = fixedTel;																	//固定电话

                    consumerInfo.Type = 1574.ToString();
                    consumerInfo.Province = ProvinceId;																//省份
                    consumerInfo.City = CityId;																	//城市
                    consumerInfo.Town = DistrictId;                                                                     //区/县
                    consumerInfo.Zone = TownId;                                                                      //街道
                    consumerInfo.DetailAddress = order.service_detail_address;													                                                    //详细地址
                    consumerInfo.Status = "正常";
                    // Audit fields are the fixed prefix followed by the partner's Operator, the
                    // same form used for every row this method creates.
                    consumerInfo.CreatePerson = "zenreza" + action.Operator;       //创建人员
                    consumerInfo.UpdatePerson = "zenreza" + action.Operator;      //更新人员
                    consumerInfo.CreateDate = DateTime.Now;																    //创建时间
                    consumerInfo.UpdateDate = DateTime.Now;																	//更新时间
                    consumerInfo.Deleted = false;
                    consumerInfo.ProvinceName = ProvinceName;
                    consumerInfo.CityName = CityName;
                    consumerInfo.TownName = DistrictName;
                    consumerInfo.ZoneName = TownName;
                    // Area always inserts "省" after the province name and joins the four names
                    // with "/". Empty parts still keep their separators.
                    consumerInfo.Area = consumerInfo.ProvinceName + "省" + "/" + consumerInfo.CityName + "/" + consumerInfo.TownName + "/" + consumerInfo.ZoneName;

                    int consuemrResult = consumerService.InsertConsumer(null, consumerInfo, "");
                    if (!(consuemrResult > 0))
                    {
                        APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }

                    //客户地址
                    sms_ConsumerAddress addressInfo = new sms_ConsumerAddress();
                    addressInfo.ConsumerID = consumerInfo.ConsumerID;
                    addressInfo.Province = consumerInfo.Province;
                    addressInfo.ProvinceName = consumerInfo.ProvinceName;
                    addressInfo.City = consumerInfo.City;
                    addressInfo.CityName = consumerInfo.CityName;
                    addressInfo.Town = consumerInfo.Town;
                    addressInfo.TownName = consumerInfo.TownName;
                    addressInfo.Zone = consumerInfo.Zone;
                    addressInfo.ZoneName = consumerInfo.ZoneName;
                    addressInfo.Community = consumerInfo.Community;
                    addressInfo.CommunityName = consumerInfo.CommunityName;
                    // The bracketed format "[ProvinceCity]DistrictTown+detail" must match the one
                    // built in the else branch, because that branch finds existing addresses by
                    // exact DetailAddress equality.
                    addressInfo.DetailAddress = "[" + consumerInfo.ProvinceName + consumerInfo.CityName + "]" + consumerInfo.TownName + consumerInfo.ZoneName + consumerInfo.DetailAddress;
                    addressInfo.CreatePerson = "zenreza" + action.Operator;
                    addressInfo.CreateDate = DateTime.Now;
                    addressInfo.IsActived = true;
                    addressInfo.Deleted = 0;

                    // The new address ID is not kept in InsertResult, so a new customer's
                    // ConsumerAddressId is looked up again later.
                    int addressResult = new sms_ConsumerService().InsertInfo(addressInfo);

                    if (!(addressResult > 0))
                    {
                        APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                }
                else
                {
                    //判断地址是否存在
                    sms_ConsumerAddress consumerAddressInfo = new sms_ConsumerAddressService().GetModel(
                        ParamQuery.Instance().Select("top 1 ID,ConsumerID").AndWhere("ConsumerID", consumerInfo.ConsumerID).AndWhere("DetailAddress", "[" + ProvinceName + CityName + "]" + DistrictName + TownName + order.service_detail_address)) ?? new sms_ConsumerAddress();
                    // No address of this customer has the identical formatted DetailAddress, so a
                    // new address row is added. Any difference in the resolved names produces a
                    // second row.
                    if (string.IsNullOrEmpty(consumerAddressInfo.ConsumerID))
                    {

                        sms_ConsumerAddress addressInfo = new sms_ConsumerAddress();
                        addressInfo.ConsumerID = consumerInfo.ConsumerID;
                        addressInfo.Province = ProvinceId;
                        addressInfo.ProvinceName = ProvinceName;
                        addressInfo.City = CityId;
                        addressInfo.CityName = CityName;
                        addressInfo.Town = DistrictId;
                        addressInfo.TownName = DistrictName;
                        addressInfo.Zone = TownId;
                        addressInfo.ZoneName = TownName;
                        addressInfo.Community = consumerInfo.Community;
                        addressInfo.CommunityName = consumerInfo.CommunityName;
                        addressInfo.DetailAddress = "[" + ProvinceName + CityName + "]" + DistrictName + TownName + order.service_detail_address;
                        addressInfo.CreatePerson = "zenreza" + action.Operator;
                        addressInfo.CreateDate = DateTime.Now;
                        addressInfo.IsActived = true;
                        addressInfo.Deleted = 2;


                        // InsertResult receives the insert's return value, which is reused as
                        // ConsumerAddressId when positive.
                        InsertResult = new sms_ConsumerService().InsertInfo(addressInfo);

                        if (!(InsertResult > 0))
                        {
                            APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                            return;
                        }
                    }
                    else
                        InsertResult = consumerAddressInfo.ID;
                }


                //信息录入
                string serviceName = order.service_item;
                // Maps the partner's service item to a ServiceType code: "安装" to 116, "服务" to 117
                // and "维修" to 118. Any other value leaves ServiceType unset, which affects both
                // the revisit match and the parent-type check below.
                switch (serviceName)
                {
                    case "安装":
                        info.ServiceType = "116";
                        break;
                    case "维修":
                        info.ServiceType = "118";
                        break;
                    case "服务":
                        info.ServiceType = "117";
                        break;
                }
                info.FactoryWO = action.order_number;


                bool updateOrRepeat = false;
                string updripOrderID = "";
                // Candidates for reuse are this customer's orders of the same ServiceType that
                // need a revisit, have a FinishDate and RebackStatus 4519, and have a non-empty
                // SettlePerson.
                var orderList = srv.GetModelList(ParamQuery.Instance().Select("WorkOrderID,Status,FactoryWO,FactoryWO_Id")
                    .AndWhere("ConsumerID", consumerInfo.ConsumerID).AndWhere("", "(IsNeedReback=1 and FinishDate is not null)", Cp.SQL).AndWhere("RebackStatus", "4519").AndWhere("ServiceType", info.ServiceType).AndWhere("", " SettlePerson is not null and SettlePerson<>'' ", Cp.SQL));


                if (orderList.Count > 0)
                {
                    foreach (var item in orderList)
                    {
                        // A candidate counts only if it has a product line whose Model equals the
                        // resolved material's Model.
                        var item_product = wopSrv.GetModel(ParamQuery.Instance().Select("top 1 *").AndWhere("billno", item.WorkOrderID).AndWhere("Model",materialInfo.Model)) ?? new sms_WorkOrderProducts();

                        if (!string.IsNullOrEmpty(item_product.RowId))
                        {
                            if (!string.IsNullOrEmpty(item.FactoryWO))
                            {
                                // A candidate already carrying this FactoryWO only gets its
                                // FactoryOrderType refreshed, and only if it is not completed. A
                                // completed one is skipped and the loop moves on to the next
                                // candidate.
                                if (item.FactoryWO == info.FactoryWO && item.Status!= ((int)OrderStatus.已完成).ToString())
                                {
                                    updateOrRepeat = true;
                                    updripOrderID = item.WorkOrderID;
                                    srv.Update(ParamUpdate.Instance().Column("FactoryOrderType",action.type).AndWhere("WorkOrderID", item.WorkOrderID));
                                    break;
                                }
                            }
                            else
                            {
                                // A candidate with no FactoryWO adopts this one, and a log entry
                                // records the replacement. Each break makes the first qualifying
                                // candidate the only one changed.
                                updateOrRepeat = true;
                                updripOrderID = item.WorkOrderID;
                                srv.Update(ParamUpdate.Instance().Column("FactoryWO", info.FactoryWO).Column("FactoryOrderType", action.type).AndWhere("WorkOrderID", item.WorkOrderID));

                                srv.InsertWorkOrderLog(item.WorkOrderID, "厂家单号替换", ((int)SuperSelect.Default).ToString(), "接单程序", "", "");
                                break;
                            }
                        }

                    }
                }


                if (updateOrRepeat)
                {
                    // Replies success with the existing order's ID and creates nothing new.
                    APIUtility.OLAjaxReturnInfo(updripOrderID, "succeed", (HttpStatusCode)0, context, "CreateWorkOrder");
                    return;
                }

                //如果工单不存在  创建新工单

                sms_WorkOrderProducts wopinfo = new sms_WorkOrderProducts();
                // The product line gets its own GUID RowId and is tied to the reserved order ID
                // through BillNo.
                wopinfo.RowId = ApiUtils.GetGUID();
                wopinfo.BillNo = newWorkorderIDNo;
                wopinfo.GoodNo = materialInfo.MaterialCode;
                wopinfo.Brand = usedBrand;

                // BrandName and Model come from the partner's data, while Brand, GoodNo and the
                // price fields come from the resolved material.
                wopinfo.BrandName = product.product_brand;
                wopinfo.Model = product.machine_type;


                //SerialNumber存储的是厂家那边传过来的序列号
                wopinfo.SerialNum = product.sn_number2;



                wopinfo.UsedType = equipmentTypeCode;
                wopinfo.CreateDate = DateTime.Now;
                wopinfo.CreatePerson = "zenreza" + action.Operator;
                wopinfo.EquipmentType = ((int)EquipmentType.商用).ToString();
                wopinfo.IsDeleted = 0;
                wopinfo.Name = materialInfo.MaterialName;
                wopinfo.SaleType=materialInfo.SaleType;
                wopinfo.MaterialType = materialInfo.MaterialType;
                wopinfo.Unit = materialInfo.Unit;
                wopinfo.Num = number;
                wopinfo.UnitPrice = materialInfo.SalePrice;
                wopinfo.Money = materialInfo.SalePrice;
                wopinfo.LimitedTime = materialInfo.LimitedTime;
                wopinfo.DeviceNo = devInfo.DeviceNo;
                wopinfo.FactoryCode = materialInfo.FactoryCode;
                wopinfo.IsInstall = materialInfo.IsInstall;

                // Warranty is stored as a bool on the product line, and as code 802 or 803 on the
                // order further down.
                wopinfo.IsInContract = product.order_warranty == "保内";

                wopinfo.IsFactory = true;
                wopinfo.ServiceTimes = 1;
                wopinfo.UsedTypeName = usedTypeName;
                // The product line is inserted before the order. A failure here ends the request
                // before the order is saved.
                int wopInsertResult = wopSrv.AddProductByOLFactory(wopinfo);
                if (!(wopInsertResult > 0))
                {
                    APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }


                string payTypeCode = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "现金支付").AndWhere("CodeType", "PayType")).Code;
                info.PayTypeName = "现金支付";

                string serviceType = order.service_type;
                // Default repair type comes from the compare table for this brand. The switch
                // below replaces it for the listed partner types.
                string repairTypeCode = taskserv.GetCompareData(serviceType, usedBrand, "ServiceType");//根据厂家代码 品牌获取4S类型
                var tempServiceType=new sys_code();


                //部分类型4s无法精确对应厂家类型 进行区别对待
                //报单维修，漏水维修，技改对应上门维修，检测、故障鉴定对应鉴定单，巡检和批量巡检对应保养检测，场地勘测和铺设管路对应现场勘查，换芯对应自费保养
                switch (serviceType)
                {
                    case "报单维修":
                    case"漏水维修":
                    case "技改":
                        tempServiceType = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "上门维修").AndWhere("CodeType", "ServiceType")) ?? new sys_code();
                        break;
                    case "检测":
                    case "故障鉴定":
                        tempServiceType = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "鉴定单").AndWhere("CodeType", "ServiceType")) ?? new sys_code();
                        break;
                    case "巡检":
                    case "批量巡检":
                        tempServiceType = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "保养检测").AndWhere("CodeType", "ServiceType")) ?? new sys_code();
                        break;
                    case "场地勘测":
                    case "铺设管路":
                        tempServiceType = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "现场勘查").AndWhere("CodeType", "ServiceType")) ?? new sys_code();
                        break;
                    case "换芯":
                        tempServiceType = cs.GetModel(ParamQuery.Instance().AndWhere("Text", "自费保养").AndWhere("CodeType", "ServiceType")) ?? new sys_code();
                        break;
                }

                // An override is accepted only when its ParentCode equals the ServiceType taken
                // from service_item. For example, with service_item "安装" (116), an override whose
                // ParentCode is 118 is rejected with a message naming "维修".
                if (!string.IsNullOrEmpty(tempServiceType.Code)) {
                    repairTypeCode = tempServiceType.Code;
                    if (tempServiceType.ParentCode!=info.ServiceType)
                    {
                        string serviceText = "";
                        switch (tempServiceType.ParentCode)
                        {
                            case "116":
                                serviceText = "安装";
                                break;
                            case "118":
                                serviceText = "维修";
                                break;
                            case "117":
                                serviceText = "服务";
                                break;
                        }
                        APIUtility.OLAjaxReturnInfo("", "该子类别在4s中对应的工单类型为：" + serviceText, HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                }


                // Fails when neither the compare table nor the override produced a repair type.
                if (string.IsNullOrEmpty(repairTypeCode))
                {
                    APIUtility.OLAjaxReturnInfo("", "子类别未匹配", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }

                info.RepairType = repairTypeCode;
                info.FactoryOrderType = action.type;
                info.InformationSources = informationCode;
                info.UpdateDate = DateTime.Now;
                info.Status = ((int)OrderStatus.未派).ToString();
                info.DeviceNo = devInfo.DeviceNo;
                info.ServiceCategory = materialInfo.MaterialType;
                //判断用户属于保内还是保外，802代表保内 803代表保外
                info.IsInContract = product.order_warranty=="保内"? "802":"803";
                info.Remark = action.type + ":" + action.remarks;
                // Only "普通" selects the ordinary code; any other category, including empty,
                // selects the VIP code.
                info.ConsumerType = order.service_category == "普通" ? gj : lmkh;//判断客户等级
                info.Assigner = order.service_contact_phone;
                info.WorkOrderOldID = order.associated_order;
                info.ConsumerID = consumerInfo.ConsumerID;
                // Uses InsertResult when positive. Otherwise it takes the first address row of the
                // customer, which covers newly created customers.
                info.ConsumerAddressId = InsertResult > 0 ? InsertResult : new sms_ConsumerAddressService().GetModel(ParamQuery.Instance()
                    .Select("top 1 ID").AndWhere("ConsumerID", consumerInfo.ConsumerID),true).ID;
                info.ServicePolicy = product.service_policy; //服务标准

                info.SaleType="1671";
                // Seller is the Code of the single-source row with a fixed Name. The Code is read
                // directly, so a missing row throws into the catch.
                info.Seller = new sys_SingleSourceService().GetModel(ParamQuery.Instance().Select("Code")
                    .AndWhere("Name", "宁波欧净科技有限公司"),true).Code;
                // A value with a space splits into a date part and a time-slot part. The all-zero
                // placeholder is skipped, so neither ExpectDate nor ExpectTimeSlot is set for it.
                string[] strHopeAppointTime = ((string)order.expected_time).Split(' ');
                if (strHopeAppointTime.Length > 1 && order.expected_time != "0000-00-00 00:00:00")
                {
                    info.ExpectDate = strHopeAppointTime[0];
                    info.ExpectTimeSlot = strHopeAppointTime[1];
                }
                // The full string is parsed separately. A non-empty value that Convert.ToDateTime
                // cannot parse throws and ends in the catch.
                if (!string.IsNullOrEmpty((string)order.expected_time) && order.expected_time != "0000-00-00 00:00:00")
                    info.UserAppointedDate = Convert.ToDateTime(order.expected_time);
                info.WorkOrderID = newWorkorderIDNo;
                info.CreatePerson = "zenreza" + action.Operator;
                info.CreateDate = DateTime.Now;
                info.ReceivePoint = "0401";
                info.Priority = "704";
                info.WorkOrderLimitedTime = 0;
                info.FactoryRework = order.rework;
                info.FactoryPayType = payTypeCode;

                // Queries the partner for the order. buy_date is copied only when present and not
                // the "0000-00-00" placeholder.
                dynamic orderQueryInfo = new OLWorkOrder().PostQueryOrderInfo(info.FactoryWO);
                if (orderQueryInfo != null)
                {
                    if (orderQueryInfo.buy_date != null)
                    {
                        string Order_YearMonth = orderQueryInfo.buy_date;
                        if (Order_YearMonth != "0000-00-00"
                       && !string.IsNullOrEmpty(Order_YearMonth))
                        {
                            info.BuyDate = Convert.ToDateTime(Order_YearMonth);
                        }
                    }
                }

                // DistrictId is passed alongside the order.
                int Result = srv.AddOrderByOLFactory(info,DistrictId);
                //工单保存end
                if (!(Result > 0))
                {
                    APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                    return;
                }

                // The success reply is sent first. Service log rows stored under the partner's
                // order number are then re-keyed to the new WorkOrderID, and a failure there
                // reaches the catch after success has been sent.
                if (Result > 0)
                {
                    APIUtility.OLAjaxReturnInfo(info.WorkOrderID, "succeed", (HttpStatusCode)0, context, "CreateWorkOrder");


                    new sms_serviceLogService().Update(ParamUpdate.Instance()
                        .Column("WorkOrderID", info.WorkOrderID)
                        .AndWhere("WorkOrderID", info.FactoryWO));
                }
            }
            catch (Exception)
            {
                // Every exception, including parse and lookup failures above, gets the same
                // generic reply without detail.
                APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context, "0");
                return ;
            }


        }
        
    }
}
