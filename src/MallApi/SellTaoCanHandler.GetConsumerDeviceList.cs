/*
 * Looks up device records whose consumer matches a request keyword by mobile, tel, phone, name or
 * consumer ID, joining product, brand and address details. It prefixes picture paths with a
 * configured image base, groups the rows by detail address, and writes the groups back as a JSON
 * success response.
 */
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        public void GetConsumerDeviceList(HttpContext context)
        {
            string KeyWords = context.Request["KeyWords"];
            if (string.IsNullOrEmpty(KeyWords))
            {
                // With no keyword, no query runs and the reply carries the literal "1" as its
                // data.
                APIUtility.AjaxSuccess("1", "操作成功！", context);
            }
            else
            {
                // Doubling each apostrophe lets the keyword sit inside the quoted SQL literals
                // below, e.g. O'Neil becomes O''Neil.
                string safeKeyWords = KeyWords.Replace("'", "''");
                ParamQuery sql = ParamQuery.Instance()
                  .Select("A.DeviceNo,A.ProductCode,C.MaterialName,C.Model,A.SerialNum,E.Text as UsedBrand,F.DetailAddress,B.Mobile,B.Tel,B.Name,C.Pic")
                 .From(@"sms_DeviceRecord A 
left join sms_Consumer B on B.ConsumerID=A.ConsumerID  
left join sms_material C on C.MaterialCode=A.ProductCode
left join sys_code E on E.Code=C.UsedBrand 
left join sms_ConsumerAddress F on F.ID=A.ConsumerAddressId")
                 .AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Tel like '%{0}%' or B.Phone='{0}' or B.Name like '%{0}%' or B.ConsumerID='{0}')", safeKeyWords), Cp.SQL);

                List<dynamic> list = new sms_DeviceRecordService().GetDynamicList(sql);
                string ProductImg = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg");
                Dictionary<string, List<dynamic>> jiaju = new Dictionary<string, List<dynamic>>();
                List<dynamic> All = new List<dynamic>();
                foreach (var item in list)
                {
                    if (!string.IsNullOrEmpty(item.Pic))
                    {
                        // For example, "/Upload/a.jpg" becomes ProductImg + "/a.jpg"; rows with an
                        // empty Pic keep it as is.
                        item.Pic = ProductImg + item.Pic.Replace("/Upload", "");
                    }
                    List<dynamic> tmp = new List<dynamic>() ;
                    // A null address maps to "" because a Dictionary throws on a null key; such
                    // rows share one group.
                    string addrKey = (item.DetailAddress as string) ?? "";
                    if (!jiaju.ContainsKey(addrKey))
                    {
                        tmp.Add(item);
                        jiaju.Add(addrKey, tmp);
                    }
                    else
                    {
                        // The key was just checked to exist, so tmp is the stored list and the add
                        // lands in that group.
                        jiaju.TryGetValue(addrKey, out tmp);

                        tmp.Add(item);
                    }
                }
                foreach(var item2 in jiaju)
                {
                    // Every group has at least one row, so taking Mobile and Name from index 0
                    // cannot fail.
                    dynamic tmp2 = new
                    {
                        Key = item2.Key,
                        Mobile = item2.Value[0].Mobile,
                        Name = item2.Value[0].Name,
                        Value = item2.Value
                    };
                    All.Add(tmp2);

                }
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(All), "操作成功！", context);
            }
        }
    }
}
