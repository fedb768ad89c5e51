/*
 * Receives work-order requests whose JSON body deserializes into AcceptWorkOrder and checks them
 * against the OLKey master setting. It logs each accepted body and dispatches by HTTP method to
 * virtual GET and POST hooks. ProcessRequest reads the order number and operator from data.action
 * while parsing, so a body lacking those sections fails as a parse error. After the key matches,
 * the raw JSON is recorded through gc_WorkOrderService before dispatch. The base hooks answer 501,
 * and subclasses override them.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Bralera.Utils;
using Bralera.Core;

namespace Bralera.Web.WebAPI.API
{
    public class OLBaseHandler : IHttpHandler
    {
        public  void ProcessRequest(HttpContext context)
        {
            string apiKey = context.Request["api"];
            if (string.IsNullOrEmpty(apiKey))
            {
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "No api Found!", HttpStatusCode.NotFound,context, "0");
                return;
            }
            AcceptWorkOrder model = new AcceptWorkOrder();
            // These are declared outside the try so the later log call can still use the parsed
            // order number, operator and raw body.
            string json = "", sOrderNo = "", sOperator = "";
            try
            {
                Stream rq = context.Request.InputStream;
                StreamReader streamReader = new StreamReader(rq);
                json = streamReader.ReadToEnd();
                //操作符
                json = json.Replace("operator", "Operator");
                //解析参数
                model = JsonConvert.DeserializeObject<AcceptWorkOrder>(json);
                // A null model, data or action throws here and the catch below answers 403, so
                // model is non-null past this block.
                sOrderNo = model.data.action.order_number;
                sOperator = model.data.action.Operator;
             }
            catch (Exception)
            {
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", " 解析参数失败 ", HttpStatusCode.Forbidden, context,"0");
                return;
            }
            
            if (string.IsNullOrEmpty(model.key))
            {
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", " No key For Connection ", HttpStatusCode.Forbidden, context,"0");
                return;
            }
            // A present key that differs from the configured one yields 406, the same code used
            // for unsupported methods.
            string key = SettingsManager.GetMasterSettings(false).OLKey;
            if (model.key != key)
            {
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", " key较验证失败 ", HttpStatusCode.NotAcceptable, context,"0");
                return;
            }
            try
            {
                //记录日志
                new Bralera.Models.gc_WorkOrderService().InsertWorkOrderLog(sOrderNo, json, ((int)Bralera.Models.OrderStatus.未派).ToString(), "鸿远" + sOperator, "", "鸿远CSS");
                // Logging happens before this dispatch, so requests with unsupported methods are
                // also recorded. A failure in the log insert reaches the catch below and returns
                // 417.
                if (context.Request.HttpMethod.ToLower() == "get")
                {
                    HandleHttpGET(apiKey, context);
                }
                else if (context.Request.HttpMethod.ToLower() == "post")
                {
                    HandleHttpPOST(apiKey, context, model);
                }
                else
                {
                    Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "Http Method Not Supported!", HttpStatusCode.NotAcceptable, context,"0");
                }
            }
            catch (Exception ex)
            {
                //记录日志
                ApiUtils.logDB(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + context.Request.HttpMethod + "." + apiKey, ex.Message, ex.StackTrace, "Exception");
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "系统错误:" + ex.Message, HttpStatusCode.ExpectationFailed, context, "0");
                return;
            }

        }

        protected virtual void HandleHttpGET(string apiKey, HttpContext context)
        {
            Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context,"0");
        }

        protected virtual void HandleHttpPOST(string apiKey, HttpContext context, AcceptWorkOrder model)
        {
            Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "Not Implemented!", HttpStatusCode.NotImplemented, context,"0");
        }

        /// <summary>
        /// False makes ASP.NET create a fresh handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
