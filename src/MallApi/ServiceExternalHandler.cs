/*
 * Serves external calls to the mall API, chosen by apiKey: updating material records, updating
 * warehouse stock and syncing work orders from posted JSON, and paging through work orders on GET.
 * The POST and GET overrides send known keys to the methods here and pass every other key to the
 * base handler. The three POST methods follow one sequence: reject an empty sign, reject a
 * NonceStr outside 8 to 16 characters, copy the listed fields into a string dictionary, check the
 * TimeStamp window, run checkParamPost, then call a service and turn its integer result into a
 * success or failure reply. The GET method checks a fixed sign, runs a paged query and writes its
 * JSON reply itself.
 */
using System;
using System.Net;
using System.Web;

using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Bralera.Web.Areas.Sms.Models;
using Zephyr.Models;
using System.Collections.Generic;
namespace Bralera.Web.WebAPI.MallApi
{
/// <summary>
/// Holds no fields, so each request works only from its arguments and the HttpContext.
/// </summary>
public class ServiceExternalHandler : MallKingDeeBaseHandler
{
   protected  override string HandleHttpPOST(string apiKey, HttpContext context,string JsonData)
    {
        string _result = string.Empty;
        // Each POST method builds its own reply through APIUtility, and that string is handed back
        // unchanged to the caller.
        switch (apiKey)
        {
         case "UpdateMaterialInfo":
                _result = UpdateMaterialInfo(apiKey,context,JsonData);
                break;  
          case "UpdateWarehouseStock":
                _result = UpdateWarehouseStock(apiKey,context,JsonData);
                break;
            case "SynWorkorder":
                _result = SynWorkorder(apiKey, context, JsonData);
                break;
                
            default:
                _result = base.HandleHttpPOST(apiKey, context,JsonData);
                break;
        }
        return _result;
    }
       protected  override string HandleHttpGET(string apiKey, HttpContext context,string sign)
    {
        string _result = string.Empty;
        // GetWorkorder writes its reply to the context itself and returns nothing, so for that key
        // this method returns the empty string.
        switch (apiKey)
        {
         case "GetWorkorder":
                GetWorkorder(apiKey, context);
                break;
            default:
                _result = base.HandleHttpGET(apiKey, context, sign);
                break;
        }
        return _result;
    }
     #region Workorder    
          /// <summary>
          /// Reads its filters from the query string, checks the sign, then returns one entry per
          /// work order on the requested page, each bundled with its product rows and info rows.
          /// </summary>
          protected void GetWorkorder(string apiKey, HttpContext context   )
    {
        var _result  = new List<object>();
        
        string WorkOrderID   = context.Request["workorderid"];
        string BeginDate   = context.Request["begindate"];
        string EndDate   = context.Request["enddate"];
        // Request[...] yields null for an absent key, so only a missing page number or size takes
        // the defaults of 1 and 20. A value that is present but not numeric makes Convert.ToInt32
        // throw further down.
        string PageNum   = context.Request["pagenum"] ?? "1" ;
        string PageSize   = context.Request["pagesize"] ?? "20" ;
        string sign =context.Request["sign"]  ;
        
        // The sign must equal one fixed string exactly. On a mismatch the failure reply is written
        // and the method stops before any query runs.
        if (string.IsNullOrEmpty(sign) || sign!="SIGN_KEY_PLACEHOLDER")
        {
                APIUtility.AjaxFailReturn("-1", " No sign For Connection ", System.Net.HttpStatusCode.Forbidden,context);
                return;
        }
        
        ParamQuery pc = ParamQuery.Instance();
        // Dates are returned in style 23 (yyyy-mm-dd), and nullif turns empty strings into NULL
        // before the datetime cast.
        pc.Select(string.Format( @" CONVERT(varCHAR(20),cast(nullif(A.WorkerAppointDate,'') as datetime), 23) WorkerAppointDate,A.WorkerTimeSlot,isnull(A.WorkerAppointRemark,'')  WorkerAppointRemark,B.ConsumerBrand,B.IsWeiXinUser,B.Fax,B.ZoneCode,B.PhoneTag,B.SpareMobileTag,A.FactoryWo, A.WorkOrderID, cast(nullif(A.BuyDate,'') as datetime) as  BuyDate , A.DistributeDate,B.Name,D.Text as ServiceTypeName,E.Code,E.Text as Status, A.WorkerConfirmTime,  
                                                                         A.ExpectDate, A.Remark,A.WorkerRemark,A.Feedback,
                                                                        A.ExpectTimeSlot,A.Finishdate,A.Priority,A.CreateDate,A.ServiceType,A.RepairType"  ));
        pc.From("sms_WorkOrder A Left JOIN sms_ConsumerAddress F on A.ConsumerAddressId=F.ID LEFT JOIN sms_Consumer B on A.ConsumerID=B.ConsumerID left join dbo.sys_code D on A.ServiceType=D.Code left join  dbo.sys_code E on A.Status=E.Code ");
        pc.OrderBy(" CreateDate asc ");
        // Page and size go straight to Paging. The rows come back in CreateDate ascending order,
        // so the pages stay stable across calls.
        pc.Paging(Convert.ToInt32 (PageNum) ,Convert.ToInt32 (PageSize));
        
        if (!string.IsNullOrEmpty(WorkOrderID)  )
        {
            // Doubling each single quote keeps the value inside the SQL string literal. The given
            // number is matched against either the work order ID or the factory work order number.
            pc.AndWhere("A.workorderid",string.Format(" (A.workorderid='{0}' or A.FactoryWO='{0}') " , WorkOrderID.Replace("'", "''")), Cp.SQL);
        }

        if (!string.IsNullOrEmpty(BeginDate)  )
        {
            // BeginDate and EndDate are compared as text inside the SQL literal, and both bounds
            // are inclusive.
            pc.AndWhere("A.workorderid"," A.CreateDate>='"+BeginDate.Replace("'", "''")+"' ", Cp.SQL);
        }
        
        if (!string.IsNullOrEmpty(EndDate)  )
        {
            pc.AndWhere("A.workorderid"," A.CreateDate<='"+EndDate.Replace("'", "''")+"' ", Cp.SQL);
        }
       
        var  _list = new  sms_WorkOrderService().GetDynamicListWithPaging(pc);
        
        // When no row matches, the list stays empty and an empty JSON array is still returned with
        // the success message.
        if (_list.total> 0)
        {
            //明细
            
            foreach (var item in _list.rows )
            {
                // One products query runs for each work order on the page, and one material lookup
                // runs for each product. The number of queries grows with page size times
                // products.
                var  ProductService = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic "). From(" sms_WorkOrderProducts ")
                                         .AndWhere("BillNo", item.WorkOrderID )
                                         ); 
                foreach (var item1 in ProductService        )
                {
                    var GoodNo = item1.GoodNo ; 
                    string  materialService = new sms_materialService().GetField<string>( ParamQuery.Instance( )
                       .Select ("pic").From ("[dbo].[sms_material]").AndWhere( "MaterialCode", GoodNo )
                       ); 
                    if (!string.IsNullOrEmpty(materialService ) )
                    {
                        // Only a relative picture path is rewritten: every "Upload" is removed and
                        // the configured ProductImg prefix is added. For example,
                        // "Upload/img/a.jpg" becomes ProductImg + "/img/a.jpg". A path that
                        // already contains "http" keeps its ProductPic from the query.
                        if (!materialService.Contains ("http"))
                        {
                              item1.ProductPic=ZConfig.GetOtherConfigString("ProductImg") +materialService.Replace  ("Upload","") ;
                        } 
                    } 
                } 
                
                var  ProductInfoService = new sms_WorkOrderInfoService().GetDynamicList(ParamQuery.Instance().Select(" Title,Content,Pic ")
                                         .AndWhere("WorkOrderID", item.WorkOrderID )
                                         ); 
                    
                  // Each entry pairs the work order row with its product list and info list under
                  // those three property names.
                  _result.Add(new {Workorder =item,ProductService,ProductInfoService  } ); 
            }
        }
        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(_result), "操作成功！" ,context);
    }
    
