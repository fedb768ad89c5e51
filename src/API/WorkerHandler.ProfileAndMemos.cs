/*
 * Handles three worker self-service requests: updating the profile with responsible areas and
 * service types, updating bank and ID payment details, and reading memos as one record or as a
 * page. Each method reads form fields from the request and keys every write on the signed-in
 * user's WorkerCode rather than on a posted value. Every method answers through
 * APIUtility.AjaxSuccess or AjaxFail. EditWorkerInfo chains the most steps: it rebuilds
 * sms_WorkerArea rows from the posted area paths and collects the distinct province, city and
 * district codes. It then updates sms_worker and, for a station leader, reuses those codes to
 * rewrite sys_userProvinceMap and the organize record. The memo readers first load the worker's
 * enabled sys_user row and hand it to sms_WorkerMemoService.
 */
using Bralera.Models;
using Bralera.Utils;
using Bralera.Utils.CommonModel;
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 编辑员工信息
        /// </summary>
        /// <param name="context"></param>
        public void EditWorkerInfo(SecureWorker user, HttpContext context)
        {
            // workarea is a comma-separated list of slash-separated names with the province first,
            // for example "P/C/D,P/C/E".
            string workarea = context.Request["workarea"];
            string workercode = user.WorkerCode;
            string Name = context.Request["Name"];
            string WorkerShopType = context.Request["WorkerShopType"];

            string IsDistribute = context.Request["IsDistribute"]; //负责人是否分配工单
            // WorkAreaList collects each distinct code found while parsing workarea. It stays
            // empty when no area is posted, and it is the later source of the leader's
            // sys_userProvinceMap rows and ManageAreaName.
            List<AddressModel> WorkAreaList = new List<AddressModel>();
            dynamic oAddress = null;

            //判断是否设置了负责的区域，如果设置了就存放在sms_workerarea表里面
            if (!string.IsNullOrEmpty(workarea) && !string.IsNullOrEmpty(workercode))
            {
                // All earlier area rows of the worker are removed before any insert, so the posted
                // list replaces the stored set rather than adding to it. This happens before the
                // shop-type and service-type checks below, so a request that fails those checks
                // still leaves the new area rows in place.
                new sms_WorkerAreaService().Delete(ParamDelete.Instance().AndWhere("workerCode", workercode));//删除之前所有的维护关系
                string[] workareaArr = workarea.Split(',');
                for (int i = 0; i < workareaArr.Length; i++)
                {
                    string province = "";
                    string provinceName = "";
                    string city = "";
                    string cityName = "";
                    string district = "";
                    string districtName = "";
                    string zone = "";
                    string zoneName = "";

                    // Missing levels stay empty. "P/C" gives two parts, so districtName and
                    // zoneName remain "", and a path with no '/' fills only provinceName.
                    string[] parts = workareaArr[i].Trim().Split('/');
                    provinceName = parts[0];
                    if (parts.Length > 1) { cityName = parts[1]; }
                    if (parts.Length > 2) { districtName = parts[2]; }
                    if (parts.Length > 3) { zoneName = parts[3]; }

                    Dictionary<string, string> dicTemp = new Dictionary<string, string>();
                    dicTemp.Add("province", provinceName);
                    dicTemp.Add("city", cityName);
                    dicTemp.Add("district", districtName);
                    dicTemp.Add("Zone", zoneName);
                    // GetAddressOnline resolves the names to codes. When it returns null, the code
                    // variables keep "" and the row below is still stored with names only.
                    oAddress = new sys_addressCodeService().GetAddressOnline(null, dicTemp);
                    if (oAddress != null)
                    {
                        province = oAddress.Province.ToString();
                        city = oAddress.City.ToString();
                        district = oAddress.Town.ToString();
                        zone = oAddress.Zone != null ? oAddress.Zone.ToString() : "";
                    }

                    AddressModel myModel = new AddressModel
                    {
                        AddressName = provinceName,
                        AddressCode = province
                    };
                    // Entries are de-duplicated by code, not by name. For "P/C/D,P/C/E" the list
                    // ends as P, C, D, E, because the second path adds only E. All unresolved or
                    // absent levels share the code "", so only the first of them is kept.
                    if (!WorkAreaList.Exists(t => t.AddressCode == myModel.AddressCode))
                    {
                        WorkAreaList.Add(myModel);
                    }
                    myModel = new AddressModel
                    {
                        AddressName = cityName,
                        AddressCode = city
                    };
                    if (!WorkAreaList.Exists(t => t.AddressCode == myModel.AddressCode))
                    {
                        WorkAreaList.Add(myModel);
                    }
                    myModel = new AddressModel
                    {
                        AddressName = districtName,
                        AddressCode = district
                    };
                    if (!WorkAreaList.Exists(t => t.AddressCode == myModel.AddressCode))
                    {
                        WorkAreaList.Add(myModel);
                    }

                    // One sms_WorkerArea row is written per path, with a fresh 32-character hex
                    // Rowid from Guid format "N".
                    new sms_WorkerAreaService().Insert(ParamInsert.Instance()
                        .Column("Rowid", Guid.NewGuid().ToString("N"))
                        .Column("Province", province)
                        .Column("ProvinceName", provinceName)
                        .Column("WorkerCode", workercode)
                        .Column("City", city)
                        .Column("CityName", cityName)
                        .Column("Town", district)
                        .Column("TownName", districtName)
                        );
                }
            }
            // A validation failure answers NotAcceptable with code "0" and ends the request before
            // sms_worker is touched.
            if (string.IsNullOrEmpty(WorkerShopType))
            {
                //判断如果没有选择，则提示用户选择！
                APIUtility.AjaxFail("0", "请选择身份类型", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string IndustryParentType = context.Request["IndustryParentType"];
            if (string.IsNullOrEmpty(IndustryParentType))
            {
                //判断如果没有选择，则提示用户选择！
                APIUtility.AjaxFail("0", "请选择服务类型", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string IndustryParentTypeName = "";
            if (!string.IsNullOrEmpty(IndustryParentType))
            {
                //先获取业主账号，把服务类型同步
                new sys_userService().SaveServiceCategoryMap(user.OrganizeCode, IndustryParentType);

                // Each code is looked up in sys_code for its text, one query per code. For "a,b"
                // the name becomes text(a) + "," + text(b) once the trailing comma is trimmed.
                string[] IndustryParentTypeCodes = IndustryParentType.Split(',');
                foreach (string itemIndustryParentTypeCode in IndustryParentTypeCodes)
                {
                    IndustryParentTypeName += new sys_codeService().GetField<string>(ParamQuery.Instance().Select("text").AndWhere("code", itemIndustryParentTypeCode)) + ",";
                }
                IndustryParentTypeName = IndustryParentTypeName.TrimEnd(',');
            }
            string Remark = context.Request["Remark"];
            string TuiMobile = context.Request["TuiMobile"]; //推荐人手机号码

            // Name, Remark and TuiMobile are written as received, without checks of their own.
            int num = new sms_workerService().Update(ParamUpdate.Instance()
                .Column("WorkerName", Name)
                .Column("WorkerShopType", WorkerShopType)
                .Column("IndustryParentType", IndustryParentType)
                .Column("IndustryParentTypeName", IndustryParentTypeName)
                .Column("Remark", Remark)
                .Column("TuiMobile", TuiMobile)
                .AndWhere("workercode", workercode)

                );

            // The worker is reread after the update so that IsStationLeader and OrganizeName come
            // from the stored row. The leader branch also needs a non-empty WorkerName and a
            // posted workarea.
            sms_worker worker = new sms_workerService().GetModel(ParamQuery.Instance()
                  .AndWhere("WorkerCode", workercode), true);
            //判断 是否是负责人,并且变更区域,修改服务范围
            if (worker != null && !string.IsNullOrEmpty(worker.WorkerName) && worker.IsStationLeader.GetValueOrDefault(false) && !string.IsNullOrEmpty(workarea))
            {
                //1.先删除之前关系
                new sys_userProvinceMapService().Delete(ParamDelete.Instance()
                   .AndWhere("UserCode", worker.OrganizeName)
                   );

                // Names of every distinct code are joined with commas into ManageAreaName, for
                // example "P,C,D,E" after the trim.
                string manageAreaNames = "";
                //2.增加新关系
                foreach (var item in WorkAreaList)
                {
                    // Each map row pairs the worker's OrganizeName with one code from
                    // WorkAreaList, whether that code is a province, city or district, so the map
                    // holds all three levels.
                    new sys_userProvinceMapService().Insert(ParamInsert.Instance()
                        .Column("UserCode", worker.OrganizeName)
                        .Column("ProvinceID", item.AddressCode)
                        );
                    manageAreaNames += item.AddressName + ",";
                }

                //3.修改sys_organize 是否可分配工单,服务范围
                new sys_organizeService().Update(ParamUpdate.Instance()
                     .Column("IsDistribute", IsDistribute == "true" ? 1 : 0)
                     .Column("ManageAreaName", manageAreaNames.TrimEnd(','))
                     .AndWhere("OrganizeCode", worker.OrganizeName)
                     );
            }

            // Success is sent whether or not the update matched a row.
            APIUtility.AjaxSuccess("1", "更新成功", context);
        }
        /// <summary>
        /// 编辑支付信息
        /// </summary>
        /// <param name="context"></param>
        public void EditPayInfo(SecureWorker user, System.Web.HttpContext context)
        {
            // The required fields are checked in order, and the first empty one fails the request
            // with NotAcceptable. Nothing is written until all eight have passed; Remark is
            // optional.
            string workercode = user.WorkerCode;
            string BankAccount = context.Request["BankAccount"];
            if (string.IsNullOrEmpty(BankAccount))
            {
                APIUtility.AjaxFail("0", "请输入开户名", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string OpeningBank = context.Request["OpeningBank"];
            if (string.IsNullOrEmpty(OpeningBank))
            {
                APIUtility.AjaxFail("0", "请输入开户行", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string BankNo = context.Request["BankNo"];
            if (string.IsNullOrEmpty(BankNo))
            {
                APIUtility.AjaxFail("0", "请输入卡号", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string BankNoPic1 = context.Request["BankNoPic1"];
            if (string.IsNullOrEmpty(BankNoPic1))
            {
                APIUtility.AjaxFail("0", "请上传银行正面照片", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string BankNoPic2 = context.Request["BankNoPic2"];
            if (string.IsNullOrEmpty(BankNoPic2))
            {
                APIUtility.AjaxFail("0", "请上传银行反面照片", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string IDCardNumber = context.Request["IDCardNumber"];
            if (string.IsNullOrEmpty(IDCardNumber))
            {
                APIUtility.AjaxFail("0", "请输入身份证号码", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string IDCardPic1 = context.Request["IDCardPic1"];
            if (string.IsNullOrEmpty(IDCardPic1))
            {
                APIUtility.AjaxFail("0", "请选择身份证号码正面照片", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string IDCardPic2 = context.Request["IDCardPic2"];
            if (string.IsNullOrEmpty(IDCardPic2))
            {
                APIUtility.AjaxFail("0", "请选择身份证号码反面照片", HttpStatusCode.NotAcceptable, context);
                return;
            }

            string Remark = context.Request["Remark"];


            // Each picture pair is stored in a single column as "front,back", so readers split on
            // the comma to get the two images.
            int num = new sms_workerService().Update(ParamUpdate.Instance()
                .Column("BankAccount", BankAccount)
                .Column("OpeningBank", OpeningBank)
                .Column("BankNo", BankNo)
                .Column("BankNoPic", BankNoPic1 + "," + BankNoPic2)
                .Column("IDCardNumber", IDCardNumber)
                .Column("IDCardPic", IDCardPic1 + "," + IDCardPic2)
                .Column("Remark", Remark)
                .AndWhere("workercode", workercode)

                );
            APIUtility.AjaxSuccess("1", "更新成功", context);
        }

        /// <summary>
        /// 获取备忘录详情
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkerMemoDetail(SecureWorker user, HttpContext context)
        {
            string memoid = context.Request["MemoID"];
            // Only an enabled sys_user row whose UserCode equals the worker code is loaded. Its
            // OrganizeCode, IsSelfView and UserCode go to GetMemo together with the memo id.
            var account = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            var dicMemo = new sms_WorkerMemoService().GetMemo(memoid, user.WorkerCode, account);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dicMemo), "操作成功", context);
        }

        /// <summary>
        /// 获取备忘录列表数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkerMemoList(SecureWorker user, HttpContext context)
        {
            // This is the same account lookup as the detail view. Its OrganizeCode is passed on as
            // the provinceIDs argument.
            var wokerOrg = new sys_userService().GetModel(ParamQuery.Instance()
                .Select($"OrganizeCode,IsSelfView,UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1),
                true)
                ;
            string provinceIDs = wokerOrg.OrganizeCode;
            int pageSize = 10;
            int pageNum = 1;
            int RecordCount = 0;
            int PagerCount = 0;
            int TotalNum = 0;
            string keywords = context.Request["keywords"];
            string Status = context.Request["Status"];
            // A CheckNum result of 0 falls back to the defaults, page size 10 and page 1. CheckNum
            // is called twice per field.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? 10 : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? 1 : CheckNum(context.Request["pageNum"]);
            // RecordCount, PagerCount and TotalNum are filled through ref parameters by the
            // service call.
            var lists = new sms_WorkerMemoService().GetWorkerMemoList(user.WorkerCode, "", keywords, provinceIDs, pageNum, pageSize, wokerOrg, ref RecordCount, ref PagerCount, ref TotalNum, Status);

            // PagerCount is sent under the name TotalCount, while TotalNum keeps its own name.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                List = lists,
                RecordCount = RecordCount,
                TotalCount = PagerCount,
                TotalNum
            }), "操作成功", context);
        }
    }
}
