/*
 * Exposes product-list, product-detail and showcase-image endpoints, chosen by the api key. Each
 * request is first passed to VerifyRequest, which runs checkParam and, on error, writes a 403
 * itself. Each action then serializes its result to JSON through AjaxSuccess. Unknown keys get
 * 501.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Web.WebAPI.API;
using System.Net;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public class IntegralShopHandler : MallBaseHandler
    {
        protected override void HandleHttpGET(string apiKey, HttpContext context, string sign)
        {
            switch (apiKey)
            {
                case "GetProductsList":
                    // All three parameters are optional (flag 0) but are still part of the
                    // signature.
                    if (VerifyRequest(new Dictionary<string, int> { { "pageSize", 0 }, { "pageNum", 0 }, { "Type", 0 } }, context, sign))
                        this.GetProductsList(context);
                    break;
                case "GetProductsDetailInfo":
                    if (VerifyRequest(new Dictionary<string, int> { { "ProductsNo", 0 } }, context, sign))
                        this.GetProductsDetailInfo(context);
                    break;
                case "GetProductsPictureList":
                    // With no parameters, the expected sign is the hash of the suffix alone, the
                    // same for every call.
                    if (VerifyRequest(new Dictionary<string, int>(), context, sign))
                        this.GetProductsPictureList(context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// On failure the response is already written, so callers only need to skip the action.
        /// </summary>
        private bool VerifyRequest(Dictionary<string, int> dir, HttpContext context, string sign)
        {
            string error = checkParam(dir, context, sign);
            if (string.IsNullOrEmpty(error)) return true;
            APIUtility.AjaxFail("0", error, HttpStatusCode.Forbidden, context);
            return false;
        }
        /// <summary>
        /// 获取商品列表
        /// </summary>
        public void GetProductsList(HttpContext context)
        {
            // A missing, zero or non-numeric pageSize becomes 20, e.g. pageSize=abc gives 20.
            // Negative values pass through unchanged. pageNum falls back to 1 the same way.
            int pageSize = CheckNum(context.Request["pageSize"]) == 0 ? 20 : CheckNum(context.Request["pageSize"]);
            int pageNum = CheckNum(context.Request["pageNum"]) == 0 ? 1 : CheckNum(context.Request["pageNum"]);
            // Type is forwarded as is and may be null.
            string ProductType = context.Request["Type"];
            var SaleProductsList = new sms_SellProductsService().GetShopProductInfo(pageNum, pageSize, ProductType);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(SaleProductsList), "操作成功", context);
        }
        /// <summary>
        /// 获取商品详情
        /// </summary>
        public void GetProductsDetailInfo(HttpContext context)
        {
            // ProductsNo is optional in verification, so it may be null here.
            string ProductsNo= context.Request["ProductsNo"];
            var ProductsList = new sms_SellProductsService().GetProductsDetailInfo(ProductsNo);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ProductsList), "操作成功", context);
        }

        /// <summary>
        /// 商城展示图片
        /// </summary>
        public void GetProductsPictureList(HttpContext context)
        {
            List<string> ImgList = new List<string>();
            // Looks up the HeadImage field of an announcement whose type is ShopTurnPic.
            dynamic AnnouncementList = new sms_AnnouncementService().GetDynamic(ParamQuery.Instance().Select("HeadImage").AndWhere("AnnouncementType", "ShopTurnPic"), true);
            if (AnnouncementList != null)
            {
                string sss = AnnouncementList.HeadImage;
                if (!string.IsNullOrEmpty(sss))
                {
                    // The field is a '|'-separated list. Each item loses "../../Upload" and gets
                    // the ProductImg setting as a prefix, e.g. base B and "../../Upload/a.jpg"
                    // give "B/a.jpg". An empty segment yields just B.
                    string[] img = sss.Split('|');
                    foreach (var item in img)
                    {
                        ImgList.Add(ZConfig.GetOtherConfigString("ProductImg") + item.Replace("../../Upload", ""));
                    }
                }
            }

            // When no announcement or image exists, an empty list is returned.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ImgList), "操作成功", context);
        }


    }
}
