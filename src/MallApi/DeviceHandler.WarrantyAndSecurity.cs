/*
 * Serves mall device endpoints that read request parameters from the HttpContext, check the
 * required ones, query or update through service classes, and write the outcome through APIUtility
 * success or fail responses. Service standards and warranty policies come from the same table and
 * are told apart by its Type column: 1 for fixed standards, 2 for warranty policies. Security
 * products are filtered first by brand, then by whether any linked contrast row's model contains
 * the requested model. Card activation and card lookup hand off to the security card service, and
 * the lookup turns a returned day count into begin and end dates. Each handler returns right after
 * its first failed check, so only one response is written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : MallBaseHandler
    {
        /// <summary>
        /// 更新设备昵称
        /// </summary>
        protected void UpdateDeviceNickName(HttpContext context, string sign)
        {

            // A missing or empty device number stops the request before any database work.
            string DeviceNo = context.Request["DeviceNo"];
            if (string.IsNullOrEmpty(DeviceNo))
            {
                APIUtility.AjaxFail("0", "设备档案编码不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string DeviceNickName = context.Request["DeviceNickName"];
            if (string.IsNullOrEmpty(DeviceNickName))
            {
                APIUtility.AjaxFail("0", "昵称不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Update returns the number of affected rows, which is sent back as the data even when
            // zero; for example, an unknown DeviceNo yields "0" with the success message.
            int result = new sms_DeviceRecordService().Update(ParamUpdate.Instance().Column("DeviceNickName", DeviceNickName).AndWhere("DeviceNo", DeviceNo));
            APIUtility.AjaxSuccess(result.ToString(), "操作成功", context);
        }

        /// <summary>
        /// 根据条件获取标准服务
        /// </summary>
        protected void GetServiceStandard(HttpContext context, string sign)
        {
            string brand = context.Request["Brand"];//品牌
            string type = context.Request["Type"];//种类
            string ServiceType = context.Request["ServiceType"];//类型
            string keyValue = context.Request["keyValue"];//关键字

            // Each non-empty parameter adds an AND condition, and an omitted one leaves that
            // column unfiltered, so a request with no parameters lists every fixed standard.
            var queryParam = ParamQuery.Instance();
            if (!string.IsNullOrEmpty(brand))
            {
                queryParam.AndWhere("Brand", brand);
            }
            if (!string.IsNullOrEmpty(type))
            {
                queryParam.AndWhere("Category", type);
            }
            if (!string.IsNullOrEmpty(ServiceType))
            {
                queryParam.AndWhere("ServiceType", ServiceType);
            }
            if (!string.IsNullOrEmpty(keyValue))
            {
                // Title uses a Like comparison, so keyValue can match part of a title rather than
                // the whole title.
                queryParam.AndWhere("Title", keyValue, Cp.Like);
            }
            //以服务标准分类
            queryParam.AndWhere("Type", 1);//固定类
            var serviceStandardlist = new sms_ServiceStandardService().GetModelList(queryParam);
            // The first level groups rows by parent code and name together, so a parent code
            // stored with two different names becomes two separate parents.
            var serviceStandardGrp = serviceStandardlist.GroupBy(p => new { p.CodeParent, p.CodeParentName }).ToList();

            List<ServiceStandardModel> result = new List<ServiceStandardModel>();
            foreach (var item in serviceStandardGrp)
            {
                ServiceStandardModel parent = new ServiceStandardModel()
                {
                    Code = item.Key.CodeParent,
                    CodeName = item.Key.CodeParentName,
                    Children = new List<ServiceStandardModel>()
                };

                // Within each parent, rows are grouped again by their own code and name, and each
                // child keeps its group's rows in Standards, which builds a parent, child and
                // standards tree.
                var serviceStandardGrp_2 = item.GroupBy(p => new { p.Code, p.CodeName }).ToList();
                foreach (var item_2 in serviceStandardGrp_2)
                {
                    ServiceStandardModel child = new ServiceStandardModel()
                    {
                        Code = item_2.Key.Code,
                        CodeName = item_2.Key.CodeName,
                        Standards = item_2.ToList()
                    };
                    parent.Children.Add(child);
                }

                result.Add(parent);
            }
            // The tree is serialized to a string and sent as the data; when nothing matches, an
            // empty array is returned with the success message.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// 根据产品型号，购买日期获取质保政策
        /// </summary>
        protected void GetWarrantyPolicy(HttpContext context, string sign)
        {
            string brand = context.Request["Brand"];//品牌
            string type = context.Request["Type"];//种类
            string buyDate = context.Request["BuyDate"];//购买日期
            var queryParam = ParamQuery.Instance();
            if (!string.IsNullOrEmpty(brand))
            {
                queryParam.AndWhere("Brand", brand);
            }
            if (!string.IsNullOrEmpty(type))
            {
                queryParam.AndWhere("Category", type);
            }
            // When a purchase date is given, only policies whose period strictly surrounds it
            // match, so a date equal to StartDate or EndDate is excluded.
            if (!string.IsNullOrEmpty(buyDate))
            {
                // Single quotes are doubled because the value goes inside a quoted literal of a
                // raw SQL fragment (Cp.SQL) rather than being passed as a column condition.
                string safeBuyDate = buyDate.Replace("'", "''");
                queryParam.AndWhere("", $@" (StartDate<'{safeBuyDate}' and EndDate>'{safeBuyDate}') ", Cp.SQL);
            }

            // Type 2 selects warranty policies from the same table that GetServiceStandard reads
            // with Type 1.
            queryParam.AndWhere("Type", 2);
            var result = new sms_ServiceStandardService().GetModelList(queryParam);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// 根据产品型号获取安心保产品列表
        /// </summary>
        protected void GetSecurityProduct(HttpContext context, string sign)
        {
            string brand = context.Request["Brand"];
            if (string.IsNullOrEmpty(brand))
            {
                APIUtility.AjaxFail("0", "品牌不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string Model = context.Request["Model"];//产品型号
            if (string.IsNullOrEmpty(Model))
            {
                APIUtility.AjaxFail("0", "设备型号不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Only enabled products for the brand are read, with just four columns, and the rows
            // are dynamic so the display fields can be overwritten with strings below.
            var securityproducts = new sms_SecurityProductService().GetDynamicList(ParamQuery.Instance().Select("Number,Name,ExtendYearName,SellPrice").AndWhere("IsEnable", 1).AndWhere("UsedBrand", brand));
            sms_SecurityContrastService scService = new sms_SecurityContrastService();
            List<dynamic> result = new List<dynamic>();
            foreach (var item in securityproducts)
            {
                // Each product triggers its own query for the contrast rows that link it to device
                // models.
                List<sms_SecurityContrast> securitycontrolmodels = scService.GetModelList(ParamQuery.Instance().Select("Model").AndWhere("ProductID", item.Number));
                if (securitycontrolmodels.Count == 0)
                {
                    continue;
                }
                // Matching is by substring, so a stored model "X200-Pro" matches a requested
                // "X200", and a product with no containing model is dropped.
                if (securitycontrolmodels.Where(p => p.Model.Contains(Model)).ToList().Count == 0)
                {
                    continue;
                }
                item.ExtendYearName = Convert.ToInt32(item.ExtendYearName) / 356 + "年";
                // The price is wrapped with a currency symbol and unit, so 99 becomes "￥99元".
                item.SellPrice = "￥" + item.SellPrice + "元";
                result.Add(item);
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// 激活延保卡
        /// </summary>
        public void ActiveSecurityCard(HttpContext context)
        {
            // A card number that is empty or only whitespace is rejected, while DeviceNo is passed
            // on exactly as it was read.
            string cardNumber = context.Request["CardNumber"];
            if (string.IsNullOrEmpty(cardNumber?.Trim()))
            {
                APIUtility.AjaxFail("0", "延保卡号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string DeviceNo = context.Request["DeviceNo"];            
            // The service returns JSON text, and only its res field is sent back as the message
            // through AjaxSuccessMsg.
            string res = new sms_SecurityCardService().ActiveSecurityCard(cardNumber, DeviceNo);
            ActiveInfo activeInfo = JsonConvert.DeserializeObject<ActiveInfo>(res);
            APIUtility.AjaxSuccessMsg(activeInfo.res, "操作成功", context);
        }

        /// <summary>
        /// 获取延保卡信息
        /// </summary>
        public void GetSecurityCardInfo(HttpContext context)
        {
            // The card number must be non-blank after trimming, and the device and consumer IDs
            // must only be non-empty; each failed check answers with MethodNotAllowed.
            string cardNumber = context.Request["CardNumber"];            
            if (string.IsNullOrEmpty(cardNumber?.Trim()))
            {
                APIUtility.AjaxFail("0", "延保卡号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string DeviceNo = context.Request["DeviceNo"];
            if (string.IsNullOrEmpty(DeviceNo))
            {
                APIUtility.AjaxFail("0", "设备编码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string ConsumerID = context.Request["ConsumerID"];
            if (string.IsNullOrEmpty(ConsumerID))
            {
                APIUtility.AjaxFail("0", "客户编码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            ActiveInfo securityCardInfo = new sms_SecurityCardService().GetSecurityCardInfo(cardNumber, DeviceNo, ConsumerID);
            // A state of "0" marks failure, and res then holds the message shown to the caller;
            // otherwise res holds a number of days.
            if (securityCardInfo.state == "0")
            {
                APIUtility.AjaxFail("0", securityCardInfo.res, HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                // Begin is today and end is today plus res days, both written as year年month月day日
                // without zero padding; for example, res "30" gives an end thirty days after
                // today, and month 3 prints as "3月".
                DateTime now = DateTime.Now;
                string BeginTime = now.Year.ToString() + "年" + now.Month.ToString() + "月" + now.Day.ToString() + "日";
                DateTime end = now.AddDays(Convert.ToInt32(securityCardInfo.res));
                string EndTime = end.Year.ToString() + "年" + end.Month.ToString() + "月" + end.Day.ToString() + "日";
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { BeginTime = BeginTime, EndTime = EndTime }), "操作成功", context);
            }
        }
    }
}
