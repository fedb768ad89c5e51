/*
 * Searches a consumer's paid package orders by a keyword and returns each order with a breakdown
 * of its goods as JSON. One joined query finds the order rows whose consumer matches the keyword,
 * optionally narrowed by brand. Image paths on those rows are then rewritten with the configured
 * ProductImg prefix. For each row the code loads the sales order and the consumer product by bill
 * number, then builds a goods list from point-warehouse entries or, if there are none, from the
 * product goods of the ordered material. Each goods line gets its material name, unit, used count,
 * remaining count and install dates.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 产品接口
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// 获取消费者购买的套餐根据输入关键字查询
        /// </summary>
        public void GetConsumerBuyTaoCanAndFilterList(HttpContext context)
        {
            // Mobile is the free-text keyword; without it the request fails with NotAcceptable and
            // no query runs.
            string mobile = context.Request["Mobile"];
            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            ParamQuery pq = ParamQuery.Instance();
            // BrandPic is selected as an empty placeholder and is filled in per row further down.
            pq.Select("G.Introduce,G.SalePrice,Q.ServiceTimes,Q.SerialNum,A.BillNo,A.DeviceNo,isnull(A.ispay,0) ispay,G.LimitedTime,isnull(G.MaterialName,Q.ProductName)  TaocanName,G.pic as TaocanPic,'' as BrandPic,E.Code as UsedBrandCode,G.MaterialName as TaocanName,G.pic as TaocanPic,C.MaterialName,C.Model,D.SerialNum as SerialNum2,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,I.text as Specifications,C.Pic")
                .From(@"psi_salesOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
                                            left join sms_DeviceRecord D on D.DeviceNo=A.DeviceNo
                                            left join sms_material C on C.MaterialCode=D.ProductCode
                                            left join sms_ConsumerAddress F on F.ID=D.ConsumerAddressId
                                            left join psi_salesOrderGoods H on H.BillNo=A.BillNo
                                            left join sms_material G on G.MaterialCode=H.ProductCode 
                                            left join sys_code E on E.Code=G.UsedBrand 
                                            left join sys_code I on G.UsedType=I.Code
                                            left join sms_consumerProduct Q on Q.SaleOrderID=A.BillNo")
                .AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Tel like '%{0}%' or B.Phone='{0}'  or B.SpareMobile='{0}' or B.Name like '%{0}%' or B.ConsumerID='{0}')", mobile.Replace("'", "''")),Cp.SQL)
                .OrderBy(" OrderDate desc");
            string Brand = context.Request["Brand"];
            if (!string.IsNullOrEmpty(Brand))
            {
                // The brand filter tests C (the device's material), whereas UsedBrandCode and
                // BrandPic come from G (the ordered material).
                pq.AndWhere("C.UsedBrand", Brand);
            }

            pq.AndWhere("A.IsPay", "1");
            
            List<object> all = new sms_consumerProductService().GetDynamicList(pq);

            string ProductImg = ZConfig.GetOtherConfigString("ProductImg");
      
            List<object> ll = new List<object>();
            foreach (dynamic d in all)
            {
                // Pic keeps the full ProductImg prefix, but TaocanPic also drops "/Upload" from
                // the prefix. With prefix "P/Upload" and stored path "/Upload/a.jpg", Pic becomes
                // "P/Upload/a.jpg" and TaocanPic becomes "P/a.jpg".
                if (!string.IsNullOrEmpty(d.Pic))
                {
                    d.Pic = ProductImg + d.Pic.Replace("/Upload", "");
                }

                if (!string.IsNullOrEmpty(d.TaocanPic))
                {
                    d.TaocanPic = ProductImg.Replace("/Upload", "") + d.TaocanPic.Replace("/Upload", "");
                }

                // Only these two brand codes get a fixed image; any other code leaves BrandPic
                // empty.
                if(d.UsedBrandCode=="206")
                {
                    d.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/qinyuan.png";
                }else if (d.UsedBrandCode == "2155")
                {
                    d.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/oulin.png";
                }

                ll.Add(d);
            }
            List<object> all2 = new List<object>();
            foreach (dynamic d in ll)
            {
                string BillNo = d.BillNo;
                dynamic m = new psi_salesOrderService().GetDynamic(ParamQuery.Instance().Select("*").From("psi_salesOrder").AndWhere("BillNo", BillNo),true);
                dynamic r = new sms_consumerProductService().GetDynamic(ParamQuery.Instance().Select("*").From("sms_consumerProduct").AndWhere("SaleOrderID", BillNo), true);

                string DeviceNo = context.Request["DeviceNo"];
                dynamic mm;
                // If any row has no BillNo or no matching order, the response is a bare success
                // code "1" and the method returns, so no list is sent for any row.
                if (string.IsNullOrEmpty(BillNo) || m==null)
                {
                    APIUtility.AjaxSuccess("1", "操作成功！", context);
                    return;
                }

                // When r is null, this empty object is what gets paired with the row as OrderInfo.
                mm =new ExpandoObject();
                if (r != null)
                {
                    string SerialNum = r.SerialNum;
                    // Entries are grouped by goodno, UnitPrice and Num under the consumer
                    // product's SerialNum, so Num and FTotalNum both hold the group's row count.
                    mm = new sms_ConsumerPointWarehouseService().GetDynamicList(ParamQuery.Instance().Select("count(*) Num, count(*) FTotalNum,Goodno as MaterialCode,UnitPrice SalePrice,'' as MaterialName,'' as Unit,'0' AS UsedNum,'0' AS FOtherNum ").From(string.Format("dbo.sms_ConsumerPointWarehouse where billno='{0}' group by goodno,UnitPrice,Num", (SerialNum ?? "").Replace("'", "''"))));
                    // Fallback: find the ordered material through the order's goods, then list
                    // that material's non-deleted product goods with their stored Num.
                    if (mm.Count == 0)
                    {
                        dynamic material = new sms_materialService().GetDynamic(ParamQuery.Instance().From("sms_material A left join psi_salesOrderGoods B on B.ProductCode=A.MaterialCode").Select("A.MaterialCode,A.MaterialName,A.ServiceTimes,A.LimitedTime,A.SalePrice,A.BindSecuritys").AndWhere("B.BillNo", m.BillNo));
                        if (material != null)
                        {
                            mm = new sms_productGoodsService().GetDynamicList(ParamQuery.Instance().Select("B.SalePrice,B.MaterialCode,C.text as MaterialName,B.Unit,A.Num,'0' AS UsedNum,A.Num AS FTotalNum,'0' AS FOtherNum ").From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo left join sys_code C on B.UsedType=C.Code").AndWhere("A.BillNo", material.MaterialCode).AndWhere("A.deleted", 0));
                        }
                    }
                }

                if (r != null)
                {
                    // Entries with status 811 under the same serial number are the ones counted as
                    // used below.
                    List<object> pointList = new sms_productGoodsService().GetDynamicList(ParamQuery.Instance().Select("*").From("sms_ConsumerPointWarehouse").AndWhere("billno", r.SerialNum).AndWhere("status", 811));
                    foreach (dynamic r3 in mm)
                    {
                        string MaterialCode = r3.MaterialCode;
                        dynamic sm = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("MaterialName,c.text Unit").From(" sms_material A left join sys_code C on A.Unit=C.Code ").AndWhere("MaterialCode", MaterialCode),true);
                        if (sm != null)
                        {
                            r3.MaterialName = sm.MaterialName;
 
                            r3.Unit = sm.Unit??"支";
                        }
                        // FTotalNum must take the integer before Num is turned into display text.
                        // For example, Num 3 gives FTotalNum 3 and Num "3个".
                        r3.FTotalNum = (int)r3.Num;
                        r3.Num = ((int)r3.Num).ToString() + "个";
                        r3.UsedNum = 0;

                        List<object> l4dd = new List<object>();
                        foreach (dynamic ll4 in pointList)
                        {
                            // Spaces are stripped from GoodNo before the comparison. Each match
                            // adds one to UsedNum and records that entry's install date.
                            if (r3.MaterialCode == ll4.GoodNo.Replace(" ", ""))
                            {
                                r3.UsedNum = r3.UsedNum + 1;
                                l4dd.Add(new { InstallDate = ll4.InstallDate });
                            }
                        }

                        // For example, 3 in total with 1 matching entry gives UsedNum 1 and
                        // FOtherNum 2.
                        r3.FOtherNum = r3.FTotalNum - r3.UsedNum;
                        r3.UsdeDateList = l4dd;
                    }
                }

                // The BillNo field carries the whole order row, not just the bill number string.
                all2.Add(new { BillNo = d, OrderInfo = mm });
            }
            // The serialized list is returned as the data of a success response.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(all2), "操作成功！", context);
        }
    }
}
