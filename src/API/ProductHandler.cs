/*
 * Exposes product, material, service and package operations of a work-order system over HTTP, each
 * selected by an API key string. Three overrides route each key to a handler method: anonymous
 * GETs, authenticated GETs and authenticated POSTs, and any unknown key falls through to the base
 * handler. Each handler reads its inputs from context.Request and calls one or more service
 * classes, which build queries through ParamQuery, ParamInsert or ParamUpdate. It then writes one
 * reply through APIUtility.AjaxSuccess or APIUtility.AjaxFail. Every failure reply in this class
 * uses HTTP 406 (NotAcceptable), and success payloads are JSON strings produced by JsonConvert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using System.Net;
using Newtonsoft.Json;


namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Handler whose public methods are the endpoints. It keeps no fields, so each call builds
    /// fresh service objects and depends only on the request and the worker passed in.
    /// </summary>
    public class ProductHandler : BaseHandler
    {
        /// <summary>
        /// Routes keys that need no signed-in worker. Where a handler reached from here takes a
        /// SecureWorker, it receives null, and so does anything that handler passes the user on to.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "test":
                    // Anonymous diagnostic route; see test below.
                    test(context);
                    break;
                case "GetProductAndFilterList":
                    // The same key also sits in the secure GET table with a real worker; this
                    // anonymous route passes null as the user.
                    GetProductAndFilterListByMaterialCode(null,context);
                    break;
                case "GetProducts": //和上面接口功能一致
                    // GetProductsByModel searches only by the keyname parameter, so the null user
                    // here doesn't affect its result.
                    GetProductsByModel(null,context);
                    break;
                case "GetEquipmentType":
                    GetEquipmentType(context);
                    break;
                default:
                    // Unknown anonymous keys are left to the base handler to answer.
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }
        /// <summary>
        /// Routes keys for an authenticated worker. DelConsumerMaterial, ApplyWorkProduct and
        /// GetProductinfo also appear in the POST table, so one method serves both verbs. That
        /// works because context.Request's indexer looks in the query string and the form values
        /// alike.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "DelConsumerMaterial":
                    DelConsumerMaterial(user, context);
                    break;
                // The key is spelled "AddProductsWorkOder", unlike the method name, and clients
                // must send it exactly as written here.
                case "AddProductsWorkOder":
                    AddProductsWorkOrder(user,context);
                    break;
                case "GetProductAndFilterList":
                    // Same handler as the anonymous GetProductAndFilterList route, but here the
                    // signed-in worker is passed on.
                    GetProductAndFilterListByMaterialCode(user,context);
                    break;
                case "GetFilterList":
                    GetFilterList(user, context);
                    break;
                case "GetMaterialType":
                    GetMaterialType(user,context); 
                    break;
                case "GetInstantRebate":
                    GetInstantRebate(user,context);
                    break;
                case "GetMaterialList":
                    GetMaterialList(user, context);
                    break;
                case "GetProductList":
                    GetProductList(user, context);
                    break;
                case "GetPackageBom":
                    GetPackageBom(user, context);
                    break;
                case "GetPackageTempBom":
                    GetPackageTempBom(user, context);
                    break;
                case "GetAllProductList":
                    GetAllProductList(user, context);
                    break;
                case "GetAllProductListWX":
                    GetAllProductListWX(user, context);
                    break;
                case "GetAllMaterialList":
                    GetAllMaterialList(user, context);
                    break;
                case "GetAllMaterialStockList":
                    GetAllMaterialStockList(user, context);
                    break;
                case "GetAllServiceList":
                    GetAllServiceList(user, context);
                    break;
                case "GetApplyList":
                    GetApplyList(user,context);
                    break;
                case "GetMaterialListByWorker":
                    GetMaterialListByWorker(user, context);
                    break;
                case "GetWarehouseStock":
                    GetWarehouseStock(user, context);
                    break;
                case "ApplyWorkProduct":
                    ApplyWorkProduct(user, context);
                    break;
                case "GetMaterialPriceByInstantRebate":
                    GetMaterialPriceByInstantRebate(user, context);
                    break;
                case "GetProductCode":
                    GetProductCode(user, context);
                    break;
                case "GetSecondProductCode":
                    GetSecondProductCode(user, context);
                    break;
                case "GetCodeType":
                    GetCodeType(user, context);
                    break;
                case "GetProductinfo":
                    GetProductinfo(user, context);
                    break;

                default:
                    // Keys not listed fall back to the base secure GET handling.
                    base.HandleSecureHttpGET(apiKey, user, context);
                    break;
            }
        }
        /// <summary>
        /// Routes authenticated POST keys. Most of them write (submit, delete, create);
        /// GetProductinfo and ApplyWorkProduct are reachable by GET as well.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "SubmitMaterial":
                    SubmitMaterial(user, context);
                    break;
                case "SubmitTempMaterial":
                    SubmitTempMaterial(user, context);
                    break;
                case "DelMaterial":
                    DelMaterial(user, context);
                    break;
                case "DelTempMaterial":
                    DelTempMaterial(user, context);
                    break;
                case "DelConsumerMaterial":
                    DelConsumerMaterial(user, context);
                    break;
                case "SubmitConsumerMaterial":
                    SubmitConsumerMaterial(user, context);
                    break;
                case "SubmitService":
                    SubmitService(user, context);
                    break;
                case "DelService":
                    DelService(user, context);
                    break;
                case "CheckStock":
                    CheckStock(user, context);
                    break;
                case "CreatePackage":
                    CreatePackage(user, context);
                    break;
                case "DeleteTempPackage":
                    DeleteTempPackage(user, context);
                    break;
                case "ApplyWorkProduct":
                    ApplyWorkProduct(user, context);
                    break;
                case "AddProduct":
                    AddProduct(user, context);
                    break;
                case "AddProductCode":
                    AddProductCode(user, context);
                    break;
                case "DelProduct":
                    DelProduct(user, context);
                    break;
                case "GetProductinfo":
                    GetProductinfo(user, context);
                    break;
                case "DelWorkProduct":
                    DelWorkProduct(user, context);
                    break;
                default:
                    // Unlisted POST keys go to the base handler.
                    base.HandleSecureHttpPOST(apiKey, user, context);
                    break;


            }
        }

        /// <summary>
        /// Soft-deletes a material by setting its deleted column to 1 instead of removing the row.
        /// A row count of zero or less means no row had that MaterialCode and gives a 406 "product
        /// not found" reply; a count of exactly one gives success.
        /// </summary>
        public void DelProduct(SecureWorker user, HttpContext context)
        {
            string materialCode = context.Request["MaterialCode"];
            int count = new sms_materialService().Update(ParamUpdate.Instance().
               Column("deleted", "1").
               AndWhere("MaterialCode", materialCode));

            if (count <= 0)
            {
                APIUtility.AjaxFail("0", "产品信息不存在", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else if (count == 1)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context  );
            }

        }
        /// <summary>
        /// Returns one material row together with its usage-type names. The sys_code alias b
        /// supplies the text for UsedType, and alias c, joined through b.ParentCode, supplies the
        /// parent category's code and text. Left joins keep the material even when its UsedType has
        /// no code row; in that case the three extra columns come back null.
        /// </summary>
        public void GetProductinfo(SecureWorker user, HttpContext context)
        {
            string materialCode = context.Request["MaterialCode"];
            dynamic model = new sms_materialService().GetDynamic(ParamQuery.Instance()
                .Select("a.*,b.text UsedTypeName,c.code UsedTypeParentCode,c.text UsedTypeParentName")
                .From("sms_material a left join sys_code b on a.UsedType=b.code left join sys_code c on b.ParentCode=c.code")
                .AndWhere("MaterialCode", materialCode), true);
            // The reply's data slot carries the serialized row as a JSON string.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(model), "操作成功！", context);
        }
        /// <summary>
        /// Runs the paged material index query with fixed arguments, a page size of 1 and page 1,
        /// and returns the raw result.
        /// </summary>
        public void test(HttpContext context)
        {
            string workOrderID = "WO-20180814-0018";
            string organizeCode = "990";
            int total = 0;
            if (string.IsNullOrEmpty(organizeCode))
                organizeCode = "619";

            dynamic Products = new sms_materialService().GetAllMaterialForIndexList(workOrderID, organizeCode, "13900000000", "", "", 1, 1, out total);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(Products), "操作成功！", context);

        }

        //删除套餐 产品使用
        public void DelWorkProduct(SecureWorker user, HttpContext context)
        {
            // Removes a product from a work order for the signed-in worker and passes RowID
            // through to the service. A service result of -2 means the product was not found; 1
            // and 0 are both treated as success.
            string workOrderID = context.Request["WorkOrderID"];
            string materialCode = context.Request["MaterialCode"];
            string rowID = context.Request["RowID"];
            sms_materialService bService = new sms_materialService();

            int success = bService.DelWorkProduct(workOrderID, materialCode, user.WorkerCode, rowID);
            if (success == -2)
            {
                APIUtility.AjaxFail("0", "产品信息不存在", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else if (success == 1 || success == 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
        }
        /// <summary>
        /// Builds the lookup lists for a product form. The worker's OrganizeName scopes the brand
        /// list, and elsewhere in this class that same value is matched against OrganizeCode
        /// columns.
        /// </summary>
        public void GetProductCode(SecureWorker user, HttpContext context)
        {
            dynamic workerModel = new sms_workerService().GetModel(ParamQuery.Instance()
                .Select("OrganizeName")
                .AndWhere("WorkerCode", user.WorkerCode), true);

            // Brands come from code type UsedBrand, filtered by the worker's organization.
            dynamic codeList = new sys_codeService().GetCodeTextListByTypeNoCache("UsedBrand", workerModel.OrganizeName);

            // TypeList holds the top-level EquipmentType categories, and TypeList_ holds a second
            // EquipmentType list built by parent. GetSecondProductCode returns the same TypeList_
            // key for a single parent.
            dynamic typeList = new sys_codeService().GetFirstUsedType("EquipmentType"); //所有一级类别
            dynamic typeList_ = new sys_codeService().GetValueTextListByTypeParentNoCache("EquipmentType");
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new Dictionary<string, object>()
            {
                {"BrandList" ,codeList },
                {"TypeList" , typeList },
                {"TypeList_" ,typeList_ }
            }), "操作成功！", context);

        }
        /// <summary>
        /// Returns the second-level EquipmentType entries under ParentCode. A missing ParentCode
        /// becomes an empty string rather than null, and the reply reuses the TypeList_ key that
        /// GetProductCode uses.
        /// </summary>
        public void GetSecondProductCode(SecureWorker user, HttpContext context)
        {
            string parentCode = context.Request["ParentCode"] ?? "";

            dynamic typeList_ = new sys_codeService().GetSecondUsedType("EquipmentType", parentCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new Dictionary<string, object>()
            {
                {"TypeList_" ,typeList_ }
            }), "操作成功！", context);
        }
        /// <summary>
        /// Returns the EquipmentType codes under the given upcode for the worker's organization. An
        /// absent upcode is passed as an empty string, and the reply is the bare list, not wrapped
        /// in a dictionary.
        /// </summary>
        public void GetCodeType(SecureWorker user, HttpContext context)
        {
            string code = context.Request["upcode"] ?? "";
           
            dynamic workerModel = new sms_workerService().GetModel(ParamQuery.Instance()
               .Select("OrganizeName")
               .AndWhere("WorkerCode", user.WorkerCode), true);
            dynamic TypeList = new sys_codeService().GetValueTextListByTypeAndParentCodeInterface("EquipmentType", code, workerModel.OrganizeName);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(
               TypeList
                 ), "操作成功！", context);
        }
        /// <summary>
        /// Adds a brand or a product category to sys_code for the worker's organization and returns
        /// the new code key with the filtered text. With CodeType "UsedBrand" it adds a brand and
        /// also appends it to the organization's ManageBrandName. With "UsedType" it adds a
        /// category, stored under code type EquipmentType below UpCodeType.
        /// </summary>
        public void AddProductCode(SecureWorker user, HttpContext context)
        {
           

            // Both lookups run before any input check. The worker's OrganizeName serves as the
            // OrganizeCode key for sys_organize and for every sys_code filter and insert below.
            dynamic workerModel = new sms_workerService().GetModel(ParamQuery.Instance()
                .Select("OrganizeName")
                .AndWhere("WorkerCode", user.WorkerCode), true);
           // Loaded for its ManageBrandName, which the brand branch extends.
           dynamic simpleModel =  new sys_organizeService().GetModel(ParamQuery.Instance()
                .Select("*")
            .AndWhere("OrganizeCode", workerModel.OrganizeName), true);



            string CodeType = context.Request["CodeType"] ?? "";
            string CodeText = context.Request["CodeText"] ?? "";

            // Blank text is rejected with 406 before anything is written.
            if (string.IsNullOrEmpty(CodeText))
            {
                APIUtility.AjaxFail("0", "请输入添加的类型或品牌", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The filtered text is what gets checked for duplicates, stored and echoed back, so
            // the duplicate test compares filtered values.
            CodeText = ApiUtils.FilterSpecial(CodeText);
            // This parent category is used only by the UsedType branch; when UpCodeType is absent,
            // the fixed code "618" is used.
            string UpCodeType = context.Request["UpCodeType"] ?? "618";
            // The key is taken once, becomes the code of whichever row is inserted, and is
            // returned to the client as Code.
            string key = new sys_codeService().GetNewKey("Code", "maxplus", 1);

            if (CodeType == "UsedBrand")
            {
                // Duplicate check for brands: an existing row with the same Value, CodeType and
                // organization and a non-empty Code blocks the insert with 406.
                dynamic dbUsedBrandModel = new sys_codeService().GetModel(ParamQuery.Instance().
                    Select("*")
                 .AndWhere("Value", CodeText)                  
                 .AndWhere("CodeType", CodeType)
                 .AndWhere("OrganizeCode", workerModel.OrganizeName)
                 , true);
                if(dbUsedBrandModel != null)
                 if (!string.IsNullOrEmpty(dbUsedBrandModel.Code))
                 {
                    APIUtility.AjaxFail("0", "品牌名称已经存在，请确认！", HttpStatusCode.NotAcceptable, context);
                    return;
                 }

                // Seq puts the new brand after the organization's existing brands: with 4
                // UsedBrand rows already there, the new row gets Seq 5.
                int dbCount = new sys_codeService().GetField<int>(ParamQuery.Instance().
                    Select("count(*)")                    
                    .AndWhere("CodeType", CodeType)
                    .AndWhere("OrganizeCode", workerModel.OrganizeName));
                // Brands are stored as top-level rows with an empty ParentCode, with Value and
                // Text both set to the filtered text.
                new sys_codeService().Insert(ParamInsert.Instance()
                    .Column("code", key)
                    .Column("Value", CodeText)
                    .Column("Text", CodeText)
                    .Column("Seq", dbCount + 1)
                    .Column("IsEnable", "1")
                    .Column("ParentCode", "")
                    .Column("CodeType", CodeType)
                    .Column("CreateDate", DateTime.Now)
                    .Column("CreatePerson", user.WorkerCode)
                    .Column("OrganizeCode", workerModel.OrganizeName)
                    );

            // Appends the new brand to the organization's comma-separated ManageBrandName, so
            // "A,B" becomes "A,B,C" when CodeText is "C". A brand rejected as a duplicate above
            // returns first and is not appended again.
            new sys_organizeService().Update(ParamUpdate.Instance()
               .Column("ManageBrandName", simpleModel.ManageBrandName+","+CodeText)
               .AndWhere("OrganizeCode", workerModel.OrganizeName)
               );

            }

            // Categories are checked and stored under code type EquipmentType, not UsedType, so
            // they show up in the EquipmentType lists the lookup endpoints return.
            if (CodeType == "UsedType")
            {
                // Duplicate check for categories matches on Value within EquipmentType for the
                // organization, whatever the parent. The same name therefore can't be added under
                // two different parents.
                dynamic dbUsedTypeModel = new sys_codeService().GetModel(ParamQuery.Instance().
                    Select("*")
                 .AndWhere("Value", CodeText)
                 .AndWhere("CodeType", "EquipmentType")
                 .AndWhere("OrganizeCode", workerModel.OrganizeName)
                 , true);
                if (dbUsedTypeModel != null)
                    if (!string.IsNullOrEmpty(dbUsedTypeModel.Code))
                    {
                        APIUtility.AjaxFail("0", "产品分类已经存在，请确认！", HttpStatusCode.NotAcceptable, context);
                        return;
                    }

                // Seq counts all of the organization's EquipmentType rows across every parent:
                // with 10 existing rows, the new category gets Seq 11.
                int dbCount = new sys_codeService().GetField<int>(ParamQuery.Instance()
                    .Select("count(*)")                    
                    .AndWhere("CodeType", "EquipmentType")
                    .AndWhere("OrganizeCode", workerModel.OrganizeName));
                new sys_codeService().Insert(ParamInsert.Instance()
                    .Column("code", key)
                    .Column("Value", CodeText)
                    .Column("Text", CodeText)
                    .Column("IsEnable", "1")
                    .Column("Seq", dbCount + 1)
                    .Column("ParentCode", UpCodeType)
                    .Column("CodeType", "EquipmentType")
                    .Column("CreateDate", DateTime.Now)
                    .Column("CreatePerson", user.WorkerCode)
                    .Column("OrganizeCode", workerModel.OrganizeName)
                    );
            }

            // The success reply carries the new key and the filtered text, so the client can
            // select the entry it just added.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(new Dictionary<string, string>(){
                {"Code",key},
                {"CodeText",CodeText}
            }), "操作成功！", context);



        }
        /// <summary>
        /// 增加使用产品
        /// </summary>
        /// <returns></returns>
        public void AddProduct(SecureWorker user, HttpContext context)
        {
            // All inputs default to empty strings except ReminderTime, which defaults to "0". Only
            // MaterialName, UsedBrand and EquipmentType are required, and they are checked in that
            // order, so the first missing one sets the message.
            string CompanyCode = context.Request["CompanyCode"] ?? "";
            string MaterialName = context.Request["MaterialName"] ?? "";
            string Model = context.Request["Model"] ?? "";
            string UsedBrand = context.Request["UsedBrand"] ?? "";
            string UsedType = context.Request["UsedType"] ?? "";
            string EquipmentType = context.Request["EquipmentType"] ?? "";
            string Pic = context.Request["Pic"] ?? "";
            string ReminderTime = context.Request["ReminderTime"] ?? "0";
            string MaterialCode = context.Request["MaterialCode"] ?? "";
            if (string.IsNullOrEmpty(MaterialName))
            {
                APIUtility.AjaxFail("0", "产品名称不能为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(UsedBrand))
            {
                APIUtility.AjaxFail("0", "品牌不能为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(EquipmentType))
            {
                APIUtility.AjaxFail("0", "物料类型不能为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // The service receives MaterialCode as given (empty when absent) along with the worker
            // as creator. A positive result is success; zero or a negative result replies "add
            // failed".
            int dbInt = new sms_materialService().AddProduct(MaterialCode,user.WorkerCode, EquipmentType, CompanyCode, MaterialName, Model, UsedBrand, UsedType, Pic, ReminderTime);

            if (dbInt > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "添加失败", HttpStatusCode.NotAcceptable, context);
            }
        }
        //使用产品
        public void ApplyWorkProduct(SecureWorker user, HttpContext context)
        {
            // Attaches a material to a work order for this worker. Service results: -1 means it is
            // already on the order, -2 means the material was not found, and 1 means it was added.
            string workOrderID = context.Request["WorkOrderID"];
            string materialCode = context.Request["MaterialCode"];
            sms_materialService bService = new sms_materialService();

            int success = bService.ApplyWorkProduct(workOrderID, materialCode, user.WorkerCode);
            if (success == -1)
            {
                APIUtility.AjaxFail("0", "产品已经存在，请勿重新添加！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else if (success == -2)
            {
                APIUtility.AjaxFail("0", "产品信息不存在", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else if (success == 1)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context );
            }
        }
        public void GetMaterialList(SecureWorker user, HttpContext context)
        {
            // Pages through the materials of one work order, optionally filtered by key. The work
            // order must exist; otherwise 406 is returned before any material query runs.
            string workOrderID = context.Request["WorkOrderID"];
            string key = context.Request["key"];
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            dynamic dbWorkOrderModel = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance()
                .AndWhere("WorkOrderID", workOrderID), true);
            if (dbWorkOrderModel == null)
            {
                APIUtility.AjaxFail("0", "工单号不正确！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // CheckNum is called up to twice per value. A result of 0 picks the default, so a
            // pageSize that yields 0 gives 10 rows and a pageNum that yields 0 gives page 1; any
            // other result is used as is.
            int iPageSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int iPageNum = CheckNum(pageNum) == 0 ? 1: CheckNum(pageNum);
            dynamic Products = new sms_materialService().GetMaterialPage(workOrderID, key, iPageSize, iPageNum);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(Products), "操作成功！", context);

        }
        //获取所有产品
        public void GetAllProductList(SecureWorker user, HttpContext context)
        {
            // Returns every product for the index screen without paging. The reply wraps the list
            // as data, next to a success flag that is set to false here.
            dynamic data = new sms_materialService().GetAllProductForIndexList();
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"data",data },
                {"success",false }
            };
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(dic), "操作成功！", context);
        }

        public void GetProductAndFilterListByMaterialCode(SecureWorker user, HttpContext context)
        {
            // The EquipmentType parameter is passed as the type argument. user is null when this
            // method is reached through the anonymous GET route.
            string materialCode = context.Request["MaterialCode"];
            string energyType = context.Request["EquipmentType"];
            dynamic data = new sms_materialService().GetProductAndFilterListByMaterialCode(user,materialCode, energyType);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }


        public void GetProductsByModel(SecureWorker user, HttpContext context)
        {
            // Searches products by the keyname parameter alone; it is also reachable anonymously
            // under the GetProducts key.
            string keyName = context.Request["keyname"];
            dynamic data = new sms_materialService().GetProductsByModel(keyName);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        
        //添加套餐
        public void AddProductsWorkOrder(SecureWorker user, HttpContext context)
        {
            // Searches products to add to a work order by keyname and brand, paged with defaults
            // of 10 rows and page 1.
            string keyName = context.Request["keyname"];
            string brand = context.Request["brand"];
            
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            int iPageSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int iPageNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);
            // OrganizeCode stays empty unless the HunHeBuShu site setting is exactly "true". In
            // that case the organization comes from the worker's enabled sys_user row when that
            // row has a non-empty OrganizeCode, and from the SecureWorker otherwise.
            // GetMaterialListByWorker and GetApplyList repeat this rule.
            string OrganizeCode = "";
            // The sys_user lookup uses the worker code as UserCode and only accepts a row with
            // IsEnable 1, so a disabled user row counts as missing.
            dynamic usermodel = new sys_userService().GetModel(ParamQuery.Instance()
                .Select("OrganizeCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);

            SiteSettings sSieet = SettingsManager.GetMasterSettings(false);
            if (usermodel != null&& !string.IsNullOrEmpty(usermodel.OrganizeCode))
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = usermodel.OrganizeCode;
                }
            }
            else 
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = user.OrganizeCode;
                }
            }
            // The resolved OrganizeCode, possibly empty, goes to the service as the last argument.
            dynamic Products = new sms_materialService().AddProductsWorkOder(keyName,brand, iPageSize, iPageNum, OrganizeCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(Products), "操作成功！", context);
        }

        //添加套餐（文章提供）
        public void GetAllProductListWX(SecureWorker user, HttpContext context)
        {
            // Returns the package list for the GoodNo parameter, wrapped as data with a success
            // flag of false, the same shape GetAllProductList uses.
            string GoodNo = context.Request["GoodNo"];

            dynamic data = new sms_materialService().GetPackageList(GoodNo);
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"data",data },
                {"success",false }
            };
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(dic), "操作成功！", context);
        }
        //获取所有物料列表
        public void GetAllMaterialList(SecureWorker user, HttpContext context)
        {
            // Lists a work order's materials in one of two reply shapes, chosen by the CurrentSite
            // setting.
            string workOrderID = context.Request["WorkOrderID"];
            string type = context.Request["Type"]; //点击的tag

            string code = context.Request["Code"] ?? "";//工单绑定的产品MaterialCode值
            string keyWords = context.Request["KeyWords"] ?? "";//搜索框对应的值

            // Defaults are 20 rows and page 1; a request value replaces a default only when
            // CheckNum yields something other than 0.
            int pageSize = 20;
            int pageNum = 1;
            int total = 0;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            // An absent Type falls back to the fixed code "619".
            if (string.IsNullOrEmpty(type)) type = "619";

            Bralera.Core.SiteSettings siteSetting = Bralera.Core.SettingsManager.GetMasterSettings(false);


            // Sites whose CurrentSite equals one of the listed names get the paged query and a
            // reply of {data, total}, where total is filled by the service's out parameter. Every
            // other site falls through to the older query below, whose reply is the bare list.
            // Clients must therefore expect the shape that matches their site.
            if (siteSetting.CurrentSite == "IOTPlatform" || siteSetting.CurrentSite == "IOTPlatform" || siteSetting.CurrentSite == "BeltaRa" ||
             siteSetting.CurrentSite == "PelviRia" || siteSetting.CurrentSite == "DorsaTec" || siteSetting.CurrentSite == "ZenvoLin" || siteSetting.CurrentSite == "TalnoNia"
               || siteSetting.CurrentSite == "SoldeNo" || siteSetting.CurrentSite == "RaldaTia" || siteSetting.CurrentSite == "ZALVOTO" || siteSetting.CurrentSite == "BriviTo"
               || siteSetting.CurrentSite == "PrinoTix" || siteSetting.CurrentSite == "MelvaLor" )
            {
                dynamic data_ = new sms_materialService().GetAllMaterialForIndexList(workOrderID, type, user.WorkerCode, code, keyWords, pageSize, pageNum, out total);
                Dictionary<string, object> dic_ = new Dictionary<string, object>()
                {
                    {"data",data_ },
                    {"total" , total }
                };
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(dic_), "操作成功！", context);
                return;
            }


            // Older path: no paging arguments reach the service and no total is returned.
            dynamic data = new sms_materialService().GetAllMaterialForIndexListOld(workOrderID, type, user.WorkerCode, code, keyWords);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);

        }
        //获取所有物料出入库列表
        public void GetAllMaterialStockList(SecureWorker user, HttpContext context)
        {
            // Pages through the signed-in worker's warehouse stock history, showing the opening
            // and closing quantity around each movement.
            string KeyWords = context.Request["KeyWords"];
            string KeyStartDate = context.Request["KeyStartDate"];
            string KeyEndDate = context.Request["KeyEndDate"];

            int pageSize = 20;
            int pageNum = 1;
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            // Single quotes are doubled because these three values are concatenated into SQL
            // literals below instead of being bound as parameters; for example, ab'c becomes
            // ab''c.
            if (!string.IsNullOrEmpty(KeyWords))
                KeyWords = KeyWords.Replace("'", "''");
            if (!string.IsNullOrEmpty(KeyStartDate))
                KeyStartDate = KeyStartDate.Replace("'", "''");
            if (!string.IsNullOrEmpty(KeyEndDate))
                KeyEndDate = KeyEndDate.Replace("'", "''");

            string orderField = "CreateDate desc";
            // BeginNum is the quantity before each movement. For most rows it is StockNum minus
            // Num, so StockNum 8 and Num 3 give BeginNum 5. A row with StockNum 0 and a positive
            // Num reports BeginNum 0. For type 607 rows, StockNum 0 gives BeginNum equal to minus
            // Num and otherwise StockNum minus Num; their StockNum column comes back as 0, for the
            // loop below to replace.
            ParamQuery Param = ParamQuery.Instance()
              .Select("CONVERT(varchar(100), A.CreateDate, 20) as CreateDate,A.SrcBillNo,A.Num,B.MaterialName,(CASE when A.StockNum=0 and A.Num>0 then (A.StockNum) when A.SrcBillType='607' then (case when A.StockNum=0 then -A.Num else (A.StockNum-A.Num) end) else (A.StockNum-A.Num) end) as BeginNum,B.FactoryCode,(case when A.SrcBillType='607' then (0) else A.StockNum end) as StockNum,B.CompanyCode,A.SrcBillType")
              .From("wsi_warehouseStockHistory A left join sms_material B on B.MaterialCode = A.MaterialCode left join sms_worker C on C.WorkerCode = A.WorkerCode left join sys_organize D on D.OrganizeCode = C.OrganizeName ")
              .AndWhere("A.WorkerCode", user.WorkerCode);

            // Keywords are matched as substrings across material name, factory code, company code,
            // material code and source bill number.
            if (!string.IsNullOrEmpty(KeyWords))
                Param.AndWhere("A.WorkerCode", user.WorkerCode)
                .AndWhere(""," (B.MaterialName like '%" + KeyWords + "%' or B.FactoryCode like '%" + KeyWords + "%' or B.CompanyCode like '%" + KeyWords + "%' or B.MaterialCode like '%" + KeyWords + "%' or A.SrcBillNo like '%" + KeyWords + "%') ",Cp.SQL);
            // The date range applies only when both ends are given. The end is extended to
            // 23:59:59 so the whole end day is included, and both comparisons are strict.
            if (!string.IsNullOrEmpty(KeyStartDate) && !string.IsNullOrEmpty(KeyEndDate))
                Param.AndWhere("", " (A.CreateDate>'" + KeyStartDate + "' and A.CreateDate<'" + KeyEndDate + " 23:59:59') ",Cp.SQL);

            // Rows with zero quantity and rows of source type 974 are left out; the rest are
            // sorted newest first and then paged.
            Param.AndWhere("A.Num", 0,Cp.NotEqual);
            Param.AndWhere("A.SrcBillType", "974", Cp.NotEqual);
            Param.OrderBy(orderField).Paging(pageNum, pageSize);

            // The paging result exposes a rows collection for the loop below, and the whole result
            // object is what gets serialized.
            dynamic data = new wsi_warehouseStockHistoryService().GetDynamicListWithPaging(Param);

            // For 607 rows the SQL returned StockNum 0, so the loop recomputes it as BeginNum plus
            // Num. Example: StockNum 10 and Num -2 give BeginNum 12 in SQL, and the loop sets
            // StockNum back to 10. The arithmetic runs on dynamic values, so it follows the column
            // types the service returns.
            foreach (dynamic Product in data.rows)
            {
                if (Product.SrcBillType == "607") //607销售出库记录不显示库存余量
                {
                    Product.StockNum = Product.BeginNum + Product.Num;
                }
            }

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        //获取仓库编码名称
        public void GetWarehouseStock(SecureWorker user, HttpContext context)
        {
            // Returns the worker's warehouse codes and names, as looked up by the material
            // service.
            dynamic data = new sms_materialService().GetWarehouseStock(user.WorkerCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        //获取所有产品服务列表
        public void GetAllServiceList(SecureWorker user, HttpContext context)
        {
            // Returns all services for the index screen, unpaged.
            dynamic data = new sms_productService().GetAllServiceForIndexList();
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        public void GetProductList(SecureWorker user, HttpContext context)
        {
            // Pages through services by key, with defaults of 10 rows and page 1.
            string key = context.Request["key"];
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            int iPageSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int iPageNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);

            dynamic model = new sms_productService().GetProductPage(key, iPageSize, iPageNum);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(model), "操作成功！", context);

        }


        public void GetPackageBom(SecureWorker user, HttpContext context)
        {
            // Returns the bill of materials of a package on a work order for this worker; both
            // WorkOrderID and MaterialCode are required.
            string workOrderID = context.Request["WorkOrderID"];
            string materialCode = context.Request["MaterialCode"];
            if (string.IsNullOrEmpty(workOrderID) || string.IsNullOrEmpty(materialCode))
            {
                APIUtility.AjaxFail("0", "内容不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            dynamic data = new sms_WorkOrderMaterialsService().GetMaterialBOM(workOrderID, materialCode, user.WorkerCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        public void GetPackageTempBom(SecureWorker user, HttpContext context)
        {
            // Same inputs and checks as GetPackageBom, but reads the temporary package bill of
            // materials.
            string workOrderID = context.Request["WorkOrderID"];
            string materialCode = context.Request["MaterialCode"];
            if (string.IsNullOrEmpty(workOrderID) || string.IsNullOrEmpty(materialCode))
            {
                APIUtility.AjaxFail("0", "内容不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            dynamic data = new sms_WorkOrderMaterialsService().GetPackageTempBom(workOrderID, materialCode, user.WorkerCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }
        //获取物料及时返利政策
        public void GetInstantRebate(SecureWorker user, HttpContext context)
        {
            // Collects the instant-rebate rules that apply to the worker's organization, each with
            // its brand list. The list can be narrowed by the work order's repair type and by a
            // service year.
            List<dynamic> Demolitionlst = new List<dynamic>();
            string type = string.Empty;
            var worderid = context.Request["WorkOrderID"];
            // Without a WorkOrderID, type stays empty and no repair-type filtering happens; a null
            // RepairType on the order has the same effect.
            if (!string.IsNullOrEmpty(worderid))
            {
                var wordermodel = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", worderid),true);
                type = wordermodel.RepairType==null?"": wordermodel.RepairType;
            }
           
            var workermodel = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode),true);
            var Year = context.Request["year"];
            // The raw SQL condition tests whether the worker's organization code starts with the
            // rule's Organize value. For example, a rule with Organize "12" matches worker
            // organization "1203" but not "1302". Only enabled, passed rules are kept, sorted by
            // newest CheckDate first; a given year also narrows by ServiceYear.
            ParamQuery Param = ParamQuery.Instance().Select("RuleNo,ActivityType,FullAmount,AmountReduced,DiscountRate,RuleName")
                .AndWhere("", "'" + workermodel.OrganizeName + "' like Organize+'%'",Cp.SQL)
                .AndWhere("IsEnable", "1")
                .AndWhere("IsPass", "passed");
            if (!string.IsNullOrEmpty(Year))
                Param.AndWhere("ServiceYear", Year);
            Param.OrderBy("CheckDate desc");
            var list = new psi_demolitionRulesService().GetDynamicList(Param);

            if (list.Count > 0)
            {
                foreach (var item in list)
                {
                    // Each rule triggers one or three extra queries, so the reply time grows with
                    // the number of matching rules.
                    string no= Convert.ToString(item.RuleNo);

                    var brandlst = new List<string>();

                    // BrandList is attached to every rule and is an empty list when the rule has
                    // no brand rows.
                    var brandmaplst = new Psi_DemolitionRulesBrandMapService().GetDynamicList(ParamQuery.Instance().Select("Brand").AndWhere("RuleNo", no));
                    if (brandmaplst.Count > 0)
                        brandlst = brandmaplst.Select(o => (string)o.Brand).ToList();
                    item.BrandList = brandlst;
                    // With a repair type, a rule that lists no repair types applies to all of them
                    // and is kept. A rule that lists some is kept only if one of them equals the
                    // order's type. Example: a rule mapped to types X and Y is kept for an order
                    // of type X and dropped for type Z.
                    if (!string.IsNullOrEmpty(type))
                    {
                        // lst shows whether the rule restricts repair types at all.
                        List<dynamic> lst = new Psi_DemolitionRulesRepairTypeMapService().GetDynamicList(ParamQuery.Instance().Select("RepairType")
                            .AndWhere("RuleNo", no));

                        // dbFlag is the map row for this exact rule and repair type; a non-null
                        // RepairType on it counts as a match.
                        var dbFlag = new Psi_DemolitionRulesRepairTypeMapService().GetDynamic(ParamQuery.Instance().Select("*")
                            .AndWhere("RuleNo", no)
                            .AndWhere("RepairType", type),true);

                        if (lst.Count > 0)
                        {
                            if (dbFlag != null && dbFlag.RepairType != null)
                            {
                                Demolitionlst.Add(item);
                            }
                        }
                        else
                        {
                            Demolitionlst.Add(item);
                        }
                    }
                    else
                    {
                        Demolitionlst.Add(item);
                    }


                }
            }
            // The reply is the filtered list, which may be empty.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(Demolitionlst), "操作成功！", context);
        }

        //产品过滤
        public void GetFilterList(SecureWorker user, HttpContext context)
        {
            // Filters a work order's materials by brand, name, BOM flag and stock flag.
            // CurrentPage defaults to 1 and PerPage to 20 when CheckNum yields 0.
            string workOrderID = context.Request["WorkOrderID"];
            string type = context.Request["Type"];
            string brand = context.Request["UsedBrand"];
            string name = context.Request["Name"];
            string isBom = context.Request["IsBom"];
            string isStock = context.Request["IsStock"];
            string ProductsRowID = context.Request["ProductsRowID"];
            int CurrentPage = CheckNum(context.Request["CurrentPage"]) == 0 ? 1 : CheckNum(context.Request["CurrentPage"]);
            int PerPage = CheckNum(context.Request["PerPage"]) == 0 ? 20 : CheckNum(context.Request["PerPage"]);
            dynamic data = new sms_materialService().GetFilterList(user.WorkerCode, workOrderID, ProductsRowID, brand, name, isBom, isStock, CurrentPage, PerPage);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }

        //获取材料类型
        public void GetMaterialType(SecureWorker user, HttpContext context)
        {
            // Builds the brand and usage-type lists for the worker's organization, plus the
            // package texts offered for the brand of the work order's product.
            sys_codeService codeService = new sys_codeService();
            var workOrderId = context.Request["WorkOrderID"];
            var brand = "";
            // The brand is the UsedBrand of the material whose code equals the work order's
            // ProductNo; without a WorkOrderID it stays empty.
            if(!string.IsNullOrEmpty(workOrderId))
                brand = new sms_WorkOrderService().GetField<string>(ParamQuery.Instance().Select("UsedBrand").From("sms_WorkOrder A inner join sms_Material B on A.ProductNo=B.MaterialCode").AndWhere("A.WorkOrderID", workOrderId));
            dynamic brandList = codeService.GetInterfaceValueTextListByType("UsedBrand",user.OrganizeCode).ToList();
            dynamic energyList = codeService.GetInterfaceValueTextListByType("UsedType",user.OrganizeCode).ToList();
            var Packages = new List<dynamic>();
            var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode),true);
            // The work order's ReceivePoint serves as the organization code for the package
            // lookup.
            var orgcode = new sms_WorkOrderService().GetField<string>(ParamQuery.Instance().Select("ReceivePoint").AndWhere("WorkOrderID", workOrderId));
            // Packages are loaded only when both the receive point and the brand are known;
            // otherwise the Packages key holds an empty list.
            if (!string.IsNullOrEmpty(orgcode) && !string.IsNullOrEmpty(brand))
            {
                // Package texts come from the organization's packages that include the brand. They
                // are sorted by ServiceYear ascending and their columns are renamed to Year,
                // Description and Text.
                Packages = new sms_TempPackageTextService().GetDynamicList(ParamQuery.Instance().Select("ServiceYear as Year,ServiceYearDescription as Description,Text")
                    .From("sms_TempPackageText A inner join sms_TempPackageTextBrand B on A.BillNo=B.BillNo").AndWhere("B.UsedBrand", brand).AndWhere("OrganizeCode", orgcode).OrderBy("ServiceYear asc"));
            }
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                  {"BrandList",brandList },
                  {"TypeList" , energyList },
                 {"Packages" ,Packages }
            };
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(dic), "操作成功！", context);
        }
        //获取能源类型
        public void GetEquipmentType(HttpContext context)
        {
            // Returns only top-level EquipmentType codes: the raw SQL condition keeps rows whose
            // ParentCode is null or empty, and the columns are renamed to value and text.
            var list = new sys_codeService().GetDynamicList(ParamQuery.Instance()
                .Select("code as value,text")
                .AndWhere("CodeType", "EquipmentType").AndWhere("ParentCode", "isnull(ParentCode,'')=''", Cp.SQL));
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }
        //角色对能源类型的
        public void GetMaterialListByWorker(SecureWorker user, HttpContext context)
        {
            // Pages through materials by worker, equipment type, key and brand, with defaults of
            // 20 rows and page 1, using the same organization rule as AddProductsWorkOrder.
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            string key = context.Request["key"];
            string type = context.Request["EquipmentType"]; //能源类型
            string UsedBrand = context.Request["UsedBrand"];
            int iPageSize = CheckNum(pageSize) == 0 ? 20 : CheckNum(pageSize);
            int iPageNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);
            string OrganizeCode = "";
            dynamic usermodel = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("OrganizeCode")
               .AndWhere("UserCode", user.WorkerCode)
               .AndWhere("IsEnable", 1), true);

            SiteSettings sSieet = SettingsManager.GetMasterSettings(false);
            if (usermodel != null && !string.IsNullOrEmpty(usermodel.OrganizeCode))
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = usermodel.OrganizeCode;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = user.OrganizeCode;
                }
            }
            // This query goes to the sales-out service, not the material service that GetApplyList
            // uses.
            dynamic data = new wsi_salesOutService().GetMaterialListByWorker(user.WorkerCode, type, key, UsedBrand,iPageSize, iPageNum, OrganizeCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);

        }

        public void GetApplyList(SecureWorker user, HttpContext context)
        {
            // Uses the same organization rule and the same 20-row, page-1 defaults as
            // GetMaterialListByWorker, with UsedType and isBom as extra filters for the material
            // service.
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            string key = context.Request["key"];
            string type = context.Request["EquipmentType"]; //能源类型
            string UsedBrand = context.Request["UsedBrand"];
            string UsedType = context.Request["UsedType"];
            string isBom = context.Request["isBom"];
            string OrganizeCode = "";
            dynamic usermodel = new sys_userService().GetModel(ParamQuery.Instance()
              .Select("OrganizeCode")
              .AndWhere("UserCode", user.WorkerCode)
              .AndWhere("IsEnable", 1), true);

            SiteSettings sSieet = SettingsManager.GetMasterSettings(false);
            if (usermodel != null && !string.IsNullOrEmpty(usermodel.OrganizeCode))
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = usermodel.OrganizeCode;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sSieet.HunHeBuShu) && sSieet.HunHeBuShu == "true")
                {
                    OrganizeCode = user.OrganizeCode;
                }
            }
            int iPageSize = CheckNum(pageSize) == 0 ? 20 : CheckNum(pageSize);
            int iPageNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);
            dynamic data = new sms_materialService().GetMaterialList(user.WorkerCode, type, key, UsedBrand, UsedType, isBom, iPageSize, iPageNum, OrganizeCode);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(data), "操作成功！", context);
        }

        public void SubmitMaterial(SecureWorker user, HttpContext context)
        {
            // Submits a work order's final material list. The order must be assigned to the
            // signed-in worker, and its Status decides what happens next.
            var workOrderID = context.Request["WorkOrderID"];
            string material = context.Request["material"];

            var worderModel = new sms_WorkOrderService().GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderID).AndWhere("WorkerID", user.WorkerCode),true);
            if (worderModel == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常，请重试或联系管理员！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Only status "613" accepts materials. Status "616" gets a reply that the order is
            // already finished, and any other status gets a reply that the data can't be submitted
            // again.
            switch (worderModel.Status)
            {
                case "613":
                    if (string.IsNullOrEmpty(material))
                    {
                        APIUtility.AjaxFail("0", "材料信息不可为空", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                    // The material parameter must be a JSON array; any other JSON value fails the
                    // cast with InvalidCastException. The service returns an empty string on
                    // success and an error message otherwise, which becomes the 406 text.
                    var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);
                    var msg = new sms_WorkOrderMaterialsService().SubmitMaterial(workOrderID, materialArray, user.WorkerCode);
                    if (string.IsNullOrEmpty(msg))
                    {
                        APIUtility.AjaxSuccess("0", "操作成功！", context);
                        return;
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                    }
                    break;
                case "616":
                    APIUtility.AjaxFail("0", "当前工单已完成,请返回首页操作其他工单！", HttpStatusCode.NotAcceptable, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "工单状态异常,不可重复提交数据！", HttpStatusCode.NotAcceptable, context);
                    break;
            }
        }
        public void SubmitTempMaterial(SecureWorker user, HttpContext context)
        {
            // Saves materials to the temporary table. Both the work order ID and a JSON array of
            // materials are required, and a positive insert count means success.
            var workOrderID = context.Request["WorkOrderID"];
            string material = context.Request["material"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(material))
            {
                APIUtility.AjaxFail("0", "材料信息不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Same JSON-array requirement as SubmitMaterial: a value that isn't an array fails the
            // cast.
            var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);

            int iResult = new sms_WorkOrderMaterialsService().InsertMaterialTemp(workOrderID, materialArray, user.WorkerCode);
            if (iResult > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "添加失败", HttpStatusCode.NotAcceptable, context);
            }

        }
        //删除低使用表材料
        public void DeleteTempPackage(SecureWorker user, HttpContext context)
        {
            // Deletes a package's goods from the worker's work order by material code. No input
            // check runs here, and a positive count means success.
            string workOrderID = context.Request["WorkOrderID"];
            string materialCode = context.Request["MaterialCode"];
            int iResult = new sms_WorkerPackageGoodsService().DeletePackage(materialCode, workOrderID, user.WorkerCode);
            if (iResult > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            }
        }
        public void SubmitConsumerMaterial(SecureWorker user, HttpContext context)
        {
            // Records materials used without an order number against a work order. IsPointStock is
            // parsed with Convert.ToBoolean, which accepts only "true" or "false" in any letter
            // case and throws FormatException for other text; an absent value means false.
            string workOrderID = context.Request["WorkOrderID"];
            string material = context.Request["PackageMaterial"];
            string isPointStock = context.Request["IsPointStock"];
            bool IsPointStock = !string.IsNullOrEmpty(isPointStock) ? Convert.ToBoolean(isPointStock) : false;
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(material))
            {
                APIUtility.AjaxFail("0", "材料信息不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);
            // Service results: a positive value is success, 0 a system error, -1 part not found,
            // -2 part in a wrong status, and -3 part past its usage period.
            int iResult = new sms_consumerProductService().InsertConsumerMaterial(workOrderID, materialArray, IsPointStock);
            if (iResult > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (iResult == 0)
            {
                APIUtility.AjaxFail("0", "系统错误", HttpStatusCode.NotAcceptable, context);
            }
            else if (iResult == -1)
            {
                APIUtility.AjaxFail("0", "配件信息不存在", HttpStatusCode.NotAcceptable, context);
            }
            else if (iResult == -2)
            {
                APIUtility.AjaxFail("0", "配件状态异常", HttpStatusCode.NotAcceptable, context);
            }
            else if (iResult == -3)
            {
                APIUtility.AjaxFail("0", "配件使用已超期", HttpStatusCode.NotAcceptable, context);
            }
        }
        public void DelMaterial(SecureWorker user, HttpContext context)
        {
            // Removes a package's materials from a work order, identified by PackageID and RowId,
            // on behalf of this worker.
            string WorkOrderID = context.Request["WorkOrderID"];
            string packageCode = context.Request["PackageID"];
            string rowId = context.Request["RowId"];

            // A work order whose sales order is already paid can't have materials removed, and
            // this check runs before the required-field checks.
            var IsSattlement = new psi_salesOrderService().GetPayStatus(WorkOrderID);
            if (IsSattlement)
            {
                APIUtility.AjaxFail("0", "工单已支付,无法修改用料！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(packageCode))
            {
                APIUtility.AjaxFail("0", "套餐编码不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // A failure here replies with code "-1" instead of "0", which lets clients tell a
            // failed delete from a rejected request.
            var objectBool = new sms_WorkOrderMaterialsService().DelMaterial(WorkOrderID, packageCode, rowId, user.WorkerCode);
            if (objectBool == true)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("-1", "删除失败", HttpStatusCode.NotAcceptable, context);
            }

        }
        //删除临时表材料
        public void DelTempMaterial(SecureWorker user, HttpContext context)
        {
            // Deletes one temporary material row by its numeric ID. A CheckNum result of 0 is
            // rejected, so an ID that yields 0 never reaches the service.
            var id = context.Request["ID"];
            int iId = CheckNum(id);
            if (iId == 0)
            {
                APIUtility.AjaxFail("0", "标识错误", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var objectBool = new sms_WorkOrderMaterialsService().DelTempMaterial(iId);
            if (objectBool == true)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("-1", "删除失败", HttpStatusCode.NotAcceptable, context);
            }
        }
        //删除无单号用料
        public void DelConsumerMaterial(SecureWorker user, HttpContext context)
        {
            // ID and Num are optional and default to 0, but when present they go through
            // Convert.ToInt32, so a non-numeric value throws FormatException. WorkOrderID and
            // BillNo are required.
            string workOrderID = context.Request["WorkOrderID"];
            string billNo = context.Request["BillNo"];
            string rowID = context.Request["RowID"];
            int iid = 0;
            if (!string.IsNullOrEmpty(context.Request["ID"]))
                iid = Convert.ToInt32(context.Request["ID"]);
            int iNum = 0;
            if (!string.IsNullOrEmpty(context.Request["Num"]))
                iNum = Convert.ToInt32(context.Request["Num"]);
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "WorkOrderID不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(billNo))
            {
                APIUtility.AjaxFail("0", "套餐编码不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // The removal is carried out by the service's UpdateConsumerMaterial with all six
            // values, and any positive result counts as success.
            var objectBool = new sms_consumerProductService().UpdateConsumerMaterial(iid, iNum, rowID, billNo, workOrderID, user.WorkerCode);
            if (objectBool > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("-1", "删除失败", HttpStatusCode.NotAcceptable, context);
            }
        }
        //检查无单号产品库存
        public void CheckStock(SecureWorker user, HttpContext context)
        {
            // Checks the worker's stock against a JSON array of materials; the service returns the
            // items that fall short.
            var material = context.Request["material"];

            // The material value must be a JSON array, the same as in SubmitMaterial, or the cast
            // fails.
            var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);
            var lowStock = new sms_WorkerPackageGoodsService().CheckPackageStock(user.WorkerCode, materialArray);

            if (lowStock.Count == 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                // On a shortage, the serialized list goes into AjaxFail's code slot, so clients
                // read the short items from the code field of the 406 reply.
                APIUtility.AjaxFail(JsonConvert.SerializeObject(lowStock), "操作失败", HttpStatusCode.NotAcceptable, context);
            }

        }
        //创建套餐
        public void CreatePackage(SecureWorker user, HttpContext context)
        {
            // Creates a package on a work order from a JSON array of materials. baonei defaults to
            // "0" when absent and is passed as the extend argument; RuleNo is passed as the type
            // argument.
            string material = context.Request["material"];
            string year = context.Request["year"];
            string workOrderID = context.Request["WorkOrderID"];
            string isPointStock = context.Request["IsPointStock"];
            string extend = context.Request["baonei"];
            var type =  context.Request["RuleNo"];



            if (string.IsNullOrEmpty(extend))
                extend = "0";
            // Convert.ToInt32 returns 0 for a missing year and throws FormatException for
            // non-numeric text.
            int iYear = Convert.ToInt32(year);
            var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);
            var salesIds = new sms_WorkerPackageGoodsService().CreatePackage(user.WorkerCode, user.WorkerName, workOrderID, iYear, materialArray, extend, isPointStock, type);
            
            // success is true only when IsPointStock is exactly "1"; data carries whatever the
            // service returns as salesIds.
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"data",salesIds },
                {"success",isPointStock == "1"?true:false }
             };
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(dic), "操作成功！", context);
        }
        //提交服务
        public void SubmitService(SecureWorker user, HttpContext context)
        {
            // Submits a work order's services. A missing service list becomes "[]", so an empty
            // array reaches the service instead of null, and an empty returned message means
            // success.
            string workOrderID = context.Request["WorkOrderID"];
            string service = context.Request["service"];
            if (string.IsNullOrEmpty(service))
                service = "[]";
            var serviceArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(service);
            var msg = new sms_WorkOrderProductService().SubmitService(workOrderID, serviceArray, user.WorkerCode);
            if (string.IsNullOrEmpty(msg))
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
                return;
            }
            else
            {
                APIUtility.AjaxFail("0", msg, HttpStatusCode.NotAcceptable, context);
                return;
            }
        }

        //物料 及时返利 获取价格 
        public void GetMaterialPriceByInstantRebate(SecureWorker user,HttpContext context)
        {
            // Prices materials under the instant rebate for a work order and a year. Material,
            // year and work order ID are all required, and year must be numeric or Convert.ToInt32
            // throws.
            string material = context.Request["material"];
            var year = context.Request["year"];
            var workorderID = context.Request["workorderID"];
            if (string.IsNullOrEmpty(material))
            {
                APIUtility.AjaxFail("0", "物料信息不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(year))
            {
                APIUtility.AjaxFail("0", "年限不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            if (string.IsNullOrEmpty(workorderID))
            {
                APIUtility.AjaxFail("0", "工单编号不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }

            var iYear = Convert.ToInt32(year);
            var materialArray = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(material);
            // The reply is the service's price list, serialized as the data string.
            var list = new sms_WorkerPackageGoodsService().GetMaterialPriceByInstantRebate(workorderID, iYear, materialArray);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }


        //删除服务
        public void DelService(SecureWorker user, HttpContext context)
        {
            // Removes one service from a work order. Both IDs are required, and a false result
            // replies with code "-1".
            string workOrderID = context.Request["WorkOrderID"];
            string productCode = context.Request["ProductCode"];
            if (string.IsNullOrEmpty(workOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (string.IsNullOrEmpty(productCode))
            {
                APIUtility.AjaxFail("0", "服务信息不可为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var objectBool = new sms_WorkOrderProductService().DelService(workOrderID, productCode);
            if (objectBool == true)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("-1", "删除失败", HttpStatusCode.NotAcceptable, context);
            }
        }

        /// <summary>
        /// Returns false; under the IHttpHandler contract, that tells ASP.NET not to reuse one
        /// instance for later requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
