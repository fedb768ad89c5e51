/*
 * Returns the full detail of one interested consumer as a single JSON response. It reads
 * ConsumerID from the request and loads the consumer row, joined with designer name and code
 * texts. It rewrites the date and tags on that row, then loads each of the consumer's addresses
 * with its file records, plus the follow-up records. All three parts are sent together in one
 * success response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// AgentHandler 的摘要说明
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 获取意向客户详情
        /// </summary>
        /// <param name="context"></param>
        public void GetDetailInterestedConsumer(SecureWorker user, HttpContext context)
        {
            // The check below reads the same request key again, so an empty or missing ID is
            // caught either way.
            string ConsumerID = context.Request["ConsumerID"];   //意向客户ID
            if (string.IsNullOrEmpty(context.Request["ConsumerID"]))
            {
                // An empty ID ends the request here with status MethodNotAllowed, before any query
                // runs.
                APIUtility.AjaxFail("0", "意向客户编码不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            //查询意向客户详情
            sms_InterestedConsumerService sms_Interested = new sms_InterestedConsumerService();
            // All joins are left joins, so DesignerName, InterestedDegreeText and UserAttribute
            // can be null when no matching user or code row exists.
            var Detail = sms_Interested.GetDynamic(ParamQuery.Instance().Select
                                                (@"A.Tags, A.Name,A.Mobile,A.Tel,A.ConsumerID,A.CreateDate,A.Remark,B.UserName as DesignerName,A.InterestedCategoriesCode,A.InterestedCategoriesText,C.Text as InterestedDegreeText,A.InterestedDegree,A.Designer,A.KHConsumerID,A.InterestedUsedCode,A.InterestedUsedText,A.InterestedModel,D.Text as UserAttribute")
                                                .From(@"[sms_InterestedConsumer] A left join sys_user B on B.UserCode=A.Designer left join sys_code C on C.Code=A.InterestedDegree left join sys_code D on D.Code=A.UserAttribute")
                                                .AndWhere("A.ConsumerID", ConsumerID), true);
            // From here on Detail.CreateDate holds text in year-month-day form with 24-hour time,
            // not a date value.
            Detail.CreateDate = Detail.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");

            //客户标签处理
            string tagsStr = (string)Detail.Tags;
            // Stays empty when the consumer has no tags, so Tags is sent as an empty string.
            string tagsText = "";
            if (!string.IsNullOrEmpty(tagsStr))
            {
                // Empty entries, as from "a,,b", are looked up too.
                string[] tags = tagsStr.Split(',');
                for (int i = 0; i < tags.Length; i++)
                {
                    // Texts are joined with no separator: tags "T1,T2" with texts "VIP" and "New"
                    // give "VIPNew". A new code service is created for each tag.
                    tagsText += new sys_codeService().GetTextByCode(tags[i]);
                }
            }

            Detail.Tags = tagsText;

            //客户联系地址
            List<dynamic> list = new sms_ConsumerAddressService().GetDynamicList(ParamQuery.Instance().Select
                                                (@"B.ProvinceName,B.CityName,B.TownName,B.ZoneName,B.DetailAddress,B.CommunityName,B.Building,B.Unit,B.Layer,B.Room,B.ID as ConsumerAddressID,B.Address")
                                .From(@"[dbo].[sms_InterestedConsumer] A left join sms_ConsumerAddress B on B.InterestedConsumerID=A.ConsumerID  and B.Deleted != '2'")
                                .AndWhere("B.InterestedConsumerID", ConsumerID)
                                .OrderBy("A.CreateDate desc"));
            // The WHERE on B.InterestedConsumerID drops the row with null address columns that the
            // left join gives a consumer with no live address, so this list stays empty in that
            // case.
            List<dynamic> ConsumerAddressList = new List<dynamic>();
            if (list.Count > 0)
            {
                foreach (dynamic item in list)
                {
                    // Each address runs one more query, which keeps only files with FileSource 1
                    // and Deleted 0, in ascending ID order.
                    string ConsumerAddressID = Convert.ToString(item.ConsumerAddressID);
                    List<dynamic> glist = new gc_RetailsalesFilesEditService().
                            GetDynamicList(ParamQuery.Instance().
                             Select(@"A.id,A.PicUrl,A.CreateDate,B.UserName as CreatePersonName,A.FileUrl")
                            .From(@"[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson")
                            .AndWhere("A.ConsumerAddressId", ConsumerAddressID)
                            .AndWhere("A.FileSource", "1")
                            .AndWhere("A.Deleted", 0)
                            .OrderBy("A.ID ASC"));
                    // FilsList is spelled as it stands because it becomes the JSON key clients
                    // read.
                    var then = new
                    {
                        ProvinceName = item.ProvinceName,
                        CityName = item.CityName,
                        TownName = item.TownName,
                        ZoneName = item.ZoneName,
                        CommunityName = item.CommunityName,
                        Building = item.Building,
                        Unit = item.Unit,
                        Layer = item.Layer,
                        Room = item.Room,
                        DetailAddress = item.DetailAddress,
                        Address = item.Address,
                        ConsumerAddressID = item.ConsumerAddressID,
                        FilsList = glist
                    };
                    ConsumerAddressList.Add(then);
                }
            }
            //进度跟进记录
            List<dynamic> GC_FollowList = new gc_InterestedFollowService().
           GetDynamicList(ParamQuery.Instance().
           Select(@"A.*,B.Text as InterestedDegreeText")
           .From(@"[dbo].gc_InterestedFollow A left join sys_code B on B.Code=A.InterestedDegree")
           .AndWhere("A.InterestedConsumerID", ConsumerID)
           );

            // The address list goes out under FollowUpRecordList, and the follow-up records go
            // under CustomerFollow. Renaming either changes the JSON keys.
            var result = new
            {
                Detail = Detail,
                FollowUpRecordList = ConsumerAddressList,
                CustomerFollow = GC_FollowList
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
    }
}
