/*
 * Builds the full detail view of one retail sales order for an HTTP request and writes it back as
 * a single JSON response. The handler reads the order header by its bill number, then the order's
 * goods lines, the consumer contact and address, and the attachment files grouped into three
 * categories. It also reads the payment log, devices at the address and after-sales service bills,
 * which are all combined into one anonymous object. The address id on the header controls whether
 * the attachment and device queries run at all.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using Bralera.Core;
using System.Net;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Requires a non-empty BillNo request parameter, and that value is used to filter every
        /// later query. The user's WorkerCode is used only to load the system user that scopes the
        /// after-sales service bill lookup.
        /// </summary>
        public void GetDetailSalesOrder(SecureWorker user, HttpContext context)
        {
            var BillNo = context.Request["BillNo"];
            if (string.IsNullOrEmpty(context.Request["BillNo"]))
            {
                // Stops with a failure response ("sales bill number cannot be empty") before any
                // database access when the parameter is missing or empty.
                APIUtility.AjaxFail("0", "销售单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            var service = new gc_RetailsalesService();
            // Loads the order header. The CASE expression turns the stored audit state into
            // display text: 'passed' becomes 通过, 'reject' becomes 不通过, and any other value,
            // including null, becomes 未审核.
            var model = service.GetModel(ParamQuery.Instance().Select("A.CasePic,A.AuditPerson,A.AuditDate,(case when A.AuditState='passed' then '通过' WHEN A.AuditState = 'reject' THEN '不通过'  else '未审核' end) AuditState ,AuditReason ,A.ContractPic,A.ContractMoney,A.PayMoney,A.NotPayMoney,A.AddOtherMoney,A.BillNo,A.CreateDate,A.PayProgess,A.Designer,A.Remark,A.ConsumerID,A.ConsumerAddressId,A.KingdeeSaleManID,A.KingdeeSaleManDepartment ")
                                                                  .From("gc_Retailsales A")
                                                                  .AndWhere("BillNo", BillNo));
            var workService = new sys_organizeService();
            // Lists the goods lines of the bill. Material, brand, usage type and equipment type
            // come through left joins, so a line whose material or codes are missing is still
            // returned with null names.
            var goods = workService.GetDynamicList(ParamQuery.Instance().Select("A.ReportNum,A.InstallNum,B.MaterialCode,B.Pic,B.MaterialName as Name ,B.Model,D.Text Brand,H.Text as UsedTypeName,A.UnitPrice,A.DealPrice,A.Num,B.CompanyCode,B.FactoryCode,J.Text as EquipmentTypeName,B.EquipmentType ")
                                                                  .From("gc_RetailsalesGoods A inner join gc_Retailsales C on A.BillNo=C.BillNo left join sms_material B on B.MaterialCode = A.GoodNo left join sys_code D on B.UsedBrand = D.Code  left join sys_code H on B.UsedType = H.Code  left join  sys_code J on B.EquipmentType=J.Code")
                                                                  .AndWhere("A.BillNo", BillNo));


            #region 商品Pic字段处理

            foreach (var item in goods)
            {
                if (!string.IsNullOrEmpty(item.Pic))
                {
                    // Turns the stored relative image path into a full URL by adding the
                    // configured ProductImg prefix and removing every "/Upload" segment. For
                    // example, "/Upload/img/a.jpg" becomes prefix + "/img/a.jpg". Empty paths are
                    // left untouched.
                    item.Pic = ZConfig.GetOtherConfigString("ProductImg") + item.Pic.Replace("/Upload", "");
                }
            }


            #endregion

            //联系人
            dynamic conModel = new ExpandoObject();
            // Stays empty when the header has no consumer, and it is still used that way in the
            // payment log filter below.
            string ConsumerID = "";
            if (!string.IsNullOrEmpty(model.ConsumerID))
            {
                ConsumerID = model.ConsumerID;
                conModel = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select(" A.Name,A.Mobile,A.Tel,A.ConsumerID,A.CreateDate,A.Remark,B.UserName as DesignerName").From("[sms_Consumer] A left join sys_user B on B.UserCode=A.Designer").AndWhere("A.ConsumerID", ConsumerID));
                // Replaces the contact's CreateDate with a "yyyy-MM-dd HH:mm:ss" string, so the
                // contact date is sent in that fixed format.
                conModel.CreateDate = conModel.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
            }

            //联系地址
            dynamic consumerAddressModel = new ExpandoObject();
            List<object> LoadingData = new List<object>();
            List<object> LabourData = new List<object>();
            List<object> FreightData = new List<object>();
            List<object> deviceList = new List<object>();
            // The three attachment categories and the device list are filled only when the order
            // has an address id. Otherwise they are sent as empty lists.
            if (model.ConsumerAddressId!=null)
            {
                string ConsumerAddressId = model.ConsumerAddressId.ToString();
                consumerAddressModel = new sms_ConsumerAddressService().GetDynamic(ParamQuery.Instance().Select(" B.ProvinceName,B.CityName,B.TownName,B.ZoneName,B.DetailAddress,B.CommunityName,B.Building,B.Unit,B.Layer,B.Room,B.ID as ConsumerAddressID")
                                                                            .From("sms_ConsumerAddress B")
                                                                            .AndWhere("B.ID", ConsumerAddressId));

                var fileService = new gc_RetailsalesFilesEditService();
                // Selects the undeleted attachment files whose FileSource is "1", ordered by ID. A
                // file matches if it belongs to this bill or to the same consumer address, so
                // files filed under the address by other bills are included. Quotes in BillNo are
                // doubled before the value goes into the raw SQL condition.
                var fileModelList = fileService.GetDynamicList(ParamQuery.Instance().Select("A.FileName,A.id,A.PicUrl,A.CreateDate,(case when A.WorkOrderID is not null then '师傅—'+D.WorkerName else B.UserName end) CreatePersonName,A.FileUrl")
                                                                    .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson left join sms_worker D on A.CreatePerson = D.WorkerCode")
                                                                    .AndWhere("", string.Format("(A.BillNo='{0}' or A.ConsumerAddressId='{1}')", BillNo.Replace("'", "''"), ConsumerAddressId), Cp.SQL)
                                                                    .AndWhere("A.FileSource", "1")
                                                                    .AndWhere("A.Deleted", 0)
                                                                    .OrderBy("A.ID ASC"));
                #region 查找图片中多余的"|"
                if (fileModelList.Count>0)
                {
                    string picUrl = "";
                    string fileUrl = "";
                    string fileName = "";
                    foreach (var item in fileModelList)
                    {
                        // Each non-empty PicUrl has its outer '|' characters trimmed and one fixed
                        // host prefix swapped for another, then gets one '|' appended. For
                        // example, "a.jpg|" followed by "|b.jpg" gives "a.jpg|b.jpg|". Rows with
                        // an empty PicUrl add nothing.
                        picUrl += !string.IsNullOrEmpty(item.PicUrl) ? item.PicUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        fileUrl += !string.IsNullOrEmpty(item.FileUrl) ? item.FileUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        // Unlike the URL lists, a FileName is appended for every row, even a null
                        // one, which adds a bare '|'. Because of this, the name count can differ
                        // from the picture count.
                        fileName += item.FileName + '|';
                    }
                    // The merged strings overwrite the first row, and only that row is sent. The
                    // other rows serve only as sources for the concatenation.
                    fileModelList[0].PicUrl = picUrl;
                    fileModelList[0].FileUrl = fileUrl;
                    fileModelList[0].FileName = fileName;
                    LoadingData.Add(fileModelList[0]);
                }
                // Runs the same query and merge for FileSource "3", and the merged row goes into
                // LabourData.
                var fileModelList2 = fileService.GetDynamicList(ParamQuery.Instance().Select("A.FileName,A.id,A.PicUrl,A.CreateDate,(case when A.WorkOrderID is not null then '师傅—'+D.WorkerName else B.UserName end) CreatePersonName,A.FileUrl")
                                                                   .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson left join sms_worker D on A.CreatePerson = D.WorkerCode")
                                                                   .AndWhere("", string.Format("(A.BillNo='{0}' or A.ConsumerAddressId='{1}')", BillNo.Replace("'", "''"), ConsumerAddressId), Cp.SQL)
                                                                   .AndWhere("A.FileSource", "3")
                                                                   .AndWhere("A.Deleted", 0)
                                                                   .OrderBy("A.ID ASC"));
                if (fileModelList2.Count > 0)
                {
                    string picUrl = "";
                    string fileUrl = "";
                    string fileName = "";
                    foreach (var item in fileModelList2)
                    {
                        picUrl += !string.IsNullOrEmpty(item.PicUrl) ? item.PicUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        fileUrl += !string.IsNullOrEmpty(item.FileUrl) ? item.FileUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        fileName += item.FileName + '|';
                    }
                    fileModelList2[0].PicUrl = picUrl;
                    fileModelList2[0].FileUrl = fileUrl;
                    fileModelList2[0].FileName = fileName;
                    LabourData.Add(fileModelList2[0]);
                }
                // Runs the same query and merge for FileSource "2", and the merged row goes into
                // FreightData.
                var fileModelList3 = fileService.GetDynamicList(ParamQuery.Instance().Select("A.FileName,A.id,A.PicUrl,A.CreateDate,(case when A.WorkOrderID is not null then '师傅—'+D.WorkerName else B.UserName end) CreatePersonName,A.FileUrl")
                                                                   .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson left join sms_worker D on A.CreatePerson = D.WorkerCode")
                                                                   .AndWhere("", string.Format("(A.BillNo='{0}' or A.ConsumerAddressId='{1}')", BillNo.Replace("'", "''"), ConsumerAddressId), Cp.SQL)
                                                                   .AndWhere("A.FileSource", "2")
                                                                   .AndWhere("A.Deleted", 0)
                                                                   .OrderBy("A.ID ASC"));
                if (fileModelList3.Count > 0)
                {
                    string picUrl = "";
                    string fileUrl = "";
                    string fileName = "";
                    foreach (var item in fileModelList3)
                    {
                        picUrl += !string.IsNullOrEmpty(item.PicUrl) ? item.PicUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        fileUrl += !string.IsNullOrEmpty(item.FileUrl) ? item.FileUrl.Trim('|').Replace("http://203.0.113.10", "https://files.example") + '|' : "";
                        fileName += item.FileName + '|';
                    }
                    fileModelList3[0].PicUrl = picUrl;
                    fileModelList3[0].FileUrl = fileUrl;
                    fileModelList3[0].FileName = fileName;
                    FreightData.Add(fileModelList3[0]);
                }
                #endregion
                #region [设备信息]
                var deviceService = new sms_DeviceRecordService();
                // Device records are looked up by the consumer address, not by the bill.
                deviceList = deviceService.GetMyDevicesByConsumerAddressId(ConsumerAddressId);
                #endregion
            }


            #region 付款记录
            var paylogService = new gc_RetailsalesPayLogService();
            // Returns undeleted payments recorded against this bill, plus undeleted payments of
            // the order's consumer that have an empty BillNo. The format placeholders are swapped,
            // so {1} is the bill and {0} is the consumer. When ConsumerID is empty, the second
            // branch matches only rows whose ConsumerID is also ''.
            var paylogList = paylogService.GetDynamicList(ParamQuery.Instance().Select("A.AuditReason,A.ID,A.PayPic,A.Remark,A.PayDate CreateDate,A.PayMoney,A.BillNo,A.IsDeposit,A.StatusName,A.PayLogBillNo,A.ReFoundReason,A.ReFoundDate")
                                                      .From("gc_RetailsalesPayLog A")
                                                      .AndWhere("", string.Format(" ((A.BillNo='{1}' and A.Deleted='0') or (A.ConsumerID='{0}' and A.BillNo='' and A.Deleted='0'))", ConsumerID.Replace("'", "''"), BillNo.Replace("'", "''")), Cp.SQL));
            #endregion

            #region 售后物联网产品
            int totalCount = 0, totalPage = 0, currentPage = 0, pageSize = 0;
            // Loads the enabled system user matching the caller's WorkerCode. Its OrganizeCode and
            // the user record itself are passed to the service bill query.
            sys_user sys_User = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            // Requests the service bills of this bill number, passing 1 and 100 along with the
            // counters, which the call fills by reference.
            var serviceBillList = new sms_WXRepairService().GetWXReportServiceList(BillNo, "", sys_User.OrganizeCode, 1, 100, sys_User, ref totalCount, ref totalPage, ref currentPage, ref pageSize, "");
            #endregion
            // Each section keeps its own key whether or not it was filled, so the client receives
            // the same shape for every order.
            var response = new
            {
                Bill = model,
                Goods = goods,
                Contact = conModel,
                Address = consumerAddressModel,
                LoadingData = LoadingData,  //装卸
                LabourData = LabourData,  //施工
                FreightData = FreightData,  //货运
                PayLog = paylogList,
                BillList = serviceBillList,
                Devices = deviceList
            };

            // The serialized response is sent with the success message 操作成功 ("operation
            // succeeded").
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(response), "操作成功", context);
        }







    }
}
