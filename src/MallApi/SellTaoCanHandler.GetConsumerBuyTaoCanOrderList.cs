/*
 * Looks up a consumer's paid package sales orders by a keyword matched against contact fields,
 * with an optional brand filter. Each row then gets full image addresses built from a configured
 * base, and the list is returned as a JSON success response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 有自己的订单
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        public void GetConsumerBuyTaoCanOrderList(HttpContext context)
        {

            string keyword = context.Request["KeyWords"];
            if (string.IsNullOrEmpty(keyword))
            {
                // A missing or empty keyword ends the request with a NotAcceptable failure before
                // any query runs.
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Doubling single quotes lets the keyword sit inside the quoted SQL literals below;
            // for example, O'Neil becomes O''Neil.
            string safeKeyword = keyword.Replace("'", "''");

            // The keyword is matched in two ways: partially against mobile, tel and name, and
            // exactly against phone, spare mobile and consumer ID.
            ParamQuery pq = ParamQuery.Instance()
                .Select(@"A.BillNo,A.DeviceNo,isnull(A.ispay,0) ispay,G.LimitedTime,isnull(G.MaterialName,Q.ProductName)  TaocanName,G.pic as TaocanPic,'' as BrandPic,E.Code as UsedBrandCode,G.MaterialName as TaocanName,G.pic as TaocanPic,C.MaterialName,C.Model,D.SerialNum as SerialNum2,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,I.text as Specifications,C.Pic")
                .From(@"psi_salesOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
                                            left join sms_DeviceRecord D on D.DeviceNo=A.DeviceNo
                                            left join sms_material C on C.MaterialCode=D.ProductCode
                                            left join sys_code E on E.Code=C.UsedBrand 
                                            left join sms_ConsumerAddress F on F.ID=D.ConsumerAddressId
                                            left join psi_salesOrderGoods H on H.BillNo=A.BillNo
                                            left join sms_material G on G.MaterialCode=H.ProductCode 
                                            left join sys_code I on G.UsedType=I.Code
                                            left join sms_consumerProduct Q on Q.SaleOrderID=A.BillNo

")
                .AndWhere("", String.Format("(B.Mobile like '%{0}%' or B.Tel like '%{0}%' or B.Phone='{0}'  or B.SpareMobile='{0}' or B.Name like '%{0}%' or B.ConsumerID='{0}')", safeKeyword), Cp.SQL)
                .OrderBy(" OrderDate desc");
            var brand= context.Request["Brand"];
            // The brand filter is added only when a Brand value is given.
            if (!string.IsNullOrEmpty(brand)) pq.AndWhere("C.UsedBrand", brand);
                // The IsPay filter is added whatever the brand, so only paid orders are returned.
                pq.AndWhere("A.IsPay","1");


            List<object> orderList = new sms_consumerProductService().GetDynamicList(pq);
            string url = ZConfig.GetOtherConfigString("ProductImg");

            List<object> dy = new List<object>();
           
                foreach (dynamic dyitem in orderList)
                {
                    if (!string.IsNullOrEmpty(dyitem.Pic))
                    {
                        // With base "B/Upload" and Pic "/Upload/p/1.jpg", the result is
                        // "B/Upload/p/1.jpg".
                        dyitem.Pic = url + dyitem.Pic.Replace("/Upload", "");
                    }
                    if (!string.IsNullOrEmpty(dyitem.TaocanPic))
                    {
                        // Here "/Upload" is stripped from both parts, so the same values give
                        // "B/p/1.jpg".
                        dyitem.TaocanPic = url.Replace("/Upload", "") + dyitem.TaocanPic.Replace("/Upload", "");
                    }
                    // Only brand codes 206 and 2155 get a fixed logo path; other rows keep the
                    // empty BrandPic from the select.
                    if (dyitem.UsedBrandCode == "206")
                    { dyitem.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/qinyuan.png"; }
                    else if (dyitem.UsedBrandCode == "2155")
                    { dyitem.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/oulin.png"; }
                    dy.Add(dyitem);
                }
                // The rows are serialized with JsonAllStringConvert and sent as the success
                // payload.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dy), "操作成功！", context);
            
        }
    }
}
