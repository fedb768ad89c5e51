/*
 * Serves work-order API requests. It copies catalogue material data into work-order material rows,
 * lists related filter materials for a bill, and stores uploaded videos. It also returns the
 * check-in distance, records location check-ins, updates client settlement and returns a work
 * order's sale products. Request-facing methods read parameters from HttpContext.Request, check
 * the required ones, and hand the work to a service class. They answer through
 * APIUtility.AjaxSuccess or AjaxFail. InsertMaterials instead works through the IDbContext its
 * caller passes in, so it does not open its own connection.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Data;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Builds one work-order material row from a catalogue entry plus the caller's quantity,
        /// price and identifiers. It returns the int from Execute, or 0 when no catalogue entry
        /// matches.
        /// </summary>
        public int InsertMaterials(IDbContext db, sms_WorkOrderMaterials materialModel, string WorkerCode, string workOrderNo, string code, string productrowid)
        {
            dynamic material = null;
            int b = 0;
            // GoodNo wins when it is set, and FactoryCode is the lookup key only when GoodNo is
            // null or empty; both queries read the same catalogue columns.
            if (!string.IsNullOrEmpty(materialModel.GoodNo))
            {
                material = db.Select<dynamic>("MaterialName,Unit,Model,SalePrice,UsedBrand,EquipmentType,FactoryCode,UsedType,Specifications").
                               From("sms_material").
                               AndWhere("MaterialCode=@0").
                               Parameters(new object[] { materialModel.GoodNo }).QuerySingle();
            }
            else
            {
                material = db.Select<dynamic>("MaterialName,Unit,Model,SalePrice,UsedBrand,EquipmentType,FactoryCode,UsedType,Specifications").
                   From("sms_material").
                   AndWhere("FactoryCode=@0").
                   Parameters(new object[] { materialModel.FactoryCode }).QuerySingle();
            }

            // With no matching catalogue row, b stays 0 and nothing is written.
            if (material != null)
            {
                // Money is derived from the request, not the catalogue, for example Num 3 and
                // UnitPrice 12.5 give 37.5. RowId keeps the caller's id when one is given,
                // otherwise a new GUID. SerialNum takes the catalogue FactoryCode, while
                // FactoryCode keeps the value from the request.
                sms_WorkOrderMaterials model = new sms_WorkOrderMaterials
                {
                    Num = materialModel.Num,
                    Seq = materialModel.Seq,
                    Money = materialModel.Num * materialModel.UnitPrice,
                    RowId = !string.IsNullOrEmpty(materialModel.RowId) ? materialModel.RowId : ApiUtils.GetGUID(),
                    Name = material.MaterialName,
                    Unit = material.Unit,
                    Model = material.Model,
                    MaterialGroup = "577",
                    UsedType = material.UsedType,
                    Specifications = material.Specifications,
                    UnitPrice = materialModel.UnitPrice,
                    Brand = material.UsedBrand,
                    EquipmentType = material.EquipmentType,
                    SerialNum = material.FactoryCode,
                    CreatePerson = WorkerCode,
                    CreateDate = DateTime.Now,
                    FactoryCode = materialModel.FactoryCode,
                    GoodNo = materialModel.GoodNo,
                    BillNo = workOrderNo,
                    IsInContract = materialModel.IsInContract,
                    UsedSource = materialModel.UsedSource,
                    ProductGoodsRowId = materialModel.ProductGoodsRowId,
                    SourceGoodNo = code,
                    WorkProductsRowID = productrowid,
                    CardNumber = materialModel.CardNumber
                };
                // Insert maps the model's properties onto table columns by name through AutoMap.
                return db.Insert("sms_WorkOrderMaterials", model).AutoMap().Execute();
            }
            return b;
        }
        /// <summary>
        /// Lists catalogue materials joined to the product goods of bill id, ordered by Seq. An
        /// empty or null id returns null, not an empty list, so callers must check for null.
        /// </summary>
        public List<object> GetRelationFilterList(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                RequestWrapper w = RequestWrapper.Instance();
                // The XML settings give the base select, join and default ordering.
                // NextReplaceDate, RecentlyReplacedDate and ReplaceCounts are constant placeholder
                // columns, not computed values.
                w.LoadSettingXmlString(@"
                            <settings defaultOrderBy='a.Seq asc'>
                                <select>  A.*,b.*,a.Seq,b.MaterialCode, b.MaterialName , b.FactoryCode as MaterialFactoryNO, b.CompanyCode, b.LimitedTime, '' as NextReplaceDate,'' as RecentlyReplacedDate,'0' as ReplaceCounts </select>
                                <from>
                                  sms_material b left join sms_productGoods a on a.GoodNo= b.MaterialCode
                                </from>
                                <where defaultCp='equal' defaultIgnoreEmpty='true' >
                                    <field name='BillNo' cp='equal' ignoreEmpty='true'></field>
                                </where>
                            </settings>");
                ParamQuery q = w.ToParamQuery();
                q.OrderBy("A.Seq asc ");
                // These filters keep only enabled catalogue entries where neither the catalogue
                // nor the product-goods row is marked deleted.
                q.AndWhere("B.IsEnable ", 1);
                q.AndWhere("B.Deleted ", 0);
                q.AndWhere("A.Deleted ", "0");
                // Cp.SQL passes the fragment as raw SQL, so an empty ReplaceCode and a NULL one
                // both qualify.
                q.AndWhere("B.ReplaceCode", "(B.ReplaceCode='' or B.ReplaceCode is null)", Cp.SQL);
                q.AndWhere("B.EquipmentType", "990");

                // The BillNo condition is added last with the caller's id.
                return new sms_materialService().GetDynamicList(q.AndWhere("BillNo", id));

            }
            return null;
        }
        /// <summary>
        /// Needs WorkOrderID and at least one posted file. Each file is uploaded with the worker
        /// code, order id and its index. Each returned fragment is appended to the configured
        /// ImagePath, and the result is sent back as a quoted JSON string.
        /// </summary>
        public void SubVideo(SecureWorker user, HttpContext context)
        {

            string id = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(id))
            {
                APIUtility.AjaxFail("error", "工单编码为空!", HttpStatusCode.Forbidden, context);
                return;
            }
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传视频为空!", HttpStatusCode.Forbidden, context);
                return;
            }
            string path = ZConfig.GetOtherConfigString("ImagePath");

            HttpPostedFile file = null;
            // The index i goes to the upload helper, so each file of one request is passed a
            // different number.
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                file = context.Request.Files[i];
                string contentType = file.ContentType.ToString().ToLower();
                string ImageUrl = UploadHelper.UploadSingleVideoFile(file, user.WorkerCode, id, i);
                path += ImageUrl;
            }
            // A trailing '|' is trimmed, so fragments such as "x|" and "y|" give the prefix
            // followed by "x|y".
            path = path.TrimEnd('|');
            // This is empty only when the configured prefix and every uploaded fragment are empty.
            if (string.IsNullOrEmpty(path))
            {
                APIUtility.AjaxFail("error", "上传视频为空2!", HttpStatusCode.Forbidden, context);
            }
            else
                APIUtility.AjaxSuccess("\"" + path + "\"", "操作成功！", context);

        }

        /// <summary>
        /// Returns the check-in distance setting. SQL isnull replaces a NULL SettingValue with the
        /// built-in default. The C# fallback covers a missing row or an empty value, so the client
        /// always receives some distance.
        /// </summary>
        protected void GetdefaultDistance(SecureWorker user, HttpContext context)
        {

            var distance = new sys_configService().GetField<string>(ParamQuery.Instance()
                .Select($"isnull(SettingValue,'{Bralera.Core.Core.Common.LoactionDistance}')")
                .AndWhere("SettingCode", "locationDistance"));
            if (string.IsNullOrEmpty(distance))
                distance = Bralera.Core.Core.Common.LoactionDistance.ToString();

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(distance), "操作成功！", context);

        }

        /// <summary>
        /// Records a location check-in for a work order. Only WorkOrderID and the worker code are
        /// required. Every other field is stored as received, so it may be null.
        /// </summary>
        public void SubmitLoactionInfo(SecureWorker user, HttpContext context)
        {
            string workOrderNo = context.Request["WorkOrderID"];
            string workerCode = user.WorkerCode;
            string lat = context.Request["lat"];
            string lng = context.Request["lng"];
            string address = context.Request["Address"];
            string addressBid = context.Request["AddressBid"];
            string remark = context.Request["remark"];
            string pic = context.Request["pic"];
            string status = context.Request["status"];
            string latto = context.Request["latTo"];
            string lngto = context.Request["lngTo"];
            string distance = context.Request["distance"];

            if (string.IsNullOrEmpty(workOrderNo) || string.IsNullOrEmpty(workerCode))
            {
                APIUtility.AjaxFail("-1", "基本信息不全,请重新提交！", HttpStatusCode.NotAcceptable, context);
                return;
            }


            var model = new sms_WorkOrderLoactionApply
            {
                WorkOrderID = workOrderNo,
                WorkerCode = workerCode,
                Lat = lat,
                Lng = lng,
                Address = address,
                AddressBid = addressBid,
                Remark = remark,
                Pic = pic,
                CreateDate = System.DateTime.Now,
                CreatePerson = user.WorkerName,
                UpdateDate = DateTime.Now,
                UpdatePerson = user.WorkerName,
                ApproveState = status,
                LatTo = latto,
                LngTo = lngto
            };
            // Unlike GetdefaultDistance, this read has no isnull fallback. The raw setting and the
            // client-reported distance both go through CheckDecimal.
            var DefaultDistance = new sys_configService().GetField<string>(ParamQuery.Instance().Select("SettingValue")
            .AndWhere("SettingCode", "locationDistance"));
            model.DefaultDistance = CheckDecimal(DefaultDistance);
            model.LocationDistance = CheckDecimal(distance);

            var service=new sms_WorkOrderLoactionApplyService();
            // LocationResult is derived from both distances and the work order. It must be set
            // before Edit so it is saved with the row.
            model.LocationResult =service.GetLocationResult(model.DefaultDistance,model.LocationDistance, workOrderNo);
            var count = service.Edit(model);
            // Only exactly one affected row counts as success; 0 or any other count answers with
            // code "2".
            if (count == 1)
            {
                APIUtility.AjaxSuccess("1", "打卡成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("2", "打卡失败！", HttpStatusCode.NotAcceptable, context);
            }
        }


        /// <summary>
        /// Splits picurls on '|' and passes each URL to WebRequestHelper.GetDataPic. Url is
        /// overwritten on each pass, so it ends up holding only the last result, or "0" when
        /// picurls is empty.
        /// </summary>
        public void SubImageToLocal(HttpContext context)
        {
            string Url = "0";
            string picurls = context.Request["picurls"];
            if (!string.IsNullOrEmpty(picurls))
            {

                string[] picture_urls = picurls.Split('|');
                for (int i = 0; i < picture_urls.Length; i++)
                {
                    Url = WebRequestHelper.GetDataPic("", picture_urls[i]);
                }
            }
        }

        /// <summary>
        /// Needs WorkOrderID; msg is passed through even when null. Any positive count from the
        /// service counts as success.
        /// </summary>
        public void UpdateClientSettle(SecureWorker user, HttpContext context)
        {
            string workOrderNo = context.Request["WorkOrderID"];
            string msg = context.Request["msg"];

            if (string.IsNullOrEmpty(workOrderNo))
            {
                APIUtility.AjaxFail("-1", "工单编码为空!", HttpStatusCode.Forbidden, context);
                return;
            }

            int result = new sms_ClientSettleService().UpdateClientSettle(workOrderNo, user.WorkerCode, msg);

            if (result > 0)
            {

                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("-1", "信息更新失败", HttpStatusCode.Forbidden, context);
            }
        }

        public void GetWorkOrderMaterial(SecureWorker user, HttpContext context)
        {


        }

        /// <summary>
        /// WorkOrderID is not checked here and goes to GetSaleProductList as received. The list
        /// comes back serialized as JSON.
        /// </summary>
        public void GetWorkOrderProduct(SecureWorker user, HttpContext context)
        {
            string id = context.Request["WorkOrderID"];

            var list = new sms_WorkOrderService().GetSaleProductList(id);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);

        }
    }
}
