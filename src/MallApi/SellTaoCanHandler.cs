/*
 * Routes mall API requests by their key to handler methods of this class, with most operations on
 * GET and only the storage submit and delete operations on POST, and any other key answered with
 * Not Implemented. The consumer product search looks up a consumer's products by a keyword and an
 * optional brand, joining device, material, address, sales order and code tables. It then drops
 * expired entries, turns stored image paths into full addresses using a configured host, and picks
 * a brand image from the brand code before sending the rows back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        /// <summary>
        /// Dispatches a GET request by exact, case-sensitive match on apiKey; each case hands the
        /// whole HttpContext to one handler, which writes its own response.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "GetMoneyStorage":
                    GetMoneyStorage(context);

                    break;
                case "GetTaoCanList":
                    GetCaoTanList(context);
                    break;
                case "GetWithdrawalStorageList":
                    GetWithdrawalStorageList(context);
                    break;
                case "GetConsumerStorageLogList":
                    GetConsumerStorageLogList(context);
                    break;
                case "SubmitMicroStoragePay":
                    SubmitMicroStoragePay(context);
                    break;
                case "GetConsumerStorageLog":
                    GetConsumerStorageLog(context);
                    break;
                case "GetTaoCanTypeList":
                    GetTaoCanTypeList(context);
                    break;
                case "SubmitConsumerStorageLog":
                    SubmitConsumerStorageLog(context);
                    break;
                case "SubmitTaoCanInfo":
                    SubmitTaoCanInfo(context);
                    break;
                case "SubmitMicroConsumerStorageLog":
                    SubmitMicroConsumerStorageLog(context);
                    break;
                case "SubmitMicroWithdrawalStorage":
                    SubmitMicroWithdrawalStorage(context);
                    break;
                case "PayMicroConsumerStorageLog":
                    PayMicroConsumerStorageLog(context);
                    break;
                case "SubmitMicroTaoCanInfo":
                    SubmitMicroTaoCanInfo(context);
                    break;
                case "SubmitMicroTaoCanInfoYouSa":
                    SubmitMicroTaoCanInfoYouSa(context);
                    break;
                case "PayMicroTaoCanInfoYouSa":
                    PayMicroTaoCanInfoYouSa(context);
                    break;
                case "PayMicroTaoCanInfo":
                    PayMicroTaoCanInfo(context);
                    break;
                case "GetHistoryCostList":
                    GetHistoryCostList(context);
                    break;
                case "GetComboList":
                    GetComboList(context); break;

                case "GetDealContent": GetDealContent(context); break;
                case "SubmitWXRepairOrder": SubmitWXRepairOrder(context); break;
                case "PayUserWorkSheet": PayUserWorkSheet(context); break;
                case "PayMicroUserWorkSheet": PayMicroUserWorkSheet(context); break;
                case "PayOfflineWorkSheet": PayOfflineWorkSheet(context); break;
                case "PayLeftMoneyWorkSheet": PayLeftMoneyWorkSheet(context); break;
                case "GetUserPayMoney": GetUserPayMoney(context);break;
                case "GetConsumerComboList":
                    GetConsumerComboList(context);break;
                case "GetConsumerBuyTaoCanOrderList":
                    GetConsumerBuyTaoCanOrderList(context);
                    break;
                case "GetConsumerComboListByDeviceNo":
                    GetConsumerComboListByDeviceNo(context);
                    break;
                case "GetConsumerDeviceList":
                    GetConsumerDeviceList(context);
                        break;
                case "GetConsumerDeviceComboList":
                    GetConsumerDeviceComboList(context);
                    break;
                case "GetConsumerComboBuyInfo":
                    GetConsumerComboBuyInfo(context); break;
                case "GetConsumerDeviceComboList1":
                    GetConsumerDeviceComboList1(context);break;
                case "GetConsumerBuyTaoCanAndFilterList":
                    GetConsumerBuyTaoCanAndFilterList(context);
                    break;
                default:

                    // Any key not listed above gets a failure with code "0" and HTTP 501, so
                    // adding a GET operation means adding a case here.
                    APIUtility.AjaxFail("0", "Not Implemented!",
                                        HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// POST accepts only the two storage operations; a GET key sent by POST falls to the same
        /// 501 failure.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "SubmitStorage":
                    SubmitStorage(context);
                    break;
                case "DeleteStorage":
                    DeleteStorage(context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!",
                                        HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        /// <summary>
        /// 查询消费者C端账户中的所有产品
        /// </summary>
        /// <param name="context"></param>
        public void GetConsumerComboList(HttpContext context)
        {
            //按照消费者手机号、姓名或编号查询
            string keyword = context.Request["KeyWords"];
            // A missing or empty keyword is rejected with code "-1" and HTTP 406 before any query
            // runs, so this search never returns every consumer's products.
            if (string.IsNullOrEmpty(keyword))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Doubles each single quote so the keyword stays inside the quoted literals of the
            // filter below, e.g. O'Neil becomes O''Neil.
            string safeKeyword = keyword.Replace("'", "''");

            // Starts from consumer product rows and left-joins their consumer, device record, the
            // device's product material, brand code, address, package material, sales order and
            // usage-type code, so rows survive even when a joined record is absent. ispay falls
            // back to 0 when no sales order matches SaleOrderID. The keyword is matched partly
            // against mobile, telephone or name, or exactly against phone or consumer ID.
            ParamQuery q = ParamQuery.Instance()
                .Select("A.SaleOrderID,A.DeviceNo,isnull(H.ispay,0) ispay,A.EndDate,A.SerialNum,G.LimitedTime,G.MaterialName as TaocanName,G.pic as TaocanPic,'' as BrandPic,E.Code as UsedBrandCode,G.MaterialName as TaocanName,G.pic as TaocanPic," +
                "C.MaterialName,C.Model,D.SerialNum as SerialNum2,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,I.text as Specifications,C.Pic")
                .From(@"sms_consumerProduct A left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_DeviceRecord D on D.DeviceNo=A.DeviceNo
left join sms_material C on C.MaterialCode=D.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sms_ConsumerAddress F on F.ID=D.ConsumerAddressId
left join sms_material G on G.MaterialCode=A.ProductCode left join psi_salesOrder H on H.BillNo=A.SaleOrderID left join sys_code I on G.UsedType=I.Code")
                .AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Tel like '%{0}%' or B.Phone='{0}' or B.Name like '%{0}%' or B.ConsumerID='{0}')", safeKeyword), Cp.SQL);

            //品牌可以按照品牌筛选
            string brand = context.Request["Brand"];
            // The brand filter is optional and adds a condition on the device product's UsedBrand
            // column on top of the keyword filter.
            if (!string.IsNullOrEmpty(brand))
                q.AndWhere("C.UsedBrand", brand);

            // The service returns dynamic rows, which the loop below changes in place before
            // returning them.
            List<object> res = new sms_consumerProductService().GetDynamicList(q);


            //取出所有图片的信息，加上前置域名
            string imgHost = ZConfig.GetOtherConfigString("ProductImg");
            List<object> result = new List<object>();
            foreach (dynamic d in res)
            {
                //过滤已到期的
                DateTime date = d.EndDate;
                // Skips any product whose EndDate is already past at the moment of the request, so
                // expired packages never reach the response.
                if (date < DateTime.Now)
                    continue;

                if (!string.IsNullOrEmpty(d.Pic))
                {
                    string path = d.Pic;
                    // Keeps the host as configured and strips "/Upload" only from the stored path;
                    // with host X/Upload and path /Upload/a.jpg the result is X/Upload/a.jpg.
                    d.Pic = imgHost + path.Replace("/Upload", "");
                }
                if (!string.IsNullOrEmpty(d.TaocanPic))
                {
                    string path1 = d.TaocanPic;
                    // Unlike Pic, "/Upload" is stripped from both host and path; the same host
                    // X/Upload and path /Upload/a.jpg give X/a.jpg.
                    d.TaocanPic = imgHost.Replace("/Upload", "") + path1.Replace("/Upload", "");
                }
                string bpic = d.BrandPic;//这里返回空
                // BrandPic comes from the query as an empty string and is set only for the two
                // brand codes checked here, each mapped to a fixed image under the configured host
                // with "/Upload" removed. Any other brand keeps the empty value.
                if (d.UsedBrandCode == "206")
                {
                    d.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/qinyuan.png";
                }
                else
                {
                    if (d.UsedBrandCode == "2155")
                    {
                        d.BrandPic = ZConfig.GetOtherConfigString("ProductImg").Replace("/Upload", "") + "/MicroAPI/img/oulin.png";

                    }
                }
                result.Add(d);
            }
            // Only the unexpired rows with their rewritten image fields are serialized and
            // returned as a success response.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功！", context);
        }
    }
}
