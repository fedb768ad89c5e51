/*
 * Serves customer records over HTTP. It creates and edits customers together with their address
 * and installed devices, soft-deletes customers and devices, looks customers up by phone, lists an
 * agent's customers with follow-up date filters, and lists devices due for maintenance. Requests
 * enter through the four Handle overrides, which switch on the API key and pass the request
 * context to one action method; the secure routes also pass the worker. Each action reads its
 * inputs from context.Request, builds queries with the ParamQuery, ParamUpdate and ParamInsert
 * builders, runs them through per-table services, and replies through APIUtility. The
 * customer-info and agent lists show a device only while its DeviceStatus is 0, and
 * DelConsumerProduct changes that status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Routes customer API keys to action methods. It holds no fields, so each call works only from
    /// the request and the worker passed in.
    /// </summary>
    public class ConsumerHandler : BaseHandler
    {
        /// <summary>
        /// Non-secure GET route, which receives no SecureWorker. Only GetConsumerInfoByMobile is
        /// handled here; any other key is passed to BaseHandler's implementation.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetConsumerInfoByMobile":
                    GetConsumerInfoByMobile(context);
                    break;
                default:
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }

        /// <summary>
        /// This class handles no non-secure POST key, so every such request goes to the base
        /// implementation.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            base.HandleHttpPOST(apiKey, context);
        }

        /// <summary>
        /// Secure GET dispatch. Unlike the non-secure routes, an unknown key does not fall through
        /// to the base class; it is answered here with a failure and HTTP 501.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetAgentConsumer":
                    GetAgentConsumer(user, context);
                    break;
                case "GetConsumerinfo":
                    GetConsumerinfo(user, context);
                    break;
                case "GetConsumerMaintain":
                    GetConsumerMaintain(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// Secure POST dispatch for the write operations. Unknown keys get the same 501 failure as
        /// the secure GET path.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "DelConsumer":
                    DelConsumer(user, context);
                    break;
                case "DelConsumerProduct":
                    DelConsumerProduct(user, context);
                    break;
                case "AddEditConsumer":
                    AddEditConsumer(user, context);
                    break;
                case "MaintainResult":
                    MaintainResult(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// Doubles every single quote before the value is placed between quotes inside a hand-built
        /// SQL fragment. For example, O'Neil becomes O''Neil. A null input is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Pages the maintenance-log view for the caller's organization, with the soonest
        /// NextMaintainTime first. For each row it attaches the device's materials, the device
        /// filter data and the latest review entry.
        /// </summary>
        public void GetConsumerMaintain(SecureWorker user,HttpContext context)
        {
            
            // Rows are limited to the worker's organization code by an exact match on
            // OperateOrgnaize, together with the fixed ReviewStatus code below.
            var organizecode = user.OrganizeCode;

            // Collects one anonymous object per page row. It is serialized even when empty, so a
            // page with no rows returns an empty JSON list.
            var dList = new List<Object>();
            var pageSize = 10;
            var pageNum = 1;
            // A CheckNum result of 0 means "use the default", so a missing or zero pageSize keeps
            // 10 and a missing or zero pageNum keeps 1. For example, pageSize=25 yields 25.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
            string sortWord = context.Request["sortWord"];

            string datestr = context.Request["datestr"];

            ParamQuery paramsql = ParamQuery.Instance();
           // nullif(...,'') turns empty strings into NULL before the cast. An empty reviewdate,
           // PushTime or NextPushTime therefore comes back as null instead of breaking the
           // datetime conversion. RemainDay counts the days from today to NextMaintainTime: 3 when
           // it is due in three days, negative once overdue.
           paramsql.Select("a.InstallAddr, a.PreparationTime,a.RefuseCount,a.RecoveryTime,a.ConsumerID,a.MaintainRemark,a.PlanID,a.Mobile,a.Tel,a.Tags,cast(nullif(reviewdate,'') as datetime) as  reviewdate ,a.reviewperson,a.ReviewResultName,a.content,WorkerName,a.ID,a.ReviewStatus,a.OperateDate,a.OperateOrgnaize,a.NextMaintainTime,DeviceNo,a.Name,DATEDIFF(DAY,GETDATE(),NextMaintainTime) as RemainDay,cast(nullif(PushTime,'') as datetime) as  PushTime ,PushNumber,cast(nullif(NextPushTime,'') as datetime) as  NextPushTime,SmsSendDate,SmsSendNumber,a.Type,FixReturnDate,a.UserAttribute")
                    .From("View_MaintainLog_DeviceRecord_Consumer  a  left join sys_code code on code.code=a.UserAttribute ")
                    .AndWhere("a.ReviewStatus", "621")
                    .AndWhere("a.OperateOrgnaize", organizecode);

                // The search word is matched as a substring against ConsumerID, InstallAddr, Name,
                // Mobile and Tel, joined with OR. The same escaped word fills every {0} slot.
                if (!string.IsNullOrEmpty(sortWord))
                {
                    paramsql.AndWhere("", string.Format("(a.ConsumerID like '%{0}%' or a.InstallAddr like '%{0}%' or a.Name like '%{0}%' or a.Mobile like '%{0}%' or a.Tel like '%{0}%' )", EscapeSql(sortWord)), Cp.SQL);
                }

                // The order is set before Paging so that each page is a slice of the ascending
                // NextMaintainTime order.
                paramsql = paramsql.OrderBy("  NextMaintainTime asc ").Paging(pageNum, pageSize);

            // The paged result is read dynamically through its total and rows members.
            dynamic dynamicObj = new View_MaintainLog_ConsumerService().GetDynamicListWithPaging(paramsql);


            // Rows are walked only when total is positive. Otherwise the reply carries the empty
            // dList.
            if (dynamicObj.total > 0)
                foreach (dynamic id in dynamicObj.rows)
                {
                    string ConsumerId = id.ConsumerID;

                        string DeviceNo = id.DeviceNo;
                        
                    // The device's materials come from its device record joined to the material
                    // table. ProductPic is selected as an empty string so the loop below can fill
                    // it.
                    var lstMaterial = new sms_DeviceRecordService().GetDynamicList(
                    ParamQuery.Instance().Select("   a.ProductCode,a.Brand,a.Model,'' as ProductPic,a.Category ,deviceno ")
                        .From(" sms_DeviceRecord a left join sms_material b on a.ProductCode=b.MaterialCode  ")
                        .AndWhere("a.deviceno", DeviceNo)
                        );
                    
                        foreach (var item in lstMaterial)
                        {
                            // Each material is looked up again to replace the stored brand and
                            // category codes with their sys_code texts and to build the picture
                            // address.
                            dynamic product = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("pic,b.text as UsedTypeName,c.text as UsedBrandName")
                                .From("[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code")
                                .AndWhere("MaterialCode", item.ProductCode));
                            if (product != null)
                            {
                                // The picture address is the configured ProductImg prefix plus the
                                // stored path with every "Upload" removed. For example,
                                // "Upload/a.png" becomes prefix + "/a.png". Brand and Category are
                                // overwritten whenever the product is found, even if the joined
                                // texts are null.
                                if (!string.IsNullOrEmpty(product.pic))
                                item.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + product.pic.Replace("Upload", "");
                                item.Brand = product.UsedBrandName;
                                item.Category= product.UsedTypeName;
                            }
                        }

                        // Extra per-device data from the device-record service, returned to the
                        // client as DeviceNum.
                        var DeviceNoList = new sms_DeviceRecordService().GetDeviceFilterMantaince(DeviceNo);

                        // "top 1" with CreateDate descending keeps only the device's most recent
                        // review log. MaintainStatus is translated to ReviewResultName through
                        // sys_code.
                        var lastResult = new sms_ReviewLogService().GetDynamicList(
                            ParamQuery.Instance().Select(" top 1 a.ReviewData,a.Remark,a.ReviewData,a.WakeUpDate,c.Text as ReviewResultName ")
                                .From(" sms_ReviewLog a left join sys_code b on a.ReviewResult=b.code left join sys_code  c on a.MaintainStatus=c.code  ")
                                .AndWhere("a.DeviceNo", DeviceNo)
                                .OrderBy(" a.CreateDate desc ")
                                );

                        // Each entry pairs the view row (title) with its materials (children), its
                        // latest review (result) and the filter data (DeviceNum).
                        dList.Add(new { title = id, children = lstMaterial, result = lastResult, DeviceNum= DeviceNoList });
                }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dList), "操作成功", context);
        }

        /// <summary>
        /// Records the outcome of a maintenance review for a device. The work is done by
        /// PendingLogAudit, which receives the worker's name as the reviewer; its int result is
        /// returned as JSON.
        /// </summary>
        public void MaintainResult(SecureWorker user,HttpContext context)
        {
            string deviceno = context.Request["deviceno"];
            string remark = context.Request["remark"];
            string status = context.Request["status"];

            int result = new sms_MaintainPlanService().PendingLogAudit(deviceno,remark,status, user.WorkerName);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// Creates a customer, or edits one when ConsumerID is supplied. It then updates an
        /// existing address if one is given and attaches new device records for a comma-separated
        /// list of material codes. A ConsumerAddressID of "0" marks "no existing address".
        /// </summary>
        public void AddEditConsumer(SecureWorker user, HttpContext context)
        {
            string ConsumerID = context.Request["ConsumerID"]??"";
            
            string ConsumerAddressID = context.Request["ConsumerAddressID"];
            
            string WorkArea = context.Request["WorkArea"];

            string Organize = user.WorkerCode;
            string Name = context.Request["Name"];

            string Remark = context.Request["Remark"];
            string Address = context.Request["Address"];
            string Mobile = context.Request["Mobile"];
            string Tel = context.Request["Tel"];
            

            // A missing FixReturnDate defaults to "0". An empty string is also turned into "0"
            // further down.
            string FixReturnDate = context.Request["FixReturnDate"]??"0";

            string productcode = context.Request["productcode"];
            
            // A blank ConsumerAddressID becomes "0". A non-numeric one fails the request before
            // anything is written, and the parsed number itself is not used.
            if (!string.IsNullOrEmpty(ConsumerAddressID))
            {
                int ConsumerAddressIDInt = 0;
                if (!int.TryParse(ConsumerAddressID,out ConsumerAddressIDInt)) {
                    APIUtility.AjaxFail("0", "客户地址信息有误", HttpStatusCode.NotImplemented, context);
                    return;
                }

            }
            else {
                ConsumerAddressID = "0";
            }

            // FixReturnDate is checked the same way: "" becomes "0", and "abc" fails with the
            // maintenance-days message. The value is stored as the validated string.
            if (!string.IsNullOrEmpty(FixReturnDate))
            {
                int FixReturnDateInt = 0;
                if (!int.TryParse(FixReturnDate, out FixReturnDateInt))
                {
                    APIUtility.AjaxFail("0", "保养天数有误", HttpStatusCode.NotImplemented, context);
                    return;
                }

            }
            else
            {
                FixReturnDate = "0";
            }

            dynamic AddOutPutModel = null;

            Dictionary<string, string> dicworker = new Dictionary<string, string>();
            string Province = "", ProvinceName = "", City = "", CityName = "", Town = "", TownName = "", Zone = "", ZoneName = "";
            // WorkArea is required: Trim is called on it directly. It is split on '/', and up to
            // four parts fill the province, city, district and zone names in order. For example,
            // "P/C/T" gives ProvinceName P, CityName C, TownName T and an empty ZoneName.
            string[] WorkAreaArr = WorkArea.Trim().Split('/');
            ProvinceName = WorkAreaArr[0];
            if (WorkAreaArr.Length > 1)
                CityName = WorkAreaArr[1];
            if (WorkAreaArr.Length > 2)
                TownName = WorkAreaArr[2];
            if (WorkAreaArr.Length > 3)
                ZoneName = WorkAreaArr[3];

            dicworker.Add("province",ProvinceName);
            dicworker.Add("city",CityName);
            dicworker.Add("district",TownName);
            dicworker.Add("Zone",ZoneName);
            // The names are resolved to region codes by GetAddressOnline. When it returns null,
            // the code variables stay empty while the names are still written.
            AddOutPutModel = new sys_addressCodeService().GetAddressOnline(null,dicworker);

            if (AddOutPutModel != null)
            {
                Province = AddOutPutModel.Province.ToString();
                City = AddOutPutModel.City.ToString();
                Town = AddOutPutModel.Town.ToString();
                // Zone can be absent in the lookup result, so it alone is null-checked before
                // ToString.
                Zone = AddOutPutModel.Zone == null ? "" : AddOutPutModel.Zone.ToString();

            }

            // An existing address is updated only for a non-zero ID. DetailAddress is the plain
            // concatenation of the three names and the street address with no separators, for
            // example "P"+"C"+"T"+"No. 5".
            if (ConsumerAddressID!="0")
            {

                new sms_ConsumerAddressService().Update(
                ParamUpdate.Instance()
                .Column("Province", Province)
                .Column("ProvinceName", ProvinceName)
                .Column("City", City)
                .Column("CityName", CityName)
                .Column("Town", Town)
                .Column("TownName", TownName)
                .Column("Address", Address)
                .Column("DetailAddress", ProvinceName+CityName+TownName+Address)
                .AndWhere("ID", ConsumerAddressID)
                );
            }



            // Editing touches only the customer's own columns. The WHERE clause also requires the
            // stored Organize to satisfy the StartWith comparison against the caller's
            // OrganizeCode, so a ConsumerID outside that scope updates nothing.
            if (!string.IsNullOrEmpty(ConsumerID))
            {
                new sms_ConsumerService().Update(
                ParamUpdate.Instance()
                .Column("Name", Name)
                .Column("Remark", Remark)
                .Column("Mobile", Mobile)
                .Column("Tel", Tel)
                .Column("UpdatePerson", user.WorkerCode)
                .Column("UpdateDate", DateTime.Now)
                .Column("FixReturnDate", FixReturnDate)
                .AndWhere("ConsumerID", ConsumerID)
                .AndWhere("Organize", user.OrganizeCode, Cp.StartWith)
                );
            }
            else
            {
                // The new ConsumerID is generated before the insert because both the customer row
                // and its first address row need it.
                ConsumerID = new sms_ConsumerService().StoreKeyWithType(null, "KH", "yymmdd",5, "sms_Consumer", "ConsumerID");
            new sms_ConsumerService().Insert(
            ParamInsert.Instance()
            .Column("Name", Name)
            .Column("Remark", Remark)
            .Column("Mobile", Mobile)
            .Column("Tel", Tel)
            .Column("CreatePerson", user.WorkerCode)
            .Column("CreateDate", DateTime.Now)
            .Column("ConsumerID", ConsumerID)
            .Column("Deleted", "0")
            .Column("FixReturnDate", FixReturnDate)
            .Column("Organize", user.OrganizeCode)
            .Column("DoPerson", user.WorkerCode)
            );

            // The new address's ID replaces ConsumerAddressID, so devices added below attach to
            // this address. On the edit path without an address ID, devices are stored with "0".
            ConsumerAddressID = new sms_ConsumerAddressService().InsertReturnID(
                Province,
                ProvinceName,
                City,
                CityName,
                Town,
                TownName,
                ConsumerID,
                Address,
                ProvinceName + CityName + TownName + Address
                ).ToString();
            
            }

            if (!string.IsNullOrEmpty(productcode)) {

                // Each code is looked up in sms_material. A DeviceNo is generated for every code,
                // but a device row is inserted only when the material exists. The row copies the
                // material's category and brand codes and gets DeviceStatus 0, so the lists that
                // filter on status 0 show it.
                string[] productcodearr = productcode.Split(',');
                for (int i = 0; i < productcodearr.Length; i++) {

                    var material = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("*")
                                       .AndWhere("MaterialCode", productcodearr[i]),true);

                    string DeviceNo = new sms_ConsumerService().StoreKeyWithType(null, "DN", "yymmdd", 5, "sms_DeviceRecord", "DeviceNo");

                    if (material != null)
                    {
                        new sms_DeviceRecordService().Insert(ParamInsert.Instance()
                                           .Column("DeviceNo", DeviceNo)
                                           .Column("ConsumerID", ConsumerID)
                                           .Column("ProductCode", productcodearr[i])
                                           .Column("MaintainPerson", user.WorkerCode)
                                           .Column("Category", material.UsedType)
                                           .Column("Brand", material.UsedBrand)
                                           .Column("ConsumerAddressId", ConsumerAddressID)
                                           .Column("DeviceStatus", 0)
                                           .Column("CreateDate", DateTime.Now)
                                           .Column("CreatePerson", user.WorkerCode)
                                           .Column("UpdatePerson", user.WorkerCode)
                                           .Column("UpdateDate", DateTime.Now)
                                           .Column("InstallPerson", user.WorkerCode)
                                           .Column("InstallDate", DateTime.Now)
                                           .Column("Organize", user.OrganizeCode)
                                           .Column("LastRepairTime", DateTime.Now)
                                          .Column("DeviceType", "Household"));//家用设备
                    }
                }
            }

            // On success the reply is the constant "1"; it does not carry the ConsumerID.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject("1"), "操作成功", context);

        }

        /// <summary>
        /// Soft delete: Deleted is set to "1" and the row stays in place, so the lookups that
        /// filter on deleted = 0 skip it afterwards. The Organize StartWith condition limits the
        /// update to the caller's scope. The int returned by Update is sent back.
        /// </summary>
        public void DelConsumer(SecureWorker user, HttpContext context)
        {
            string ConsumerID = context.Request["ConsumerID"];
            int result = new sms_ConsumerService().Update(ParamUpdate.Instance()
                .Column("Deleted", "1")
                .Column("UpdatePerson", user.WorkerCode)
                .Column("UpdateDate", DateTime.Now)
                .AndWhere("ConsumerID", ConsumerID)
                .AndWhere("Organize", user.OrganizeCode, Cp.StartWith)
                );

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);

        }

        /// <summary>
        /// Marks a device as deleted by setting DeviceStatus to "1" and its status name.
        /// GetConsumerinfo and GetAgentConsumer list only status 0, so the device drops out of
        /// both.
        /// </summary>
        public void DelConsumerProduct(SecureWorker user, HttpContext context)
        {
            string deviceno = context.Request["deviceno"];
            int result = new sms_DeviceRecordService().Update(ParamUpdate.Instance()
                .Column("DeviceStatusName", "删除")
                .Column("DeviceStatus", "1")
                .Column("UpdatePerson", user.WorkerCode)
                .Column("UpdateDate", DateTime.Now)
                .AndWhere("deviceno", deviceno)
                );

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);

        }

        /// <summary>
        /// Returns one customer joined to the address with the given ID, plus that address's
        /// devices with DeviceStatus 0. The devices' category and brand are shown as sys_code text.
        /// </summary>
        public void GetConsumerinfo(SecureWorker user,HttpContext context)
        {
            string ConsumerAddressID= context.Request["ConsumerAddressID"];
            // The filter is on b.ID, so the address row decides which customer comes back.
            dynamic ConsumerObj = new sms_ConsumerService().GetDynamic( ParamQuery.Instance()
                .Select(" a.FixReturnDate,a.ConsumerID,a.Name,a.Mobile,a.Tel,a.Remark,b.[Province],b.ProvinceName,b.City,b.CityName,b.Town,b.TownName,b.Zone,b.ZoneName,b.Community,b.CommunityName,b.DetailAddress,b.Address ")
                .From(" sms_Consumer a left join sms_ConsumerAddress b on a.ConsumerID=b.ConsumerID ")
                .AndWhere("b.ID", ConsumerAddressID), true);
            dynamic ProductList = new sms_DeviceRecordService().GetDynamicList(ParamQuery.Instance()
                .Select("b.text as Category,c.text as Brand,Model,ProductCode,a.DeviceNo")
                .From(" sms_DeviceRecord a left join sys_code b on a.Category=b.Code  left join sys_code c on a.Brand=c.Code ")
                .AndWhere("DeviceStatus", 0)
                .AndWhere("ConsumerAddressID", ConsumerAddressID));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { Consumer = ConsumerObj, ProductList= ProductList }), "操作成功", context);

        }

        /// <summary>
        /// Reached through the non-secure GET route, so there is no worker. The organization comes
        /// from the organizecode parameter, which is matched against OrganizeID and then replaced
        /// by that row's OrganizeCode for the customer filter.
        /// </summary>
        public void GetConsumerInfoByMobile(HttpContext context)
        {
             HttpRequest Request = context.Request;
            string mobile = Request["mobile"];
            string OrganizeCode = Request["organizecode"];

            string Organize = "";
            // An empty mobile fails with HTTP 406 before any query runs. An unknown organization
            // fails the same way after its lookup.
            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("-1", "查询关键字不能为空!", HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                dynamic organize = new sys_organizeService().GetDynamic(ParamQuery.Instance().AndWhere("OrganizeID", OrganizeCode), true);
                if (organize == null)
                {
                    APIUtility.AjaxFail("-1", "机构信息有误!", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                Organize = organize.OrganizeCode;

                // value is the ConsumerID, and text is the name, the mobile in parentheses, then
                // the address. For example, name A, mobile 123 and address X give "A(123)X". Both
                // the customer and the address must be undeleted. The phone string is matched as a
                // substring of mobile, tel, phone or spare mobile.
                ParamQuery p1 = ParamQuery.Instance().Select(
                        " a.ConsumerID as value " +
                        " ,a.Name+'('+a.Mobile+')'+b.address as text" +
                        " ,b.id as ConsumerAddressID,b.Province,b.ProvinceName,b.City,b.CityName,b.Town,b.TownName "
                      )
                    .From(" sms_Consumer a left join  sms_ConsumerAddress b on a.consumerid=b.consumerid ")
                    .AndWhere("b.deleted", 0)
                    .AndWhere("a.Organize", Organize)
                    .AndWhere("a.deleted", 0)
                    .AndWhere("", string.Format("(a.mobile like '%{0}%' or a.tel like '%{0}%' or a.phone like '%{0}%' or a.SpareMobile like '%{0}%')", EscapeSql(mobile)), Cp.SQL)
                    ;

                dynamic dList = new sms_ConsumerService().GetDynamicList(p1);

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dList), "操作成功！", context);
            }
        }

        /// <summary>
        /// 代理商的客户
        /// </summary>
        public void GetAgentConsumer(SecureWorker user, HttpContext context)
        {
            // Builds the agent's customer list. A data query and a count query receive the same
            // filters; the count supplies total, and each row of the page gets its active devices
            // and its follow-up records.
            var dList = new List<Object>();
            // users is filled from the worker, so the check below depends on whether the worker
            // has an OrganizeCode.
            Bralera.Models.sys_user users = new Bralera.Models.sys_user();
            users.OrganizeCode = user.OrganizeCode;
            users.UserCode = user.WorkerCode;

            var sms_worker = new sms_workerService().GetModel(ParamQuery.Instance().Select("*")
                        .AndWhere("WorkerCode", user.WorkerCode),true);

            // The sys_user row must be enabled. Its IsSelfView flag decides below whether a user
            // outside the "02"/"03" types sees only customers assigned to them.
            var sys_user = new sys_userService()
                .GetModel(ParamQuery.Instance()
                .Select("OrganizeCode,IsSelfView,UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);

            if (users != null && !String.IsNullOrEmpty(users.OrganizeCode))
            {
               
                // Same paging defaults as GetConsumerMaintain: a CheckNum result of 0 keeps 10 and
                // 1.
                var pageSize = 10;
                var pageNum = 1;
                pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
                pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
                // sortWord, ConsumerType and InterestedDegree are quote-doubled here because they
                // are later pasted into LIKE fragments. An absent value becomes "" and adds no
                // filter.
                var sortWord = String.IsNullOrEmpty(context.Request["sortWord"]) ? "" : EscapeSql(context.Request["sortWord"]);

                var type = String.IsNullOrEmpty(context.Request["ConsumerType"]) ? "" : EscapeSql(context.Request["ConsumerType"]);
                var InterestedDegree = String.IsNullOrEmpty(context.Request["InterestedDegree"]) ? "" : EscapeSql(context.Request["InterestedDegree"]);
                // TaskInfo is only compared with "0", "1" and "2" below. Any other value adds no
                // date filter.
                var TaskInfo = string.IsNullOrEmpty(context.Request["TaskInfo"]) ? "" : context.Request["TaskInfo"];
                // dynamicObj selects the page rows and param counts them. Every filter that
                // follows is added to both, so total describes the same rows the paging walks.
                ParamQuery dynamicObj = ParamQuery.Instance().Select("b.CommunityName,b.Building,b.Unit,b.Layer,b.Room,a.Type,a.CreateDate, a.ConsumerID,a.Name,a.Mobile,a.Tel,b.DetailAddress as Address, isnull(b.Address,'') as DetailAddress,b.ID,b.ProvinceName,b.CityName,b.TownName,b.ZoneName,a.InterestedDegree,a.InterestedCategoriesCode,a.InterestedCategoriesText,a.Designer")
                        .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID ")
                        .AndWhere("a.Deleted","0");
                var param = ParamQuery.Instance().Select(" count(*)")
                       .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID ")
                       .AndWhere("a.Deleted", "0");
                // The organization's NetPointType picks the visibility rule. If either the
                // organization or the enabled user row is missing, the else branch limits results
                // to customers whose DoPerson equals the bare UserCode.
                dynamic organize = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("NetPointType").AndWhere("",("OrganizeCode='" + EscapeSql(users.OrganizeCode) + "'"), Cp.SQL),true);
                if (organize != null && sys_user != null && !string.IsNullOrEmpty(sys_user.UserCode))
                {
                    //服务网点权限、服务网点型号品牌限制
                    string NetPointType = organize.NetPointType;
                    // Types "02" and "03" see every customer whose Organize starts with their own
                    // code: their organization and any code that extends it as a prefix.
                    if (NetPointType == "02" || NetPointType == "03")
                    {
                        dynamicObj.AndWhere("a.Organize", " a.Organize like '" + EscapeSql(users.OrganizeCode) + "%'", Cp.SQL);
                        param.AndWhere("a.Organize", " a.Organize like '" + EscapeSql(users.OrganizeCode) + "%'", Cp.SQL);
                    }
                    else
                    {
                        // Otherwise, IsSelfView users match DoPerson against "0|" plus their code,
                        // and all other users match Organize exactly.
                        if (sys_user.IsSelfView == true)
                        {
                            dynamicObj.AndWhere("a.DoPerson", "0|"+users.UserCode);
                            param.AndWhere("a.DoPerson","0|" +users.UserCode);
                        }
                        else
                        {
                            dynamicObj.AndWhere("a.Organize", users.OrganizeCode);
                            param.AndWhere("a.Organize", users.OrganizeCode);
                        }
                    }
                }
                else
                {
                    dynamicObj.AndWhere("a.DoPerson", users.UserCode);
                    param.AndWhere("a.DoPerson", users.UserCode);
                }

                // One search word is matched as a substring of seven columns joined with OR. The
                // first two columns are concatenated and the rest are interpolated, which produces
                // the same pattern.
                if (!(String.IsNullOrEmpty(sortWord)))
                {
                    dynamicObj.AndWhere("", "(a.ConsumerID like '%" + sortWord+ "%' or b.DetailAddress like '%" + sortWord +"%' "
                    + $"or a.Name like '%{sortWord}%' or a.Mobile like '%{sortWord}%' or a.Tel like '%{sortWord}%' or a.Phone like '%{sortWord}%' or a.SpareMobile like '%{sortWord}%' )", Cp.SQL);

                    param.AndWhere("", "(a.ConsumerID like '%" + sortWord + "%' or b.DetailAddress like '%" + sortWord + "%' "
                    + $"or a.Name like '%{sortWord}%' or a.Mobile like '%{sortWord}%' or a.Tel like '%{sortWord}%' or a.Phone like '%{sortWord}%' or a.SpareMobile like '%{sortWord}%' )", Cp.SQL);
                }
                // ConsumerType and InterestedDegree are substring matches, so "1" also matches
                // "12".
                if (!string.IsNullOrEmpty(type))
                {
                    dynamicObj.AndWhere("", string.Format("a.Type like '%{0}%'", type), Cp.SQL);
                    param.AndWhere("", string.Format("a.Type like '%{0}%'", type), Cp.SQL);
                }

                if (!string.IsNullOrEmpty(InterestedDegree))
                {
                    dynamicObj.AndWhere("", string.Format("a.InterestedDegree like '%{0}%'", InterestedDegree), Cp.SQL);
                    param.AndWhere("", string.Format("a.InterestedDegree like '%{0}%'", InterestedDegree), Cp.SQL);
                }

                // The date windows apply to the follow-up table: a customer qualifies when any
                // gc_InterestedFollow row has a NextFollowDate inside the window. The dates are
                // formatted into the SQL with the current culture's default DateTime string.
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    DateTime datetime = System.DateTime.Now;
                    // Today: after midnight today and before midnight tomorrow, with both bounds
                    // strict.
                    if (TaskInfo == "0")//今日待办
                    {
                        DateTime NowDate = datetime.Date;
                        DateTime TomorrowDate = datetime.Date.AddDays(1);
                        dynamicObj.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate > '{0}' and NextFollowDate < '{1}')", NowDate, TomorrowDate), Cp.SQL);
                        param.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate > '{0}' and NextFollowDate < '{1}')", NowDate, TomorrowDate), Cp.SQL);
                    }

                    // The week runs from Monday to Sunday. DayOfWeek is 0 for Sunday. WeekNow maps
                    // Sunday to 6 and other days to day-1, giving the days back to Monday.
                    // WeekNow2 maps Sunday to 7, giving the days forward to Sunday. On a Wednesday
                    // (3) that is back 2 and forward 4; on a Sunday, back 6 and forward 0. The
                    // yyyy-MM-dd round trip drops the time, and the upper bound is the day after
                    // Sunday.
                    if (TaskInfo == "1")//本周待办
                    {
                        int WeekNow = Convert.ToInt32(datetime.DayOfWeek);
                        WeekNow = (WeekNow == 0 ? 6 : WeekNow - 1);
                        int monday = -1 * WeekNow;
                        string MondaySd = datetime.AddDays(monday).ToString("yyyy-MM-dd");
                        DateTime MondayS = Convert.ToDateTime(MondaySd);

                        int WeekNow2 = Convert.ToInt32(datetime.DayOfWeek);
                        WeekNow2 = (WeekNow2 == 0 ? 7 : WeekNow2);
                        int sunday = 7 - WeekNow2;
                        string MondayFd = datetime.AddDays(sunday).ToString("yyyy-MM-dd");
                        DateTime MondayF = Convert.ToDateTime(MondayFd);
                        dynamicObj.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate >= '{0}' and NextFollowDate < '{1}')", MondayS, MondayF.AddDays(1)), Cp.SQL);
                        param.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate >= '{0}' and NextFollowDate < '{1}')", MondayS, MondayF.AddDays(1)), Cp.SQL);
                    }

                    if (TaskInfo == "2")//本月待办
                    {
                        // Month: on the 17th, AddDays(1-17) steps back 16 days to the 1st. Adding
                        // a month and subtracting a day gives the last day, and adding that day
                        // back gives the 1st of the next month as the exclusive upper bound.
                        DateTime NetMMonth = datetime.Date.AddDays(1 - datetime.Day);
                        DateTime NetMMonth2 = datetime.Date.AddDays(1 - datetime.Day);
                        NetMMonth2 = NetMMonth2.AddMonths(1);
                        DateTime NetMMonth3 = NetMMonth2.AddDays(-1);
                        dynamicObj.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate >= '{0}' and NextFollowDate < '{1}')", NetMMonth, NetMMonth3.AddDays(1)), Cp.SQL);
                        param.AndWhere("", string.Format(" a.[ConsumerID] in (SELECT [ConsumerID] FROM [gc_InterestedFollow] where NextFollowDate >= '{0}' and NextFollowDate < '{1}')", NetMMonth, NetMMonth3.AddDays(1)), Cp.SQL);
                    }
                }

                // total comes from the count query, not from the paged call, which is why the two
                // builders must stay in step.
                int total = new sms_ConsumerService().GetField<int>(param);

                // Sorted newest first before paging.
                dynamicObj = dynamicObj.OrderBy(" a.CreateDate desc ").Paging(pageNum, pageSize);

                dynamic wanderCus = new sms_ConsumerService().GetDynamicListWithPaging(dynamicObj);
                if (wanderCus.total > 0)
                    foreach (dynamic id in wanderCus.rows)
                    {
                        // The active devices (DeviceStatus "0") of this row's address. A row
                        // without an address passes "0" as the ID.
                        var DeviceNo = new sms_DeviceRecordService().GetDynamicList(
                        ParamQuery.Instance().Select(" ProductCode,Brand,Model,'' as ProductPic,Category ")
                            .From(" sms_DeviceRecord ")
                            .AndWhere("DeviceStatus", "0")
                            .AndWhere("ConsumerAddressId", id.ID == null ? "0" : id.ID)
                            );

                        foreach (dynamic item in DeviceNo)
                        {
                            // Same enrichment as in GetConsumerMaintain: the code texts replace
                            // Brand and Category, and ProductPic gets the configured prefix with
                            // "Upload" removed.
                            dynamic product = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("pic,b.text as UsedTypeName,c.text as UsedBrandName")
                                .From("[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code")
                                .AndWhere("MaterialCode", item.ProductCode));
                            if (product != null)
                            {
                                if (!string.IsNullOrEmpty(product.pic))
                                    item.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + product.pic.Replace("Upload", "");
                                item.Brand = product.UsedBrandName;
                                item.Category = product.UsedTypeName;
                            }
                        }

                        string Name = id.Name;
                        // NameFirstSpell is filled with the name unchanged.
                        id.NameFirstSpell = Name;

                        string ConsumerIdStr = Convert.ToString(id.ConsumerID);
                        // All of the customer's follow-up records are attached without a date
                        // filter, whatever TaskInfo selected.
                        var arrfollow = new gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance()
                            .Select("*")
                            .From(" gc_InterestedFollow ")
                            .AndWhere("ConsumerID", ConsumerIdStr));
                        // Each entry holds the title row, its devices and its follow-ups. The
                        // reply wraps the list with the total from the count query.
                        dList.Add(new { title = id, children = DeviceNo, arrfollow= arrfollow });
                    }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { rows = dList, total = total }), "操作成功", context);

            }
        }

        /// <summary>
        /// Always false, so no instance of this handler is marked as reusable across requests.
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
