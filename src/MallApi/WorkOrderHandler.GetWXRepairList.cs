/*
 * Returns one page of repair requests linked to a phone number as JSON. The handler reads the
 * phone and paging parameters and rejects a phone that is not 11 characters long. It then builds a
 * ParamQuery over the repair, device, code and material tables and fetches one page through
 * sms_WXRepairService. Each row is written as a hand-built JSON object inside a fixed response
 * envelope.
 */
namespace Bralera.Web.WebAPI.MallApi {
    using System;
    using System.Net;
    using System.Web;
    using Bralera.Utils;
    using Bralera.Web.WebAPI.API;
    using Bralera.Core;
    using Bralera.Models;

    public partial class WorkOrderHandler : MallBaseHandler
    {

        /// <summary>
        /// 微信绑定维修列表
        /// </summary>
        public void GetWXRepairList(HttpContext context)
        {
            string mobile = context.Request["Phone"].Trim();
            // A missing pageSize defaults to 20 and a missing pageNum defaults to 1. Either value,
            // when present, must parse as an integer.
            int pageSize = (context.Request["pageSize"] == null ? 20 : Convert.ToInt32(context.Request["pageSize"]));
            int pageNum = (context.Request["pageNum"] == null ? 1 : Convert.ToInt32(context.Request["pageNum"]));
            string orderBy = "A.CreateDate desc";

            // Only the length is checked, not whether the characters are digits. The early return
            // is needed because AjaxFail has already written the failure response.
            if (mobile.Length != 11)
            {
                APIUtility.AjaxFail("0", "请绑定手机号码！", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            // Rows match when the phone is either the customer's mobile or the salesman's mobile.
            // Single quotes are doubled so the value stays inside its SQL literal. The left joins
            // keep repairs that have no device record, and for those rows Text and Pic come back
            // null.
            ParamQuery query = ParamQuery.Instance()
                .Select("(case when A.IsPay='1' then '已支付' else '未支付' end) as IsPayName,A.ConsumerName,A.Mobile,A.Model,A.DeviceName,A.CreateDate,A.Address,A.Remark,A.TypeName,Case A.ServiceStatus when '0' then '待处理' when '1' then '已处理' Else '已作废' End as StatusName,A.FilterDetailed,A.Brand,A.ContactMobile,"
                + "A.SaleManName,C.Text,D.Pic")
                .From("sms_WXRepair A left join sms_DeviceRecord B on B.DeviceNo=A.DeviceNo left join sys_code C on C.Code=B.Category left join sms_material D on D.MaterialCode=B.ProductCode")
                .AndWhere("A.Mobile", string.Format("A.Mobile='{0}' or A.SaleManMobile='{0}'", mobile.Replace("'", "''")), Cp.SQL)
                .Paging(pageNum, pageSize).OrderBy(orderBy);

            var entity = new sms_WXRepairService().GetDynamicListWithPaging(query);

            string array = "[";

            // With no rows the loop is skipped and the output is "[]".
            if (entity != null && entity.rows.Count > 0)
            {
                string imgUrl = ZConfig.GetOtherConfigString("ProductImg");

                foreach (var model in entity.rows)
                {

                    // For example, "Upload/x.jpg" becomes the configured ProductImg prefix
                    // followed by "/x.jpg".
                    model.Pic = (model.Pic == null ? "" : imgUrl + model.Pic.Replace("Upload", ""));
                    // CreateDate is the only field not passed through JsonText, so it is written
                    // using its default string form.
                    array += "{ \"ConsumerName\":\"" + JsonText(model.ConsumerName == null ? "" : model.ConsumerName) + "\" , "
                        + "\"Mobile\":\"" + JsonText(model.Mobile) + "\" , " + "\"DeviceName\":\"" + JsonText(model.DeviceName == null ? "" : model.DeviceName) + "\" , "
                        + "\"Model\":\"" + JsonText(model.Model == null ? "" : model.Model) + "\" , "
                        + "\"CreateDate\":\"" + model.CreateDate + "\", "
                        + "\"Address\":\"" + JsonText(model.Address == null ? "" : model.Address) + "\", "
                        + "\"Remark\":\"" + JsonText(model.Remark == null ? "" : model.Remark) + "\", "
                        + "\"TypeName\":\"" + JsonText(model.TypeName) + "\", "
                        + "\"StatusName\":\"" + JsonText(model.StatusName) + "\", "
                        + "\"FilterDetailed\":\"" + JsonText(model.FilterDetailed == null ? "" : model.FilterDetailed) + "\", "
                        + "\"Brand\":\"" + JsonText(model.Brand) + "\" , "
                        + "\"ContactMobile\":\"" + JsonText(model.ContactMobile == null ? "" : model.ContactMobile) + "\" , "
                        + "\"SaleManName\":\"" + JsonText(model.SaleManName == null ? "" : model.SaleManName) + "\" , "
                        + "\"Text\":\"" + JsonText(model.Text) + "\" , "
                        + "\"Pic\":\"" + JsonText(model.Pic) + "\" },";
                }
            }
            // Each object ends with a comma, so the final trailing comma is removed before the
            // array is closed.
            array = array.TrimEnd(',') + "]";

            context.Response.Write("{\"data\":1,\"info\":\"ok\",\"status\":0,\"ExtraData\":" + array + "}");
        }
    }

}
