/*
 * Returns the details of one organization, looked up by the OrganizeCode request parameter, as a
 * JSON success response. A joined query loads the organization with the name of the organization
 * that recommended it. It turns the date into text and replaces the audit-state codes and the
 * practice flag with display labels. A second query takes one transfer application linked to the
 * organization through the warehouse map. If one is found, its goods lines are loaded with image
 * URLs rebuilt; otherwise ApplyInfo is an empty object.
 */
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using System.Collections.Generic;
using Bralera.Web.WebAPI.API;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void GetOrganizeDetailByOrganizeCode(HttpContext context, SecureWorker Secureuser)
        {
            var OrganizeCode = context.Request["OrganizeCode"];

            // The left join keeps the organization when it has no recommending organization, and
            // aliasing B.OrganizeName as RecommandOrganize keeps it apart from A's own name.
            var data = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("A.PointManageMan,A.PointManageTel,A.AuditState,A.CreateDate,A.OrganizeName,A.PointAddress,A.Industry,A.IsPractice,B.OrganizeName as RecommandOrganize,A.PicUrl").From("sys_organize A left join sys_organize B on A.RecommandOrganize=B.OrganizeCode").AndWhere("A.OrganizeCode", OrganizeCode), true);
            // Assumes the query found a row; the dynamic field is overwritten with a formatted
            // string, for example "2023-05-01 08:30:00".
            data.CreateDate = data.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
            // States "0" and "1" share one label; any other value is left as stored.
            if (data.AuditState == "0" || data.AuditState == "1")
            {
                data.AuditState = "待审核";
            }
            else if (data.AuditState == "2")
            {
                data.AuditState = "准经销商";
            }
            else if (data.AuditState == "3")
            {
                data.AuditState = "经销商";
            }
            // Only a plain true or false is relabelled; null leaves the field unchanged.
            if (data.IsPractice == false)
            {
                data.IsPractice = "是";
            }
            else if (data.IsPractice == true)
            {
                data.IsPractice = "否";
            }
            // TOP(1) returns a single application even if several of the organization's warehouses
            // have applications.
            var item = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("TOP(1) A.BillNo,A.CreateDate,A.AuditState").From("psi_Transfersapply A left join sys_warehouseOrganizeMap B on A.Warehouse=b.WarehouseCode").AndWhere("B.OrganizeCode", OrganizeCode), true);
            if (item != null) {
                // Only "passed" gets the audited label; every other state, null included, gets the
                // other label.
                if (item.AuditState == "passed") {
                    item.AuditState = "已审核";
                }
                else
                {
                    item.AuditState = "未审核";
                }
                List<object> BillNolist = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select("A.Money,A.Num, B.MaterialName ,A.Model, B.FactoryCode, B.CompanyCode, B.Pic").From("psi_transfersapplyGoods A left join sms_material B on B.MaterialCode = A.GoodNo").AndWhere("A.BillNo", item.BillNo));
                foreach (dynamic itemList in BillNolist)
                {
                    // Removes every "Upload" from the stored path and prefixes the configured
                    // ProductImg base, so "Upload/a.jpg" becomes base + "/a.jpg".
                    itemList.Pic = ZConfig.GetOtherConfigString("ProductImg") + itemList.Pic.Replace("Upload","");
                }
                var resModel = new
                {
                    OrganizeInfo = data,
                    ApplyInfo = new
                    {
                        BillNo = item.BillNo,
                        CreateDate = item.CreateDate,
                        AuditState = item.AuditState,
                        BillNoList = BillNolist
                    }
                };

                APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(resModel), "操作成功", context);
            }
            else
            {
                // An empty object keeps the ApplyInfo key in the response when no application
                // exists.
                var resModel = new
                {
                    OrganizeInfo = data,
                    ApplyInfo = new { }
                };
                APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject( resModel), "操作成功", context);
            }
        }
    }
}
