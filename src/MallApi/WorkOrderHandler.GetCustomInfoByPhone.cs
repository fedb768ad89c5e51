/*
 * Looks up a customer's addresses by an 11-digit phone number and writes them as a JSON array, one
 * element per address. The request value is checked first, then a join of consumers to their
 * addresses is queried, and each row is hand-serialised through JsonText inside a fixed response
 * envelope.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 工单一级功能接口
    /// </summary>
    public partial class WorkOrderHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 通过手机号码根据手机号码查询客户信息（一个号码可能有多个地址，能多次获取以各地址一条记录返回）
        /// </summary>
        /// <param name="context"></param>
        public void GetCustomInfoByPhone(HttpContext context)
        {
            string Phone = context.Request["Phone"].Trim();
            // Only exactly 11 ASCII digits pass after trimming, so "138 0013 8000", with inner
            // spaces, is rejected.
            if (Phone.Length != 11 || !Phone.All(c => c >= '0' && c <= '9'))//手机号码不正确
            {
                // Rejection replies with HTTP 405 and stops before any query runs.
                APIUtility.AjaxFail("0", "手机号码格式不正确！", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sms_ConsumerService csc = new sms_ConsumerService();
            // A consumer matches when Mobile, Tel or SpareMobile contains the number, or Phone
            // equals it; requiring B.Deleted drops consumers without an address row.
            List<dynamic> infos = csc.GetDynamicList(ParamQuery.Instance().Select("B.ID,B.ConsumerID,B.Province,B.City,B.Town,B.DetailAddress,B.ProvinceName,B.CityName,B.TownName,B.Address")
                .From(@"sms_Consumer A left join sms_ConsumerAddress B On B.ConsumerID=A.ConsumerID")
                .AndWhere("B.Deleted", 0).AndWhere("A.Deleted", 0).AndWhere("", string.Format(" (A.Mobile like '%{0}%' or A.Tel like '%{0}%' or A.SpareMobile like '%{0}%' or A.Phone='{0}') ", Phone.Replace("'", "''")),Cp.SQL));
            string resultjson = "[";
            if (infos != null && infos.Count > 0)
            {
                foreach (dynamic info in infos)
                {
                    resultjson +="{";
                    resultjson +=" \"Province\":\"" + JsonText(info.Province) + "\"";
                    resultjson +=" , \"City\":\"" + JsonText(info.City) + "\"";
                    resultjson +=" , \"Town\":\"" + JsonText(info.Town) + "\"";
                    resultjson +=" , \"DetailAddress\":\"" + JsonText(info.DetailAddress) + "\"";
                    resultjson +=" , \"ID\":\"" + JsonText(info.ID) + "\"";
                    resultjson +=", \"ConsumerID\":\"" + JsonText(info.ConsumerID) + "\"";
                    resultjson +=", \"ProvinceName\":\"" + JsonText(info.ProvinceName) + "\"";
                    resultjson +=", \"CityName\":\"" + JsonText(info.CityName) + "\"";
                    resultjson +=", \"TownName\":\"" + JsonText(info.TownName) + "\"";
                    resultjson +=", \"Address\":\"" + JsonText(info.Address) + "\" },";
                }
            }
            // Each object ends with "},", so the last comma is trimmed: two rows give
            // "[{...},{...}]", and no rows give "[]".
            resultjson = resultjson.TrimEnd(new char[] { ',' })+"]";
            // Results go under ExtraData, with status 0 even when the array is empty.
            context.Response.Write("{\"data\":1,\"info\":\"ok\",\"status\":0,\"ExtraData\":" + resultjson + "}");
        }

        /// <summary>
        /// Returns escaped text without surrounding quotes, which callers add; null or DBNull
        /// fields become "".
        /// </summary>
        private static string JsonText(object value)
        {
            return HttpUtility.JavaScriptStringEncode(System.Convert.ToString(value) ?? "");
        }

    }
}
