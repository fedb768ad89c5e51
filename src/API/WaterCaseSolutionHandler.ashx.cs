/*
 * Serves a paged product list for a mall page, read from the request. Optional filters go on a
 * query over materials joined to codes, the page is fetched, and picture and introduction paths
 * are rewritten to a configured image prefix before the result is returned as JSON.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using System.Net;



namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        protected void GetProductIntroduceQuery(HttpContext context)
        {
            try
            {
                string MaterialName = context.Request["MaterialName"];
                string Code = context.Request["Code"];
                string pageSize = context.Request["pageSize"]; //读取每页显示条数
                string pageIndex = context.Request["pageNum"]; //读取是第几页数据

                // When CheckNum gives 0, the defaults are 10 rows per page and page 1.
                int PageSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
                int PageIndex = CheckNum(pageIndex) == 0 ? 1 : CheckNum(pageIndex);

                ParamQuery pquery = new ParamQuery();
                pquery.Select("MaterialCode,MaterialName,Model,Pic,Introduce").From("sms_material m left join sys_code c on m.UsedType = c.Code")
                  .AndWhere("IsMallUsed", true).AndWhere("c.IsDefault", true);

                if (!string.IsNullOrEmpty(MaterialName))
                {
                    // Single quotes are doubled so the keyword stays inside the SQL literal below,
                    // e.g. O'Ring becomes O''Ring.
                    string keyword = MaterialName.Trim().Replace("'", "''");
                    // One keyword matches either the name or the model.
                    pquery.AndWhere("MaterialName", "(MaterialName like '%" + keyword + "%' or Model like  '%" + keyword + "%')", Cp.SQL);
                }

                if (!string.IsNullOrEmpty(Code))
                {
                    pquery.AndWhere("UsedType", Code);
                }

                // Rows are paged and sorted newest first by the material's creation date.
                var result = new Areas.Sms.Models.sms_materialService().GetDynamicListWithPaging(pquery.Paging(PageIndex, PageSize).OrderBy("m.CreateDate desc"));

                // A null result skips the path rewriting and is serialized as it is.
                if(result !=null)
                {
                    foreach (var item in result.rows)
                    {
                        if(!string.IsNullOrEmpty(item.Pic))
                        {
                            // Replace is case-sensitive, so Pic is only rewritten for "/Upload"
                            // and Introduce only for "/upload".
                            item.Pic = item.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                        }

                        if (!string.IsNullOrEmpty(item.Introduce))
                        {
                            item.Introduce = item.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                        }
                    }
                }
              

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
            }
            catch (Exception ex)
            {
                // Any exception is returned with status 501 and the full exception text.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }

    }
}