   #endregion  Workorder 
    #region  SynWorkorder

        /// <summary>
        /// 返回推送信息
        /// </summary>
        /// <param name="apiKey"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected string SynWorkorder(string apiKey, HttpContext context, string JsonData)
        {
            string _result = string.Empty;

            // Every key listed here is copied into _dataParams and handed to checkParamPost
            // together with its 1 or 0 flag.
            Dictionary<string, int> _dataRows = new Dictionary<string, int>();
            _dataRows.Add("JsonData", 1);
            _dataRows.Add("NonceStr", 1);
            _dataRows.Add("TimeStamp", 1);

            Dictionary<string, string> _dataParams = new Dictionary<string, string>();

            var jsonObj = JsonConvert.DeserializeObject<dynamic>(JsonData);
            string _sign = jsonObj["sign"] != null ? jsonObj["sign"].ToString() : "";
            // JsonData is read twice: as _jsonData for the update call and, through _dataRows, as
            // a parameter for the check.
            string _jsonData = jsonObj["JsonData"] != null ? jsonObj["JsonData"].ToString() : "";



            if (string.IsNullOrEmpty(_sign))
            {
                _result = APIUtility.AjaxFailReturn("-1", " No sign For Connection ", HttpStatusCode.Forbidden, context);
                return _result;
            }
            string NonceStr = jsonObj["NonceStr"] != null ? jsonObj["NonceStr"].ToString() : "";
            // A missing NonceStr becomes "" and fails here with length 0. Accepted lengths are 8
            // to 16 inclusive.
            if (NonceStr.Length > 16 || NonceStr.Length < 8)
            {
                _result = APIUtility.AjaxFailReturn("-1", "NonceStr长度异常", HttpStatusCode.Forbidden, context);
                return _result;
            }
            foreach (var _dataRow in _dataRows)
            {
                // A field that is absent is stored as an empty string, so every listed key exists
                // afterwards and the TimeStamp lookup below cannot miss.
                _dataParams.Add(_dataRow.Key, jsonObj[_dataRow.Key] != null ? jsonObj[_dataRow.Key].ToString() : "");
            }
            string _timeStamp = _dataParams["TimeStamp"].Trim();
            DateTime baseTime = GetTimeByStamp(_timeStamp);
            DateTime now = DateTime.Now;

            // The two DateDiff calls take their arguments in opposite orders, so they bound the
            // stamp on both sides of the current time, with limits of 1 and 10 minutes.
            if (DateDiff(baseTime, now, "minute") > 1 || DateDiff(now, baseTime, "minute") > 10)
            {
                _result = APIUtility.AjaxFailReturn("-1", "timeStamp 已失效!", HttpStatusCode.NotAcceptable, context);
                return _result;
            }
            //验证参数的有效性
            string _loggerMsg = checkParamPost(_dataRows, _dataParams, _sign);
            if (!string.IsNullOrEmpty(_loggerMsg))
            {
                _result = APIUtility.AjaxFailReturn("-1", _loggerMsg, HttpStatusCode.NotAcceptable, context);
                return _result;
            }

            CssWorkOrderModelService cssWorkOrderModelService = new CssWorkOrderModelService();
            // The update runs only after every check has passed. Its integer result decides the
            // reply below.
            int retInt = cssWorkOrderModelService.UpdateWorkOrderInfo(_jsonData, "206", "0401", null);
            // The request and the result code are logged after every update attempt, whether it
            // succeeded or not.
            int id = new app_posterror_logService().Insert(ParamInsert.Instance()
            .Column("targetpage", "SyncWorkOrderStauts")
            .Column("RequestDate", DateTime.Now)
            .Column("ResponseDate", DateTime.Now)
            .Column("Request", _jsonData)
            .Column("Response", retInt.ToString()));
            // A positive result means success, -2 gets its own reply saying the number was already
            // pushed, and every other value is reported as a failed update.
            if (retInt > 0)
            {
                return APIUtility.AjaxSuccessReturn("0", "操作成功", context);
            }else
            {
                    if (retInt == -2)
                    {
                       return APIUtility.AjaxFailReturn("-1", "该单号已经推送，请误重复推送!", HttpStatusCode.NotAcceptable, context);
                       
                    }
                    else{
                        _result = APIUtility.AjaxFailReturn("-1", "更新数据失败", HttpStatusCode.NotAcceptable, context);
                    }
                    return _result;
             }
        }
   #endregion

