/*
 * Completes the second step of a worker's registration from an HTTP request. It validates the
 * identity type and area and resolves the area ID path to names through the address service. It
 * then creates a station record keyed by a fixed prefix plus the worker code, and adds a login
 * user, a role link, a user-to-station link and a worker-to-station link. Finally it updates the
 * existing worker row with the submitted profile and reports success. The station insert must
 * succeed before anything else is written.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 工人注册第二步
        /// </summary>
        /// <param name="context"></param>
        public void WorkerStepTwo(HttpContext context)
        {
            // WorkerCode is reused as the user code, the user ID, the mobile number, the station's
            // manager phone and the suffix of the station's organize code.
            string WorkerCode = context.Request["workercode"];//没办法，之前的程序传参数是用的UserID
            string WorkerName = context.Request["Name"];
            string WorkerShopType = context.Request["WorkerShopType"];//身份类型
            // A missing or empty identity type fails with NotAcceptable before any lookup or write
            // happens.
            if (string.IsNullOrEmpty(WorkerShopType))
            {
                APIUtility.AjaxFail("0", "请选择身份类型", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Absent optional fields become empty strings. The picture pairs are later joined with
            // a comma, so a front image "a.jpg" with no back image is stored as "a.jpg,".
            string BankAccount = context.Request["BankAccount"] ?? "";//银行账户
            string OpeningBank = context.Request["OpeningBank"] ?? "";//银行开户行
            string BankNo = context.Request["BankNo"] ?? "";//银行卡号
            string BankPic1 = context.Request["BankNoPic1"] ?? "";//银行账户图片1 正面
            string BankPic2 = context.Request["BankNoPic2"] ?? "";//银行账户图片1 反面
            string IDCardNumber = context.Request["IDCardNumber"] ?? "";//身份证号码
            string IDCardPic1 = context.Request["IDCardPic1"] ?? "";//身份证照片 正面
            string IDCardPic2 = context.Request["IDCardPic2"] ?? "";//身份证照片 反面
            // The raw comma-separated list of material type codes is stored as-is. Its display
            // names are built separately below.
            string IndustryParentType = context.Request["IndustryParentType"] ?? "";
            string IndustryParentTypeName = "";//工人类型   IndustryParentTypeName
            if (!string.IsNullOrEmpty(IndustryParentType))
            {
                // Each code triggers its own MaterialTypeName query, and every result is followed
                // by a comma, which is trimmed at the end. For example, "A,B" becomes
                // "NameA,NameB".
                string[] industryParentTypeArray = IndustryParentType.Split(',');
                foreach (string industryParentType in industryParentTypeArray)
                {
                    IndustryParentTypeName = IndustryParentTypeName + (new sms_materialTypeService().GetField<string>(ParamQuery.Instance().Select("MaterialTypeName").AndWhere("MaterialType", industryParentType))) + ",";
                }
                IndustryParentTypeName = IndustryParentTypeName.TrimEnd(',');
            }
            // Remark has no default, so it may be null when passed to the update.
            string Remark = context.Request["Remark"];
            string TuiMobile = context.Request["TuiMobile"] ?? "";
            //地区
            string pro = context.Request["area"];
            string address = context.Request["address"];
            // Only a null area is rejected. An empty string passes and yields an empty province
            // ID.
            if (pro == null)
            {
                APIUtility.AjaxFail("0", "所在区域不能为空!", HttpStatusCode.NotAcceptable, context);
                return;
            }
            //写到sys_organize表里面，增加工站
            #region 写出点信息
            #region 获取地址信息  字典类型
            dynamic result = null;
            string provinceID = "";
            string cityID = "";
            string townID = "";
            string zoneID = "";
            string province = "";
            string city = "";
            string town = "";
            string zone = "";
            string strPro;
            string strTown;
            string strSsq;
            string[] strArr;
            // The area is a slash-separated ID path from province down to zone. A value like
            // "11/1101" fills only the province and city IDs, and the town and zone IDs stay
            // empty.
            strSsq = pro.Trim();
            strArr = strSsq.Split(new[] { '/' });
            provinceID = strArr[0];
            if (strArr.Length > 1) { cityID = strArr[1]; }
            if (strArr.Length > 2) { townID = strArr[2]; }
            if (strArr.Length > 3) { zoneID = strArr[3]; }

            // These keys carry the ID levels to GetAddressOnline, which returns an object exposing
            // Province, City, Town and Zone names.
            Dictionary<string, String> dic = new Dictionary<string, String>();
            dic.Add("province", provinceID);
            dic.Add("city", cityID);
            dic.Add("district", townID);
            dic.Add("Zone", zoneID);
            sys_addressCodeService addressCodeService = new sys_addressCodeService();
            result = addressCodeService.GetAddressOnline(null, dic);
            // If the lookup returns null, province, city and town stay empty strings and are saved
            // that way on the worker.
            if (result != null)
            {
                strPro = result.Province.ToString();
                strTown = result.City.ToString();
                string strTown3 = result.Town.ToString();
                province = strPro;
                city = strTown;
                town = strTown3;
                zone = result.Zone != null ? result.Zone.ToString() : "";
            }
            #endregion
            //先在出点表里面新增
            int ret = new sys_organizeService().Insert(ParamInsert.Instance()
                .Column("OrganizeCode", "040101010101" + WorkerCode)
                .Column("ParentCode", "040101010101")
                .Column("PointShortName", WorkerName)
                .Column("OrganizeName", WorkerName)
                .Column("PointManageMan", WorkerName)
                .Column("PointManageTel", WorkerCode)
                .Column("PointAddress", address)
                .Column("Industry", IndustryParentType)
                .Column("IsPractice", "")
                .Column("ServiceMeasures", "0")
                .Column("IsUsedMaterial", "1")
                .Column("IsValidPoint", "1")
                .Column("IsGetPicFromMobile", "1")
                .Column("OrganizeLevel", "")
                .Column("RecommandOrganize", "")
                .Column("RecommandOrganizeName", "")
                .Column("PointContactBeginTime", DateTime.Now)//服务起始时间
                .Column("PointContactEndTime", DateTime.Now.AddDays(180))//服务结束事件
                .Column("UperOrganize", "")
                .Column("MicroOpenID", "")
                .Column("PicUrl", "")
                .Column("OrganizeID", ApiUtils.GetOrganizeID("040101010101" + WorkerCode, WorkerName))
                .Column("NetPointType", "03")
                .Column("AuditState", "passed")
                .Column("IsServicePoint", "1")//是否直营服务点
                );
            // A failed station insert stops the request before any user, mapping or worker rows
            // are touched.
            if (ret <= 0)
            {
                APIUtility.AjaxFail("0", "提交失败", HttpStatusCode.NotAcceptable, context);
                return;
            }
            //插入用户表
            new sys_userService().Insert(ParamInsert.Instance()
                .Column("UserCode", WorkerCode)
                .Column("UserId", WorkerCode)
                .Column("UserName", WorkerName)
                .Column("Password", NewKey.GetMd5HashStr("1234").ToLower())
                .Column("OrganizeCode", "040101010101" + WorkerCode)
                .Column("OrganizeName", WorkerName)
                .Column("UserMobile", WorkerCode)
                .Column("IsEnable", true));
            // The following lines give the user role code "001" and link the user to the new
            // station. They also record the worker against the station with a seven-day service
            // window, shorter than the station's 180-day contract.
            new sys_userRoleMapService().Insert(ParamInsert.Instance()
                .Column("RoleCode", "001").Column("UserCode", WorkerCode));
            //添加工站与员工map表
            new sys_userOrganizeMapService().Insert(ParamInsert.Instance().Column("OrganizeCode", "040101010101" + WorkerCode).Column("UserCode", WorkerCode));
            //插入与sms_WorkerOrganize表的   工人是工站长

            new sms_WorkerOrganizeService().Insert(ParamInsert.Instance()
                      .Column("WorkerCode", WorkerCode)
                      .Column("OrganizeCode", "040101010101" + WorkerCode)
                      .Column("IsPay", 0)
                      .Column("IsDeleted", 0)
                      .Column("WorkerType", "worker")
                      .Column("ServiceBeginTime", DateTime.Now)
                      .Column("ServiceEndTime", DateTime.Now.AddDays(7))
                      );
            #endregion

            // ret is already known to be positive because of the earlier return, so the worker
            // update always runs at this point. It matches the existing row by workercode and
            // writes the composed station code into the OrganizeName column.
            if (ret > 0)
            {
                ret = new sms_workerService().Update(ParamUpdate.Instance()
                    .Column("WorkerName", WorkerName)
                    .Column("WorkerShopType", WorkerShopType)
                    .Column("BankAccount", BankAccount)
                    .Column("OpeningBank", OpeningBank)
                    .Column("BankNo", BankNo)
                    .Column("Province", province)
                    .Column("City", city)
                    .Column("Town", town)
                    .Column("AuditState", "passed")
                    .Column("IsStationLeader", "1")
                    .Column("Address", address)
                    .Column("BankNoPic", BankPic1 + "," + BankPic2)
                    .Column("IDCardNumber", IDCardNumber)
                    .Column("IDCardPic", IDCardPic1 + "," + IDCardPic2)
                    .Column("IndustryParentType", IndustryParentType)
                    .Column("IndustryParentTypeName", IndustryParentTypeName)
                    .Column("Remark", Remark)
                    .Column("OrganizeName", "040101010101" + WorkerCode)
                    .Column("TuiMobile", TuiMobile)
                    .AndWhere("workercode", WorkerCode));
            }
            // Success is reported whatever count the worker update returned.
            APIUtility.AjaxSuccess("1", "提交成功", context);
        }
    }
}
