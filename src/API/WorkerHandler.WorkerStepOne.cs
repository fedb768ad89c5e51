/*
 * Handles the first worker registration step. It splits a slash-separated area path into up to
 * four names and looks up their codes, checks that the mobile and code are present and match a
 * stored SMS record, then rejects an already registered number. Otherwise it either updates the
 * area of an existing worker row or creates a new worker with its area row. Each failure writes a
 * fail response through APIUtility and returns at once, so only a request that passes every check
 * reaches the single success response.
 */
using Bralera.Core;
using Bralera.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 工人注册第一步：校验手机验证码并登记所在区域
        /// </summary>
        /// <param name="context"></param>
        public void WorkerStepOne(HttpContext context)
        {
           // Reads the raw request fields. A request without area is rejected before area is
           // split, ahead of the mobile and code checks.
           var area = context.Request["area"];
            var mobile = context.Request["mobile"];
            var vcode = context.Request["vcode"];
            var createtime = context.Request["createtime"];
            // The code fields stay empty strings unless the address lookup returns a result, while
            // the name fields always hold the parsed text.
            dynamic area_detail=null;
            string Province = "";
            string City = "";
            string Town = "";
            string Zone = "";
            string provinceName = "";
            string cityName = "";
            string regionName = "";
            string zoneName = "";
            if (area == null)
            {
                APIUtility.AjaxFail("0", "所在区域不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // For "A/B/C", provinceName is A, cityName B, regionName C and zoneName stays empty;
            // segments after the fourth are ignored.
            string[] arr = area.Trim().Split('/');
            provinceName = arr[0];
            if (arr.Length > 1)
                cityName = arr[1];
            if (arr.Length > 2)
                regionName = arr[2];
            if (arr.Length > 3)
                zoneName = arr[3];
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("province", provinceName);
            dic.Add("city", cityName);
            dic.Add("district", regionName);
            dic.Add("Zone", zoneName);
            // If this returns null, the rows below are still written, with empty codes and only
            // the parsed names filled in.
            area_detail = new sys_addressCodeService().GetAddressOnline(null, dic);
            if (area_detail != null)
            {
                Province = area_detail.Province.ToString();
                City = (area_detail.City).ToString();
                Town = (area_detail.Town).ToString();
                // Zone is optional in the lookup result, unlike the other three fields, which are
                // read without a null check.
                if (area_detail.Zone != null)
                {
                    Zone = (area_detail.Zone).ToString();
                }
            }
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(vcode))
            {
                APIUtility.AjaxFail("0", "手机号或验证码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // The SMS record must match the mobile, the code and the client's timestamp together.
            var member = new sms_SendMsgService().GetModel(ParamQuery.Instance()
                .AndWhere("Moblie", mobile).AndWhere("Code", vcode).AndWhere("TimeToken", createtime), true) ?? new sms_SendMsg();
            // A missing record is replaced by a new sms_SendMsg whose GUID is empty, so this
            // single test covers both no match and an empty stored GUID.
            if (string.IsNullOrEmpty(member.GUID))
            {
                APIUtility.AjaxFail("0", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var m = new sms_workerService().GetModel(
                ParamQuery.Instance().AndWhere("WorkerCode", mobile), true);
            // A worker that has both a code and a name counts as fully registered and is refused
            // with status 406.
            if (m != null && !string.IsNullOrEmpty(m.WorkerCode) && !string.IsNullOrEmpty(m.WorkerName))
            {
                APIUtility.AjaxFail("0", "该手机号码已经注册，请确认", HttpStatusCode.NotAcceptable, context);
                return;
            }
           
            // A row with a code but no name is left from an unfinished registration, so only its
            // area is rewritten, on every area row with that WorkerCode.
            if (m != null &&!string.IsNullOrEmpty(m.WorkerCode))
            {
                new sms_WorkerAreaService().Update(ParamUpdate.Instance()
                    .Column("Province", Province)
                    .Column("ProvinceName", provinceName)
                    .Column("City", City)
                    .Column("CityName", cityName)
                    .Column("Town", Town)
                    .Column("TownName", regionName)
                    .AndWhere("WorkerCode", mobile));
            }
            else
            {
                // The worker number comes from StoreKeyWithType with the arguments WN, yymmdd and
                // 5 against the WorkerNo column of sms_worker.
                string workerNo = new sms_workerService().StoreKeyWithType(null, "WN", "yymmdd", 5, "sms_worker", "WorkerNo");
                // The mobile is stored as WorkerCode too, which is the key that the lookup and
                // update above match on.
                new sms_workerService().Insert(ParamInsert.Instance().Column("mobile",mobile)
                  .Column("WorkerCode", mobile).Column("WorkerNo", workerNo));
                        // Each area row gets a new GUID formatted with "N", meaning 32 hex digits
                        // without hyphens.
                        new sms_WorkerAreaService().Insert(ParamInsert.Instance()
                           .Column("Rowid", Guid.NewGuid().ToString("N"))
                        .Column("Province", Province)
                       .Column("ProvinceName", provinceName)
                       .Column("WorkerCode", mobile)
                       .Column("City", City)
                      .Column("CityName", cityName)
                       .Column("Town", Town)
                       .Column("TownName", regionName));
            }
            APIUtility.AjaxSuccess("1", "提交成功", context);
        }
    }
}