    #region  UpdateMaterialInfo

        /// <summary>
        /// 更新物料信息
        /// </summary>
        /// <param name="apiKey"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected string UpdateMaterialInfo(string apiKey, HttpContext context,string JsonData)
        {
            string _result = string.Empty;

            // Fourteen fields are listed. Those flagged 0 are still copied, as empty strings when
            // absent, and checked with their flag.
            Dictionary<string, int> _dataRows = new Dictionary<string, int>();
            _dataRows.Add("CompanyCode", 1);
            _dataRows.Add("FactoryCode", 1);
            _dataRows.Add("MaterialName", 1);
            _dataRows.Add("Model", 1);//型号
            _dataRows.Add("UsedBrand", 0);//品牌
            _dataRows.Add("Unit", 1);//单位
            _dataRows.Add("SalePrice", 1);//价格
            _dataRows.Add("CostPrice", 0);//价格
            _dataRows.Add("EquipmentType", 1);
            _dataRows.Add("LimitedTime", 1);
            _dataRows.Add("UsedType", 0);
            _dataRows.Add("Specifications", 0);//规格
            _dataRows.Add("NonceStr", 1);
            _dataRows.Add("TimeStamp", 1);
            Dictionary<string, string> _dataParams = new Dictionary<string, string>();

            var jsonObj = JsonConvert.DeserializeObject<dynamic>(JsonData);
            string _sign = jsonObj["sign"] != null ? jsonObj["sign"].ToString() : "";

            if (string.IsNullOrEmpty(_sign))
            {
                _result = APIUtility.AjaxFailReturn("-1", " No sign For Connection ", HttpStatusCode.Forbidden, context);
                return _result;
            }
            string NonceStr = jsonObj["NonceStr"] != null ? jsonObj["NonceStr"].ToString() : "";
            if (NonceStr.Length > 16 ||NonceStr.Length < 8)
            {
                _result = APIUtility.AjaxFailReturn("-1", "NonceStr长度异常", HttpStatusCode.Forbidden, context);
                return _result;
            }
            foreach (var _dataRow in _dataRows)
            {
                _dataParams.Add(_dataRow.Key, jsonObj[_dataRow.Key] != null ? jsonObj[_dataRow.Key].ToString() : "");
            }
            string _timeStamp = _dataParams["TimeStamp"].Trim();
            DateTime baseTime = GetTimeByStamp(_timeStamp);
            DateTime now = DateTime.Now;

            if (DateDiff(baseTime, now, "minute") > 1 || DateDiff(now, baseTime, "minute") > 10)
            {
                _result = APIUtility.AjaxFailReturn("-1", "timeStamp 已失效!", HttpStatusCode.NotAcceptable, context);
                return _result;
            }
            //验证参数的有效性
            string _loggerMsg = checkParamPost(_dataRows, _dataParams, _sign);
            if (!string.IsNullOrEmpty(_loggerMsg))
            {
                _result = APIUtility.AjaxFailReturn("-1", _loggerMsg, HttpStatusCode.NotAcceptable, context);
                return _result;
            }
            // 更新数据
            sms_materialService _sms_materialService = new sms_materialService();
            // The whole dictionary goes to the service, including NonceStr and TimeStamp, and its
            // count decides the reply: above zero is success.
            int _r =  _sms_materialService.UpdateKingDeeMaterialInfo(_dataParams);


            if (_r> 0)
            {
                return APIUtility.AjaxSuccessReturn("0", "操作成功", context);
            }
            else
            {
                _result = APIUtility.AjaxFailReturn("-1", "更新数据失败", HttpStatusCode.NotAcceptable, context);
            }
            return _result;
        }
   #endregion
#region UpdateWarehouseStock
/// <summary>
/// Same checks as the other POST methods, except that Stock is an array and gets special handling
/// in the copy loop.
/// </summary>
public string UpdateWarehouseStock(string apiKey, HttpContext context,string JsonData)
        {
            string _result = string.Empty;

            Dictionary<string, int>  _dataRows = new Dictionary<string, int>();
            _dataRows.Add("Stock", 1);
            _dataRows.Add("WarehouseCode", 1);
            _dataRows.Add("BillNo", 1);
            _dataRows.Add("NonceStr", 1);
            _dataRows.Add("TimeStamp", 1);
            Dictionary<string, string> _dataParams = new Dictionary<string, string>();

            var jsonObj = JsonConvert.DeserializeObject<dynamic>(JsonData);
            string _sign = jsonObj["sign"] != null ? jsonObj["sign"].ToString() : "";

            if (string.IsNullOrEmpty(_sign))
            {
                return APIUtility.AjaxFailReturn("-1", " No sign For Connection ", HttpStatusCode.Forbidden, context);
            }
            string NonceStr = jsonObj["NonceStr"] != null ? jsonObj["NonceStr"].ToString() : "";
            if (NonceStr.Length > 16 ||NonceStr.Length < 8)
            {
                return APIUtility.AjaxFailReturn("-1", "NonceStr长度异常", HttpStatusCode.Forbidden, context);
            }
            foreach (var _dataRow in _dataRows)
            {
               string _value = jsonObj[_dataRow.Key] != null ? jsonObj[_dataRow.Key].ToString() : "";
               if(_dataRow.Key=="Stock") 
               {
                    // Stock is serialized back to JSON text so checkParamPost sees it as a string.
                    // When Stock is absent, the cast yields null and the stored value becomes
                    // "null", not "".
                    var Json = (JArray)jsonObj[_dataRow.Key];
                    _value =  JsonConvert.SerializeObject(Json);
               }
               
                _dataParams.Add(_dataRow.Key, _value );
            }
            string _timeStamp = _dataParams["TimeStamp"].Trim();
            DateTime baseTime = GetTimeByStamp(_timeStamp);
            DateTime now = DateTime.Now;

            if (DateDiff(baseTime, now, "minute") > 1 || DateDiff(now, baseTime, "minute") > 10)
            {
                return APIUtility.AjaxFailReturn("-1", "timeStamp 已失效!", HttpStatusCode.NotAcceptable, context);
            }
            //验证参数的有效性
            string _loggerMsg = checkParamPost(_dataRows, _dataParams, _sign);
            if (!string.IsNullOrEmpty(_loggerMsg))
            {
                return APIUtility.AjaxFailReturn("-1", _loggerMsg, HttpStatusCode.NotAcceptable, context);
            }
            // 更新数据
            int _r =  new psi_StockCheckService().UpdateWarehouseStockByKingDee(jsonObj["Stock"],_dataParams["WarehouseCode"],_dataParams["BillNo"]);


            if (_r > 0)
            {
                return APIUtility.AjaxSuccessReturn("0", "操作成功", context);
            }
            else
            {
                return APIUtility.AjaxFailReturn("-1", "更新数据失败", HttpStatusCode.NotAcceptable, context);
            }
            
        }
#endregion

/// <summary>
/// Declared with new, so it hides the base member rather than overriding it. It always reports
/// false.
/// </summary>
public new bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
}
