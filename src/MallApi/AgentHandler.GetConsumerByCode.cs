/*
 * Returns one customer's record together with everything tied to it. The customer row is fetched
 * first, and only within the caller's organisation prefix; if it is not found, the reply is a fail
 * and nothing else runs. Otherwise retail bills reached through the customer's addresses are
 * collected, newest first, and each carries its own goods list. Device serials and follow-up
 * records are then read by the same ConsumerID. All four are serialized as one object.
 */
using Bralera.Core;
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : Bralera.Web.WebAPI.API.BaseHandler
    {
        /// <summary>
        /// 显示客户详情根据id
        /// </summary>
        public void GetConsumerByCode(HttpContext context, SecureWorker user)
        {
            string ConsumerID = context.Request["ConsumerID"];
            var consumers = new sms_ConsumerService().GetDynamic(ParamQuery.Instance()
                                                .Select("b.ProvinceName,b.CityName,b.TownName,b.ZoneName,A.Name,A.ConsumerID,A.Status,A.CreateDate,A.RVPerson,A.Tel,A.Mobile,B.Address,B.DetailAddress,A.Remark,A.InterestedDegree,A.InterestedCategoriesCode,A.InterestedCategoriesText")
                                                .From("[dbo].[sms_Consumer] A left join sms_ConsumerAddress b on a.ConsumerID = b.ConsumerID and b.Deleted != '2'")
                                                .AndWhere("A.ConsumerID", ConsumerID).AndWhere("A.Organize", user.OrganizeCode, Cp.StartWith).OrderBy("b.ID desc"), true);
            if (consumers == null)
            {
                // This rejection uses code "0" and the same status as the other handlers'
                // failures.
                APIUtility.AjaxFail("0", "客户档案信息错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The date becomes text here, so later code sees a string, not a DateTime.
            consumers.CreateDate = consumers.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
            List<object> listnew = new List<object>();
            // Bills are tied to the customer only through the address table, so a bill whose
            // address row is missing is left out.
            var servicearchives = new psi_retailsalesService().GetDynamicList(ParamQuery.Instance()
                .Select(@"D.Name,D.Mobile, A.BillNo,A.CreateDate,c.text as PayStatus,B.ProvinceName,B.CityName,B.TownName,B.ZoneName,B.DetailAddress ")
                .From("psi_retailsales A left join sms_ConsumerAddress B on A.ConsumerAddressId=B.ID left join sys_code c  on A.PayStatus=C.Code left join sms_Consumer D on B.ConsumerID=D.ConsumerID ")
                .AndWhere("B.ConsumerID", ConsumerID).OrderBy("A.CreateDate desc"));
            if (servicearchives.Count > 0)
            {
                foreach (var item in servicearchives)
                {
                    // Each bill costs one more query, so the query count grows with the number of
                    // bills.
                    List<dynamic> productslist = new sys_organizeService().GetDynamicList(ParamQuery.Instance()
                        .Select("B.Pic,A.SerialNum,B.MaterialName as Name ,B.Model,D.Text Brand,H.Text as UsedTypeName")
                        .From("psi_retailsalesGoods A inner join psi_retailsales C on A.BillNo=C.BillNo left join sms_material B on B.MaterialCode = A.GoodNo left join sys_code D on B.UsedBrand = D.Code  left join sys_code H on B.UsedType = H.Code")
                        .AndWhere("A.BillNo", item.BillNo));
                    foreach (var mm_item in productslist)
                    {
                        if (!string.IsNullOrEmpty(mm_item.Pic))
                        {
                            // The replace is case-sensitive: "/Upload/p/a.jpg" becomes the
                            // ProductImg base plus "/p/a.jpg", but a "/upload" path keeps its
                            // segment.
                            mm_item.Pic = ZConfig.GetOtherConfigString("ProductImg") + mm_item.Pic.Replace(@"/Upload", "");
                        }
                    }
                    var providename = item.ProvinceName;
                    var cityname = item.CityName;
                    var townname = item.TownName;
                    var zonename = item.ZoneName;
                    var billno = item.BillNo;
                    var createdata = item.CreateDate;
                    var paystatus = item.PayStatus;
                    var name = item.Name;
                    var mobile = item.Mobile;
                    var detailaddress = item.DetailAddress;
                    // The fields are copied into lower-case member names, which become the keys in
                    // the JSON reply.
                    var newobj = new
                    {
                        provincename = providename,
                        cityname = cityname,
                        townname = townname,
                        zonename = zonename,
                        billno = billno,
                        createDate = createdata,
                        status = paystatus,
                        name = name,
                        mobile = mobile,
                        detailaddress = detailaddress,
                        productslist = productslist
                    };
                    listnew.Add(newobj);
                }
            }
            //获得序列号
            var LoginDeviceObj = new sms_DeviceRecordService().GetMyDevicesByConsumerID(ConsumerID);
            //获得关注记录
            var followObj = new gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance()
                .Select("*").From(" gc_InterestedFollow ").AndWhere("ConsumerID", ConsumerID));
            // The reply always has all four members; lists with no rows are serialized empty
            // rather than left out.
            var newObjNw = new
            {
                conSumerList = consumers,
                servicearchiveslist = listnew,
                LoginDeviceObj = LoginDeviceObj,
                followObj = followObj
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(newObjNw), "操作成功", context);
        }
    }
}
