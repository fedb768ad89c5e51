/*
 * Serves the signed-in worker's work-order list endpoints: orders from other areas, two
 * completed-order lists and the addresses of orders awaiting a visit. The first three handlers
 * normalise the request in the same way. They resolve paging defaults, check the sort column
 * against an identifier pattern, reduce the direction to asc or desc, trim the keywords and parse
 * an optional JSON condition. They then pass view_WorkOrderService an ordering string that always
 * leads with Priority desc. When the UseNetPort setting is "1", the completed-order handlers
 * instead forward the normalised parameters to a remote WorkOrderHandler.ashx and write its reply
 * back unchanged. The address list builds its SQL itself through ParamQuery, adding an optional
 * appointment-day filter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Bralera.Models;
using Bralera.Utils;
using System.Web;
using Bralera.Core;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;


namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 服务名(GetWorkForeign)-外地工单接口

        /// <summary>
        /// Unlike the completed-order handlers, this one has no remote branch and also scopes the
        /// lookup by the worker's OrganizeCode.
        /// </summary>
        protected void GetWorkForeign(SecureWorker user, HttpContext context)
        {
            // The names are crossed: pageNum holds the page size (default 10, from the "pageSize"
            // parameter) and pageSize holds the page number (default 1, from "pageNum"). The
            // service call passes them as number, then size.
            int pageNum = 10;
            int pageSize = 1;

            // A CheckNum result of 0 keeps the default, so a missing parameter or a zero value
            // both give 10 rows and page 1.
            pageNum = CheckNum(context.Request["pageSize"]) == 0 ? pageNum : CheckNum(context.Request["pageSize"]);
            pageSize = CheckNum(context.Request["pageNum"]) == 0 ? pageSize : CheckNum(context.Request["pageNum"]);
            string settitleTimeout = "Priority desc,";
            string sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "DistributeDate" : context.Request["sortWord"];
            string servicetype = context.Request["servicetype"];
            string sort = context.Request["sort"] ?? "asc";

            string keywords = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            dynamic condition = null;
            // The parsed value is cast to JObject, so a JSON array or scalar in "condition" makes
            // the cast throw rather than being ignored.
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            // Numeric flags map to a direction, with "1" giving asc and "0" giving desc. Any other
            // value is checked just below.
            if (sort == "1")
            {
                sort = "asc";
            }
            else if (sort == "0")
            {
                sort = "desc";
            }
            // Only a bare or dotted identifier may reach the ORDER BY text. For example,
            // "A.Priority" passes, while "Priority desc" fails on the space and falls back to
            // DistributeDate.
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$")) sortWord = "DistributeDate";
            // The comparison ignores case, so "DESC" is kept as sent, and anything else, such as
            // "up", becomes asc.
            if (!string.Equals(sort, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sort, "desc", StringComparison.OrdinalIgnoreCase)) sort = "asc";

            // With the defaults, the ordering string is "Priority desc,DistributeDate asc", so
            // priority always sorts first and the requested column only breaks ties.
            dynamic list = new view_WorkOrderService().GetWorkForeign(user.WorkerCode, user.OrganizeCode, servicetype, pageSize, pageNum, settitleTimeout + sortWord + " " + sort, condition, keywords);

            Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
        #endregion       

        #region 服务名(GetWorkCompleteYuPai)-已完成工单接口

        /// <summary>
        /// Normalises the request exactly like GetWorkForeign, then either proxies it or reads the
        /// completed list locally, scoped by WorkerCode alone.
        /// </summary>
        protected void GetWorkCompleteYuPai(SecureWorker user, HttpContext context)
        {
            int pageNum = 10;
            int pageSize = 1;

            pageNum = CheckNum(context.Request["pageSize"]) == 0 ? pageNum : CheckNum(context.Request["pageSize"]);
            pageSize = CheckNum(context.Request["pageNum"]) == 0 ? pageSize : CheckNum(context.Request["pageNum"]);
            string settitleTimeout = "Priority desc,";
            string sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "DistributeDate" : context.Request["sortWord"];
            string servicetype = context.Request["servicetype"];
            string sort = context.Request["sort"] ?? "asc";

            string keywords = context.Request["keywords"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            if (sort == "1")
            {
                sort = "asc";
            }
            else if (sort == "0")
            {
                sort = "desc";
            }
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$")) sortWord = "DistributeDate";
            if (!string.Equals(sort, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sort, "desc", StringComparison.OrdinalIgnoreCase)) sort = "asc";
            //远程请求
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // Only keywords and condition are URL-encoded as free text, and the other values
                // go in as received. The crossed locals are mapped back so that the remote side
                // gets pageSize = size and pageNum = number again, and token and api are passed on
                // for the remote handler's own routing and authentication.
                string resultstr = WebRequestHelper.GetData("keywords=" + HttpUtility.UrlEncode(keywords) + "&condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype
                    + "&sort=" + sort + "&pageSize=" + pageNum + "&pageNum=" + pageSize + "&sortWord=" + sortWord + "&token=" + context.Request["token"] + "&api=" + context.Request["api"]
                    , GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");

                // The remote reply is written raw, without the AjaxSuccess wrapper used on the
                // local path.
                context.Response.Write(resultstr);
            }
            else
            {
                // Uses the same argument order as GetWorkForeign: page number, then page size,
                // then the ordering string.
                dynamic list = new view_WorkOrderService().GetWorkCompleteListYuPai(user.WorkerCode, servicetype, pageSize, pageNum, settitleTimeout + sortWord + " " + sort, condition, keywords);

                Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
            }

        }
        #endregion

        #region 服务名(GetWorkCompleteLanLat)-已完成工单接口

        /// <summary>
        /// Same flow as GetWorkCompleteYuPai, plus a latitude and longitude pair carried through to
        /// the service or the remote call.
        /// </summary>
        protected void GetWorkCompleteLanLat(SecureWorker user, HttpContext context)
        {
            int pageNum = 10;
            int pageSize = 1;

            pageNum = CheckNum(context.Request["pageSize"]) == 0 ? pageNum : CheckNum(context.Request["pageSize"]);
            pageSize = CheckNum(context.Request["pageNum"]) == 0 ? pageSize : CheckNum(context.Request["pageNum"]);
            string settitleTimeout = "Priority desc,";
            string sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "DistributeDate" : context.Request["sortWord"];
            string servicetype = context.Request["servicetype"];
            string sort = context.Request["sort"] ?? "asc";
            string keywords = context.Request["keywords"];
            // Neither lat nor lng is parsed or checked here. Both are passed on as raw strings and
            // may be null.
            string lat = context.Request["lat"];
            string lng = context.Request["lng"];
            if (!string.IsNullOrEmpty(keywords))
            {
                keywords = keywords.Trim();
            }
            dynamic condition = null;
            if (!string.IsNullOrEmpty(context.Request["condition"])) condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);
            if (sort == "1")
            {
                sort = "asc";
            }
            else if (sort == "0")
            {
                sort = "desc";
            }
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z_][A-Za-z0-9_.]*$")) sortWord = "DistributeDate";
            if (!string.Equals(sort, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sort, "desc", StringComparison.OrdinalIgnoreCase)) sort = "asc";
            //远程请求
            if (GetUseNetPort("UseNetPort") == "1")
            {
                // lat and lng are prepended unencoded, and the rest of the query string matches
                // GetWorkCompleteYuPai.
                string resultstr = WebRequestHelper.GetData("lat=" + lat + "&lng=" + lng + "&keywords=" + HttpUtility.UrlEncode(keywords) + "&condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype
                    + "&sort=" + sort + "&pageSize=" + pageNum + "&pageNum=" + pageSize + "&sortWord=" + sortWord + "&token=" + context.Request["token"] + "&api=" + context.Request["api"]
                    , GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");

                context.Response.Write(resultstr);
            }
            else
            {
                dynamic list = new view_WorkOrderService().GetWorkCompleteListLanLat(user.WorkerCode, servicetype, pageSize, pageNum, settitleTimeout + sortWord + " " + sort, condition, keywords, lat, lng);

                Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
            }

        }
        #endregion

        #region 服务名(GetWorkCompleteAddressList)-待上门工单地址接口

        /// <summary>
        /// Lists this worker's orders whose status is 613 or 731, with location, customer contact
        /// and appointment fields, optionally narrowed by booking day.
        /// </summary>
        protected void GetWorkCompleteAddressList(SecureWorker user, HttpContext context)
        {
            var services = new sms_WorkOrderService();
                // ExpectDate is rebuilt as a yyyy-mm-dd date (CONVERT style 23) joined by a space
                // to the time slot. Within the slot, the text "undefined" is stripped and a null
                // becomes an empty string, so rows without a slot end with a trailing space.
                var query = ParamQuery.Instance()
              .Select("A.Lng,A.Lat,A.WorkOrderID,C.DetailAddress, A.DistributeDate,B.Name,B.Mobile,B.Tel,A.Priority,A.Status,CONVERT(varCHAR(20), A.ExpectDate, 23)+' '+isnull(replace(A.ExpectTimeSlot,'undefined',''),'') ExpectDate,A.WorkerAppointDate,A.WorkerTimeSlot,A.WorkerAppointRemark ")
              .From("sms_WorkOrder A LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID   left join sms_ConsumerAddress C on a.ConsumerAddressId=C.id  ")
              .AndWhere("A.WorkerID", user.WorkerCode)
              .AndWhere("A.Status", "(A.Status= '613' or A.Status= '731' )", Cp.SQL);

            // When booktime is absent or not an integer, no extra filter is added and every 613 or
            // 731 order for the worker is returned.
            string BookTime = context.Request["booktime"];
            int bookDays;

            if (!string.IsNullOrEmpty(BookTime))
            {
                // "-1" is matched before the integer branch, so it means status 731 only, not
                // appointments dated yesterday.
                if (BookTime == "-1")
                {
                    query.AndWhere("", "(A.Status='731')", Cp.SQL);
                }
                else if (BookTime == "-2")
                {
                    // "-2" selects appointments dated before today. Rows with a null
                    // WorkerAppointDate yield a null datediff and drop out of this filter and the
                    // day filters below.
                    query.AndWhere("", string.Format("(datediff(day,getdate(),A.WorkerAppointDate)<'0')", BookTime), Cp.SQL);
                }
                else if (BookTime == "2")
                {
                    // "2" is checked before the general integer case, so it means two or more days
                    // ahead rather than exactly two.
                    query.AndWhere("", string.Format("(datediff(day,getdate(),A.WorkerAppointDate)>='{0}')", BookTime), Cp.SQL);
                }
                else if (int.TryParse(BookTime, out bookDays))
                {
                    // Any other integer matches an exact day offset, so "0" gives today, "1" gives
                    // tomorrow and "-3" gives three days ago.
                    query.AndWhere("", string.Format("(datediff(day,getdate(),A.WorkerAppointDate)='{0}')", bookDays), Cp.SQL);

                }

            }




            List<object> JsonList = services.GetDynamicList(query);

            Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(JsonList), "操作成功！", context);


        }
        #endregion
    }
}
