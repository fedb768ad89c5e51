/*
 * Finds the devices of a customer by a keyword and returns them as JSON, grouped by detail
 * address. The keyword must exactly match a contact field, the name or the consumer ID in
 * sms_Consumer. Device rows are joined with material, brand code and address data. Rows that share
 * an address become one entry, headed by the first row's consumer details. When nothing is grouped
 * and the master setting IsConsumerHaveDevice is "false", the consumer record alone is returned
 * with an empty device list, and DataType changes from "DeviceInfo" to "ConsumerInfo".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler : BaseHandler
    {
        public void GetConsumerDeviceList(SecureWorker user, HttpContext context)
        {
           string KeyWords = context.Request["KeyWords"];
            // A missing or empty keyword ends the call here with a failure response, so both
            // queries below always have a keyword to match.
            if (string.IsNullOrEmpty(KeyWords))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Doubling single quotes lets the keyword sit inside the quoted literals of the
            // string-formatted conditions below.
            string SafeKeyWords = KeyWords.Replace("'", "''");
            var pq = ParamQuery.Instance().Select(@"A.ConsumerID,A.DeviceNo,A.ProductCode,C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,E.Code as UsedBrandCode,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
                .From(@"sms_DeviceRecord A 
left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_material C on C.MaterialCode=A.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId");
            if (!string.IsNullOrEmpty(KeyWords))
            {
                pq.AndWhere("", string.Format("(B.Mobile = '{0}' or B.Tel = '{0}' or B.Phone='{0}' or B.SpareMobile='{0}' or B.Name='{0}' or B.ConsumerID='{0}')", SafeKeyWords), Cp.SQL);
            }
            var DeviceRecordList=new sms_DeviceRecordService().GetDynamicList(pq);
            string ProductImg = ZConfig.GetOtherConfigString("ProductImg");
            Dictionary<string, List<dynamic>> DeviceList = new Dictionary<string, List<dynamic>>();
            List<dynamic> ConsumerDeviceList = new List<dynamic>();
            foreach (var item in DeviceRecordList)
            {
                string Pic = item.Pic;
                if (!string.IsNullOrEmpty(Pic))
                {
                    // The picture path is moved under the configured ProductImg prefix and
                    // "/Upload" is removed; for example, prefix "img" and Pic "/Upload/p/a.png"
                    // give "img/p/a.png".
                    item.Pic = ProductImg + Pic.Replace("/Upload","");
                }
                List<dynamic> DeviceInfo = new List<dynamic>();
                // Rows with no detail address are dropped, so a consumer whose devices all lack an
                // address yields no entry and can reach the fallback below.
                if (!string.IsNullOrEmpty(item.DetailAddress))
                {
                    if (!DeviceList.ContainsKey(item.DetailAddress))
                    {
                        DeviceInfo.Add(item);
                        DeviceList.Add(item.DetailAddress, DeviceInfo);
                    }
                    else
                    {
                        // For an address already seen, DeviceInfo is replaced by the list stored
                        // under that address, so the row is appended to the existing group.
                        DeviceList.TryGetValue(item.DetailAddress, out DeviceInfo);
                        DeviceInfo.Add(item);
                    }
                }
            }
            foreach (var item in DeviceList)
            {
                // Consumer ID, mobile and name come from the group's first row, so when several
                // consumers match the keyword, their devices at one shared address appear under
                // whichever consumer came first.
                var t = new
                {
                    DetailAddress = item.Key,
                    ConsumerID = item.Value[0].ConsumerID,
                    Mobile = item.Value[0].Mobile,
                    Name = item.Value[0].Name,
                    DeviceList = item.Value
                };
                ConsumerDeviceList.Add(t);
            }

            string DataType = "DeviceInfo";
            Dictionary<string, object> requestData = new Dictionary<string, object>();
            if (ConsumerDeviceList.Count() == 0)
            {
                // The fallback runs only when no device was grouped, and it needs the setting to
                // equal the exact string "false".
                SiteSettings settings = SettingsManager.GetMasterSettings(false);
                string setting = settings.IsConsumerHaveDevice;
                if (setting == "false")
                {
                    pq = ParamQuery.Instance().Select(@"ConsumerID,Mobile,Name,isnull(DetailAddress,'') as AddressName");
                    if (!string.IsNullOrEmpty(KeyWords))
                    {
                        pq.AndWhere("", string.Format("(Mobile = '{0}' or Tel = '{0}' or Phone='{0}' or SpareMobile='{0}' or Name='{0}' or ConsumerID='{0}')", SafeKeyWords), Cp.SQL);
                    }
                    // A single consumer object is read; when it is null, the list stays empty and
                    // DataType stays "DeviceInfo".
                    var ConsumerObj = new sms_ConsumerService().GetDynamic(pq, true);
                    if (ConsumerObj != null)
                    {
                        ConsumerDeviceList.Add(new
                        {
                            DetailAddress = ConsumerObj.AddressName,
                            ConsumerID = ConsumerObj.ConsumerID,
                            Mobile = ConsumerObj.Mobile,
                            Name = ConsumerObj.Name,
                            DeviceList = new List<dynamic>()
                        });
                        DataType = "ConsumerInfo";
                    }
                }
            }
            // "list" holds the entries, and "DataType" tells the client whether they carry devices
            // or only consumer data.
            requestData.Add("list", ConsumerDeviceList);
            requestData.Add("DataType", DataType);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(requestData), "操作成功！", context);
        }
    }
}
