/*
 * Answers read-only GET lookups for a mall or service front end: work-order code tables, material
 * price lists, fault codes, FAQs, announcements, carousel images, service standards, warranty
 * terms and extended-warranty end dates. HandleHttpGET picks one public method by apiKey. Each
 * method builds a ParamQuery chain, runs it through a freshly created service, and reshapes the
 * rows. Reshaping includes prefixing image paths with a configured base URL, grouping,
 * URL-encoding or counting. The result goes out through APIUtility.AjaxSuccess, or AjaxFail on
 * validation errors. The methods share no state, so they can be called in any order; POST keys are
 * matched but produce no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;
using Bralera.Core;
using System.Dynamic;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// Request handler that relies on MallBaseHandler to route the HTTP verb and pass in the apiKey
    /// and sign values; it overrides both verb hooks.
    /// </summary>
    public class DMDictionaryHandler : MallBaseHandler
    {
        /// <summary>
        /// The string switch is case-sensitive, so clients must send the keys exactly as written,
        /// including the all-lowercase "maintenancecode" and "myquestions". An unknown apiKey
        /// matches no case and this method writes nothing to the response.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "maintenancecode":
                    maintenancecode(context);
                    break;
                case "myquestions":
                    myquestions(context);//常见问题
                    break;
                case "GetQuestionTags":
                    GetQuestionTags(context);//常见问题标签
                    break;
                case "GetCompanyNews":
                    GetCompanyNews(context);
                    break;
                case "GetAuthorizationAgreement":
                    GetAuthorizationAgreement(context);
                    break;
                case "GetNewsDetail":
                    GetNewsDetail(context);
                    break;
                case "GetServiceStandard":
                    GetServiceStandard(context);
                    break;
                case "GetWarrantyPolicy":
                    GetWarrantyPolicy(context);
                    break;
                case "GetCompanyIntroduce":
                    GetCompanyIntroduce(context);
                    break;
                case "GetSecurityIntroduce":
                    GetSecurityIntroduce(context);
                    break;
                case "GetSecurityDate":
                    GetSecurityDate(context);
                    break;
                case "GetPicList":
                    GetPicList(context);
                    break;
                case "GetTroubleList":
                    GetTroubleList(context);
                    break;
                case "GetTroubleIsUsed":
                    GetTroubleIsUsed(context);
                    break;
                case "GetConfig":
                    GetConfig(context);
                    break;
                case "WorkOrderSysCode":
                    WorkOrderSysCode(context);
                    break;
                case "WorkOrderCataLog":
                    WorkOrderCataLog(context);
                    break;
                case "WorkOrderCataLogClick":
                    WorkOrderCataLogClick(context);
                    break;
                case "WorkOrderSmallCataLogClick":
                    WorkOrderSmallCataLogClick(context);
                    break;
                case "WorkOrderGetProduct":
                    WorkOrderGetProduct(context);
                    break;
            }
        }
        /// <summary>
        /// Price-list lookup for enabled materials of equipment type 618, filtered by the Title
        /// text against MaterialName and Model. The SQL CASE builds the display text: MaterialName
        /// alone when Model is null, empty or equal to it, otherwise "MaterialName(Model)". For
        /// example, name "Pump" with model "X1" gives "Pump(X1)", and name "Pump" with model "Pump"
        /// gives "Pump". Results go back under a single "data" property.
        /// </summary>
        public void WorkOrderGetProduct(HttpContext context)
        {
            string code = context.Request["Title"] ;
            //获取价格表产品
            var data = new sms_materialService().GetDynamicList(ParamQueryExtensions.AndWhereLike(ParamQuery.Instance().AndWhere("IsEnable", 1)
                .AndWhere("EquipmentType","618"),new string[]{ "MaterialName", "Model" }, code)
                 .Select("MaterialCode as value,CASE WHEN MaterialName=Model or Model is null or Model='' THEN  MaterialName ELSE MaterialName+'('+Model+')' END as text,SalePrice as price"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                data
            }), "操作成功！", context);
        }
        /// <summary>
        /// Returns the enabled EquipmentType children of the given Code. Unlike
        /// WorkOrderCataLogClick, PicUrl is sent unchanged without the AdminImg prefix.
        /// </summary>
        public void WorkOrderSmallCataLogClick(HttpContext context)
        {
            string code = context.Request["Code"];
            //获取二级分类
            var data = new sys_codeService().GetDynamicList(ParamQuery.Instance().AndWhere("IsEnable", 1)
                .AndWhere("CodeType", "EquipmentType").AndWhere("ParentCode",code).Select("Code as value,Text as text,PicUrl"));
           
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                data
            }), "操作成功！", context);
        }
        /// <summary>
        /// Loads the enabled EquipmentType row whose Code equals the request value, then its direct
        /// children. If no row matches, the child query is skipped and the response carries an
        /// empty "list" next to an empty "data".
        /// </summary>
        public void WorkOrderCataLogClick(HttpContext context)
        {
            string code = context.Request["Code"];
            //获取添加产品类型分类
            var data = new sys_codeService().GetDynamicList(ParamQuery.Instance().AndWhere("IsEnable", 1)
                .AndWhere("CodeType", "EquipmentType").AndWhere("Code", code).Select("Code as value,Text as text,PicUrl"));
            var list = new List<object>();
            if (data.Any())
            {
                foreach (var p in data)
                {
                    // Only the selected category's PicUrl gets the AdminImg base prefixed; a blank
                    // or whitespace path is left as is so the client does not receive a bare
                    // prefix. For example, "/img/a.png" becomes the AdminImg value followed by
                    // "/img/a.png".
                    var imgpath = p.PicUrl;
                    if (!string.IsNullOrWhiteSpace(imgpath))
                    {
                        p.PicUrl = ZConfig.GetOtherConfigString("AdminImg") + p.PicUrl;
                    }
                }
                //获取二级
                list = new sys_codeService().GetDynamicList(ParamQuery.Instance().AndWhere("IsEnable", 1)
                    .AndWhere("CodeType", "EquipmentType").AndWhere("ParentCode", code).Select("Code as value,Text as text,PicUrl"));
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                data, list
            }), "操作成功！", context);

        }

        /// <summary>
        /// Top-level work-order product categories: enabled EquipmentType codes whose parent is
        /// 618, the same code WorkOrderGetProduct filters materials by. They are ordered by Seq
        /// ascending, and any non-blank PicUrl is prefixed with the AdminImg base.
        /// </summary>
        public void WorkOrderCataLog(HttpContext context)
        {
            //获取添加产品类型分类
            var data = new sys_codeService().GetDynamicList(ParamQuery.Instance().AndWhere("IsEnable", 1)
                .AndWhere("CodeType", "EquipmentType").AndWhere("ParentCode", "618").Select("Code as value,Text as text,PicUrl")
                .OrderBy(" Seq asc "));
            foreach (var p in data)
            {
                var imgpath = p.PicUrl;
                if (!string.IsNullOrWhiteSpace(imgpath))
                {
                    p.PicUrl = ZConfig.GetOtherConfigString("AdminImg") + p.PicUrl;
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                data
            }), "操作成功！", context);
        }

        /// <summary>
        /// Bundles four code lists into one response for the work-order form: service types with
        /// icons, material-type brands, priorities and time slots.
        /// </summary>
        public void WorkOrderSysCode(HttpContext context)
        {
            var svc = new sys_codeService();
            //获取服务类型
            var ServiceType = svc.GetParentValueTextListByTypeNoNull("ServiceType");
            foreach (var p in ServiceType)
            {
                var imgpath = p.PicUrl;
                // Rewrites the icon path by replacing the "/Upload" segment with the ProductImg
                // config value. For example, "/Upload/a.png" becomes the ProductImg value followed
                // by "/a.png". This uses IsNullOrEmpty, so a whitespace-only path would still go
                // through Replace.
                if (!string.IsNullOrEmpty(imgpath))
                {
                    p.PicUrl = imgpath.Replace("/Upload", ZConfig.GetConfigString("ProductImg"));
                }
            }
            //品牌
            var brand = new sms_materialTypeService().GetDynamicList(ParamQuery.Instance().Select("MaterialType as value,MaterialTypeName as text,PicUrl"));
            //获取工单优先级
            var AccidentTime = svc.GetValueTextListByTypeMicro("Priority");
            //获取事发时间段
            var TimeSlot = svc.GetValueTextListByTypeMicro("TimeSlot");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
            {
                ServiceType,brand, AccidentTime, TimeSlot
            }), "操作成功！", context);
        }

        //获取系统配置
        public void GetConfig(HttpContext context)
        {
            // Serializes the whole master SiteSettings object as returned by SettingsManager, with
            // no field selection.
            SiteSettings vendor = SettingsManager.GetMasterSettings(false);
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(vendor), "操作成功", context);
        }

        //获取常见故障
        public void GetTroubleList(HttpContext context)
        {
            var req = context.Request;
            var Brand = req["brand"];
            var Category = req["category"];
            // Returns every trouble row matching both the brand and category request values; no
            // paging or ordering is applied here.
            var model = new sms_TroubleListService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("Brand", Brand).AndWhere("Category", Category));
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(model), "操作成功", context);
        }

        //标记常见故障是否有效
        public void GetTroubleIsUsed(HttpContext context)
        {
            // Records a helpful or unhelpful vote on one trouble row. It reads the current
            // counters, then writes back one column set to the read value plus one. IsGood equal
            // to "1" increments IsGood; any other value, including a missing parameter, increments
            // IsNoGood. The response is always "1" once both calls return.
            var req = context.Request;

            var ID = req["ID"];
            var IsGood = req["IsGood"];
            var model = new sms_TroubleListService().GetModel(ParamQuery.Instance().Select("*").AndWhere("id", ID), true);
            //有效+1
            if (IsGood == "1")
            {
                new sms_TroubleListService().Update(ParamUpdate.Instance().Column("IsGood", model.IsGood + 1).AndWhere("id", ID));
            }
            else
            {
                new sms_TroubleListService().Update(ParamUpdate.Instance().Column("IsNoGood", model.IsNoGood + 1).AndWhere("id", ID));
            }

            APIUtility.AjaxSuccess("1", "操作成功", context);
        }

        //获取服务条款
        public void GetServiceStandard(HttpContext context)
        {
            var req = context.Request;
            var serviceType = req["serviceType"];
            var Brand = req["brand"];
            var Category = req["type"];
            // Single quotes are doubled because keyValue is spliced straight into a quoted SQL
            // literal below; this way an apostrophe is matched as a character instead of ending
            // the string. When keyValue is absent, the clause becomes Title like '%%', which
            // matches every non-null title.
            var keyValue = req["keyValue"]?.Replace("'", "''");
            // Type "1" selects service-standard rows, as opposed to Type "2" warranty-policy rows
            // in GetWarrantyPolicy; both live in the same table.
            var rst = new sms_ServiceStandardService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("Brand", Brand).AndWhere("Category", Category).AndWhere("Type", "1").AndWhere("ServiceType", serviceType).AndWhere("", $"Title like '%{keyValue}%'", p => p.SQL()));
            // Builds a two-level tree: first by CodeParent/CodeParentName, then by Code/CodeName,
            // with the raw rows as each leaf's Standards. For example, rows (P1,A), (P1,A),
            // (P1,B), (P2,C) give P1 with children A (two rows) and B (one row), then P2 with
            // child C. LINQ GroupBy keeps groups in order of first appearance in the query result.
            var models = rst.GroupBy(p => new { p.CodeParent, p.CodeParentName }).ToList();
            List<ServiceStandardModel> result = new List<ServiceStandardModel>();
            foreach (var model in models)
            {
                ServiceStandardModel node = new ServiceStandardModel { Code = model.Key.CodeParent, CodeName = model.Key.CodeParentName, Children = new List<ServiceStandardModel>() };
                var standardsModels= model.GroupBy(p => new { p.Code, p.CodeName }).ToList();
                foreach (var standards in standardsModels)
                {
                    ServiceStandardModel cur = new ServiceStandardModel { Code = standards.Key.Code, CodeName = standards.Key.CodeName, Standards = standards.ToList() };
                    node.Children.Add(cur);
                }

                result.Add(node);
            }

            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(result), "操作成功", context);
        }

        //获取三包政策
        public void GetWarrantyPolicy(HttpContext context)
        {
            var req = context.Request;
            var Brand = req["brand"];
            var Category = req["type"];
            var buyDate = req["buyDate"]?.Replace("'", "''");
            // Type "2" rows are warranty policies; one applies when the purchase date falls within
            // StartDate and EndDate, both ends inclusive. buyDate is passed as the raw request
            // string, so the database decides how it is read as a date.
            var rst = new sms_ServiceStandardService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("Brand", Brand).AndWhere("Category", Category).AndWhere("Type", "2").AndWhere("", $"StartDate<='{buyDate}' and EndDate>='{buyDate}'", p => p.SQL()));
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(rst), "操作成功", context);
        }

        //获取常见问题
        public void myquestions(HttpContext context)
        {
            // FAQ search over NormalQuestions announcements. The optional keywords are matched as
            // a substring of Content or Title, and the optional QuestionTag as a substring of
            // NoticeKeyWords; both are quote-doubled before being spliced into SQL.
            var SMSAnnouncementService = new sms_AnnouncementService();
            var paramQuery = new ParamQuery();
            string keywords = context.Request["keywords"]?.Replace("'", "''");
            string type = context.Request["QuestionTag"]?.Replace("'", "''");
            paramQuery.Select("*");
            paramQuery.AndWhere("AnnouncementType", "NormalQuestions");
            if (!string.IsNullOrEmpty(keywords))
            {
                paramQuery.AndWhere("", $"Content like '%{keywords }%' or Title like '%{keywords }%'", p => p.SQL());
            }
            if (!string.IsNullOrEmpty(type))
            {
                paramQuery.AndWhere("", $"NoticeKeyWords like '%{type}%'", p => p.SQL());
            }
            var ListInfo = SMSAnnouncementService.GetModelList(paramQuery);
            // An empty result is reported as a failure with status NotAcceptable instead of an
            // empty list, so clients must treat that status as "no match".
            if (ListInfo.Count == 0)
            {
                APIUtility.AjaxFail("0", "无法查询到关键字内容!", System.Net.HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                // Content is URL-encoded as UTF-8 before serialization, so clients must URL-decode
                // it to get the HTML back; Title and other fields are sent as stored.
                ListInfo.ForEach(p => p.Content = System.Web.HttpUtility.UrlEncode(p.Content, System.Text.Encoding.UTF8));
                APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(ListInfo), "操作成功", context);
            }
        }

        //获取常见问题标签
        public void GetQuestionTags(HttpContext context)
        {
            // Lists enabled NoticeTags codes; their Code values are what myquestions receives as
            // QuestionTag.
            var data = new sys_codeService().GetDynamicList(ParamQuery.Instance().Select("Code,Text").
                AndWhere("CodeType", "NoticeTags").AndWhere("IsEnable", "1"));
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(data), "操作成功", context);
        }

        //常见故障代码
        public void maintenancecode(HttpContext context)
        {
            // Builds fault-code entries for one brand under service type 118. Roots are reasons
            // whose ParentCode is empty or null, ordered by Seq descending.
            var brand = context.Request["brand"];
            var svc = new sys_faultReasonService();
            var data = new sys_faultReasonService().GetDynamicList(ParamQuery.Instance().Select("Code,Text,ParentCode ").AndWhere("brand", brand).AndWhere("ServiceType", "118")
                .AndWhere("ParentCode", "(ParentCode='' or ParentCode is null)", p => p.SQL()).OrderBy(" Seq desc"));
            List<dynamic> lists = new List<dynamic>();
            dynamic newdata = new ExpandoObject();
            // For each root, GetDynamic fetches a single child row (by Seq descending), and then a
            // single row under that child. Each output item holds the whole root row under "Code",
            // the child row under "Text", and the grandchild row under "childrenlist". When a root
            // has no child, Text is null and childrenlist is an empty object, so clients never get
            // a missing property.
            foreach (var p in data)
            {
                string Code = p.Code;
                var parent = svc.GetDynamic(ParamQuery.Instance().Select("Code,Text ,ParentCode").AndWhere("brand", brand).AndWhere("ServiceType", "118")
                .AndWhere("ParentCode", Code).OrderBy(" Seq desc"),true);
                if (parent != null)
                {
                    Code= parent.Code;
                    newdata = new sys_faultReasonService().GetDynamic(ParamQuery.Instance().Select("Code,Text,IsDefault").AndWhere("brand", brand).AndWhere("ServiceType", "118")
                .AndWhere("ParentCode", Code).OrderBy(" Seq desc"), true);
                    lists.Add(new { Code = p, Text = parent, childrenlist = newdata });
                }
                else
                {
                    lists.Add(new { Code = p, Text = parent, childrenlist = new ExpandoObject() });
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lists), "操作成功", context);
        }

        //公司动态
        public void GetCompanyNews(HttpContext context)
        {
            // Passes keywords and type unchanged to sms_AnnouncementService.GetCompanyNews, which
            // does the filtering.
            string keywords = context.Request["keywords"];
            string type = context.Request["type"];
            var model = new sms_AnnouncementService().GetCompanyNews(keywords,type);
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(model), "操作成功", context);
        }
        //公司动态详情
        public void GetNewsDetail(HttpContext context)
        {
            // News detail that also counts views. A null VisitNumber is treated as 0, so the first
            // view stores 1, and a stored 5 becomes 6. The image-path rewrite only changes the
            // response copy, because the Update that follows writes only the VisitNumber column.
            var announcementService = new sms_AnnouncementService();
            string id = context.Request["AnnouncementID"];

            var result = announcementService.GetDynamic(ParamQuery.Instance().Select("Title,Content,CreatePerson,CreateDate,VisitNumber").AndWhere("AnnouncementID",id), true);
            result.VisitNumber = (result.VisitNumber ?? 0)+1;
            string content = result.Content ?? "";
            if (content != "")
            {
                result.Content = content.Replace("/upload/image", ZConfig.GetConfigString("ProductImg") + "/image");
            }
            announcementService.Update(ParamUpdate.Instance().Column("VisitNumber", result.VisitNumber).AndWhere("AnnouncementID", id));
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(result), "操作成功", context);
        }
        //获取首页图片
        public void GetPicList(HttpContext context)
        {
            // Carousel lookup. APPID is matched to MerchantNo to find the organization; the
            // OrganizeCode filter is added only when a settings row exists. Type maps to a fixed
            // announcement Title. A missing or unknown Type adds no Title filter, so whichever
            // matching announcement GetDynamic returns first is used.
            ParamQuery ParamQuery=ParamQuery.Instance().Select("HeadImage,Content");
            string APPID = context.Request["APPID"];
            string organize = "";
            dynamic Settings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            if (Settings != null)
            {
                organize = Settings.Organize;
                ParamQuery.AndWhere("OrganizeCode", organize);
            }
          

            string Type = context.Request["Type"] ?? "";
            switch (Type)
            {
                case "ServiceIndex":
                    ParamQuery.AndWhere("Title", "服务大厅首页轮播图");
                    break;
                case "OldChangeNew":
                    ParamQuery.AndWhere("Title", "以旧换新轮播图");
                    break;
                case "ProlongService":
                    ParamQuery.AndWhere("Title", "延长保修轮播图");
                    break;
                case "YearCardService":
                    ParamQuery.AndWhere("Title", "年卡购买轮播图");
                    break;
                case "JFShop":
                    ParamQuery.AndWhere("Title", "积分商城轮播图");
                    break;
                default:
                    break;
            }
            var response = new sms_AnnouncementService().GetDynamic(ParamQuery, true);
            List<string> imgs = new List<string>();
            string content = "";
            // No matching announcement is not an error: the client still gets success with an
            // empty imgs list and an empty content string.
            if (response == null)
            {
                APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new { imgs = imgs, content = content }), "操作成功", context);
            }
            else
            {
                string listheadimg = response.HeadImage;
                string result = ZConfig.GetConfigString("ProductImg");
                // HeadImage holds image paths separated by '|'. Each one has "../../Upload/"
                // replaced by "/" and is prefixed with the ProductImg base. For example,
                // "../../Upload/a.jpg|../../Upload/b.jpg" gives the ProductImg value plus "/a.jpg"
                // and plus "/b.jpg". A value with no '|' splits into one element, so both branches
                // give the same result for it.
                if (!string.IsNullOrEmpty(listheadimg))
                {
                    var imagelist = listheadimg.Split('|');
                    if (imagelist.Length > 1)
                    {
                        foreach (var p in imagelist)
                        {
                            imgs.Add(result + p.Replace("../../Upload/", "/"));
                        }
                    }
                    else
                    {
                        imgs.Add(result + imagelist[0].Replace("../../Upload/", "/"));
                    }

                }
                // Inline images in the HTML body are redirected by swapping "/upload/image" for
                // the ProductImg base plus "/image". The match is case-sensitive, unlike
                // HeadImage's "Upload".
                content = response.Content ?? "";
                if (content != "")
                {
                    content = content.Replace("/upload/image", result + "/image");
                }
                APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new { imgs = imgs, content = content }), "操作成功", context);
            }
        }
        /// <summary>
        /// 获取公司简介
        /// </summary>
        /// <param name="context"></param>
        public void GetCompanyIntroduce(HttpContext context)
        {
            // When no settings row matches APPID, organize stays "" and the query filters on
            // OrganizeCode equal to that empty string, not on no organization at all.
            string APPID = context.Request["APPID"];
            string organize = "";
            dynamic Settings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            if (Settings != null)
            {
                organize = Settings.Organize;
            }
            // Returns the organization's CompanyIntroduce announcement with images and content
            // rewritten the same way as GetPicList, plus the stored Lng and Lat coordinates.
            var model = new sms_AnnouncementService().GetDynamic(ParamQuery.Instance().Select("HeadImage,Title,Content,Lng,Lat").AndWhere(("OrganizeCode"), organize).AndWhere("AnnouncementType", "CompanyIntroduce"), true);
            List<string> imgs = new List<string>();
            string result = ZConfig.GetConfigString("ProductImg");
            string listheadimg = model.HeadImage;
            if (!string.IsNullOrEmpty(listheadimg))
            {
                var imagelist = listheadimg.Split('|');
                if (imagelist.Length > 1)
                {
                    foreach (var p in imagelist)
                    {
                        imgs.Add(result + p.Replace("../../Upload/", "/"));
                    }
                }
                else
                {
                    imgs.Add(result + imagelist[0].Replace("../../Upload/", "/"));
                }

            }
            string content = model.Content;
            if (!string.IsNullOrEmpty(content))
            {
                content = content.Replace("/upload/image", result + "/image");
            }
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new { imgs = imgs, title = model.Title, content = content,lng= model.Lng,lat= model.Lat }), "操作成功", context);
        }
        /// <summary>
        /// 获取延保截至时间
        /// </summary>
        /// <param name="context"></param>
        public void GetSecurityDate(HttpContext context)
        {
            // Computes the extended-warranty end date for one card and device. Each guard writes
            // AjaxFail with MethodNotAllowed and returns, in this order: missing card number,
            // missing device number, unknown card, card with no Products scope.
            string CardNumber = context.Request["CardNumber"] ?? "";
            string DeviceNo = context.Request["DeviceNo"] ?? "";
            if (string.IsNullOrEmpty(CardNumber))
            {
                APIUtility.AjaxFail("0", "延保卡号不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            if (string.IsNullOrEmpty(DeviceNo))
            {
                APIUtility.AjaxFail("0", "设备编码不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var data = new sms_SecurityCardService().GetYBModel(CardNumber);
            if (data == null)
            {
                APIUtility.AjaxFail("0", "该卡号不存在!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            if (string.IsNullOrEmpty(data.Products))
            {
                APIUtility.AjaxFail("0", "该卡号未指定延保范围，请检查延保规则是否包含此类型设备！", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The device's Model must appear in the comma-separated Model list of a product entry
            // linked to the card; entries with an empty Model are skipped. Status stays "0" and
            // the date stays DateTime's default when nothing matches. Because the computation does
            // not depend on the loop index, each match recomputes the same value and the last one
            // is kept.
            var deviceinfo = new sms_DeviceRecordService().GetModel(ParamQuery.Instance().Select("ProductCode,Model,BuyDate,LastSecurityTime").AndWhere("DeviceNo", DeviceNo), true);
            var todel = deviceinfo.Model;
            var chaxun = "0";
            DateTime v_limit = new DateTime();
            var products = new sms_SecurityContrastService().GetProductNo(data.Products);
            if (products == null || products.Count == 0)
            {
                APIUtility.AjaxFail("0", "该卡号未指定延保范围，请检查延保规则是否包含此类型设备!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            for (int i = 0; i < products.Count; i++)
            {
                if (string.IsNullOrEmpty(products[i].Model))
                {
                    continue;
                }
                string[] v_list = products[i].Model.Split(',');
                if (Array.IndexOf(v_list, todel) == -1)
                    continue;
                var limtime = data.RepairCode;
                // LimitedTime is the material's base warranty in days; a missing value becomes 0,
                // so the base period ends on the purchase date itself.
                decimal? v_soprtTime = new sms_materialService().GetField<dynamic>(ParamQuery.Instance().Select("LimitedTime").AndWhere("MaterialCode", deviceinfo.ProductCode)) ?? 0;
                // BuyDate.ToString() is never null, so the ?? "" fallback does not apply. Parsing
                // follows the current culture's date format.
                DateTime v_BuyDate = DateTime.Parse(deviceinfo.BuyDate.ToString() ?? "");
                v_BuyDate = v_BuyDate.AddDays(Convert.ToDouble(v_soprtTime));
                // ExtendYearName is converted to a number and added as a count of days, not years.
                double v_ProductCateId = Convert.ToDouble(data.ExtendYearName);
                // Convert.ToDateTime turns a null LastSecurityTime into DateTime.MinValue, which
                // fails the fixed cutoff, so devices never extended before use the buy-date
                // branch.
                if (DateTime.Compare(Convert.ToDateTime(deviceinfo.LastSecurityTime), DateTime.Parse("2000-01-01")) > 0)
                {
                    // A still-running coverage end is extended from that end. For an expired one,
                    // RepairCode "0" still extends from the old end; any other code starts from
                    // now. Here 0.ToString() is "0", so the ?? "" never applies.
                    if (DateTime.Compare(Convert.ToDateTime(deviceinfo.LastSecurityTime), DateTime.Now) > 0)
                    {
                        v_limit = Convert.ToDateTime(deviceinfo.LastSecurityTime).AddDays(v_ProductCateId);
                    }
                    else
                    {
                        v_limit = limtime == (0.ToString() ?? "") ? Convert.ToDateTime(deviceinfo.LastSecurityTime).AddDays(v_ProductCateId) : DateTime.Now.AddDays(v_ProductCateId);
                    }
                }
                else
                {
                    // For example: bought 400 days ago, LimitedTime 365, ExtendYearName 365. The
                    // base end was 35 days ago. With RepairCode "0" the limit is 330 days from
                    // now; otherwise it is 365 days from now.
                    if (DateTime.Compare(v_BuyDate, DateTime.Now) > 0)
                    {
                        v_limit = v_BuyDate.AddDays(v_ProductCateId);
                    }
                    else
                    {
                        v_limit = limtime == (0.ToString() ?? "") ? v_BuyDate.AddDays(v_ProductCateId) : DateTime.Now.AddDays(v_ProductCateId);
                    }
                }
                chaxun = "1";
            }
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new { date = v_limit.ToString("yyyy-MM-dd"), status = chaxun }), "操作成功", context);
        }

        //获取延保服务介绍
        public void GetSecurityIntroduce(HttpContext context)
        {
            // Returns the title and body of the SecurityIntroduce announcement that GetDynamic
            // picks, with inline image paths pointed at the ProductImg base.
            var data = new sms_AnnouncementService().GetDynamic(ParamQuery.Instance().Select("Title,Content").AndWhere("AnnouncementType", "SecurityIntroduce"), true);
            string content = data.Content;
            if (!string.IsNullOrEmpty(content))
            {
                data.Content = content.Replace("/upload/image", ZConfig.GetConfigString("ProductImg") + "/image");
            }
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(new { title = data.Title, content = data.Content }), "操作成功", context);
        }
        /// <summary>
        /// 获取授权服务申明
        /// </summary>
        /// <param name="context"></param>
        public void GetAuthorizationAgreement(HttpContext context)
        {
            // Unlike the single-row lookups, this returns every AuthorizationAgreement
            // announcement as a list, each with its inline image paths rewritten.
            var data = new sms_AnnouncementService().GetDynamicList(ParamQuery.Instance().Select("Title,Content").AndWhere("AnnouncementType", "AuthorizationAgreement"));
            string result = ZConfig.GetConfigString("ProductImg");
            foreach (var p in data)
            {
                string content = p.Content;
                if (!string.IsNullOrEmpty(content))
                {
                    p.Content = content.Replace("/upload/image", result + "/image");
                }
            }
            APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(data), "操作成功", context);
        }


        protected override void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            // Both recognized POST keys break without writing a response, and other keys match
            // nothing, so POST requests get no output from this class.
            switch (apiKey)
            {
                case "login":
                    break;
                case "PostCode":
                    break;
            }
        }
        /// <summary>
        /// Returns false, which under the ASP.NET IHttpHandler contract means an instance is not
        /// reused for another request.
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
