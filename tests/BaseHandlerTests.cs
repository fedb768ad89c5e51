/*
 * Tests the checks shared by the API base handlers, using ServiceManualHandler's
 * GetServiceManualList as the route under test, then the mall, partner and Kingdee handlers. Each
 * test builds its precondition directly in the tables: a missing api key, an unknown or expired
 * token, a worker deleted after sign-in, an unsupported verb, or a user with no sms_worker row so
 * the request throws. The checks read the HTTP status, the JSON msg or message, and for errors and
 * mall requests the rows written to app_error_log and app_posterror_log.
 */
using System;
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    /// <summary>The base handlers' own branches: api key, token, verb, errors, partner keys.</summary>
    [Collection("db")]
    public class BaseHandlerTests
    {
        [Fact]
        public void RequestWithoutApiKeyIsRefused()
        {
            // No api parameter at all: the reply is 404 with No api Key Found!.
            var answer = Harness.Get(new ServiceManualHandler(), "token=x");
            Assert.Equal(404, answer.Status);
            Assert.Equal("No api Key Found!", (string)answer.Json["msg"]);
        }

        [Fact]
        public void UnknownOrExpiredTokenAsksToSignInAgain()
        {
            var token = Harness.SignIn("W900", "ORG1");
            // An unknown token answers status -1, while an expired one answers HTTP 406 with
            // status -2, so a client can tell the two cases apart.
            var unknown = Harness.Get(new ServiceManualHandler(), "api=GetServiceManualList&token=nope");
            Assert.Equal("-1", (string)unknown.Json["status"]);

            // Setting endTime one minute in the past expires the token without waiting.
            Harness.Exec("update AccessToken set endTime=@0 where token=@1", DateTime.Now.AddMinutes(-1), token);
            var expired = Harness.Get(new ServiceManualHandler(), "api=GetServiceManualList&token=" + token);
            Assert.Equal(406, expired.Status);
            Assert.Equal("-2", (string)expired.Json["status"]);
        }

        [Fact]
        public void TokenOfAWorkerNoLongerThereIsLocked()
        {
            var token = Harness.SignIn("W901", "ORG1");
            // Removing the worker and user rows after sign-in leaves a valid token whose owner is
            // gone; the reply is the locked-account message.
            Harness.Clear("sms_worker", "sys_user");
            var answer = Harness.Get(new ServiceManualHandler(), "api=GetServiceManualList&token=" + token);
            Assert.Equal("该账号已经被锁定，请联系系统管理员", (string)answer.Json["msg"]);
        }

        [Fact]
        public void OtherVerbsAreNotSupported()
        {
            var token = Harness.SignIn("W902", "ORG1");
            // PUT is sent through Harness.Post's verb argument and answers Http Method Not
            // Supported!.
            var answer = Harness.Post(new ServiceManualHandler(), "api=GetServiceManualList&token=" + token, "", verb: "PUT");
            Assert.Equal("Http Method Not Supported!", (string)answer.Json["msg"]);
        }

        [Fact]
        public void AnExceptionIsLoggedToAppErrorLog()
        {
            // A system user's token: no sms_worker row, so the list's worker lookup fails.
            var token = Harness.SignIn("13900000000", "ORG1");
            // app_error_log is cleared as well, so the single targetpage read below belongs to
            // this request.
            Harness.Clear("sms_worker", "sys_user", "app_error_log");
            Harness.Exec("insert into sys_user (UserCode, UserMobile, OrganizeCode) values ('U1', '13900000000', 'ORG1')");
            var answer = Harness.Get(new ServiceManualHandler(), "api=GetServiceManualList&token=" + token);
            // The exception becomes HTTP 417 with msg starting 系统错误:, and targetpage joins the
            // class, the verb and the api name.
            Assert.Equal(417, answer.Status);
            Assert.StartsWith("系统错误:", (string)answer.Json["msg"]);
            Assert.Equal("BaseHandler.GET.GetServiceManualList", Harness.Scalar<string>("select targetpage from app_error_log"));
        }

        [Fact]
        public void MallHandlersNeedASign()
        {
            // Without a sign the mall handler answers 403; any sign value gets past that check and
            // reaches the api, which answers 501 here.
            var answer = Harness.Get(new MallBaseHandler(), "api=GetBrandList");
            Assert.Equal(403, answer.Status);
            Assert.Equal(" No sign For Connection ", (string)answer.Json["msg"]);
            Assert.Equal(501, Harness.Get(new MallBaseHandler(), "api=GetBrandList&sign=abc").Status);
        }

        [Fact]
        public void PartnerOrdersNeedTheSettingsKeyAndAreLogged()
        {
            Harness.Clear("sms_serviceLog");
            // The {0} marker is swapped with string.Replace because string.Format would throw on
            // the JSON's own braces.
            var body = "{\"key\":\"{0}\",\"data\":{\"action\":{\"order_number\":\"HY001\",\"operator\":\"Li\"}}}";
            var wrong = Harness.Post(new OLBaseHandler(), "api=CreateWorkOrder", body.Replace("{0}", "bad"), "application/json");
            Assert.Equal(" key较验证失败 ", (string)wrong.Json["message"]);

            // With ol-partner-key, the OLKey value the settings test finds in SiteSettings.config,
            // the call is logged with OperaterCode set to 鸿远 followed by the operator name.
            var right = Harness.Post(new OLBaseHandler(), "api=CreateWorkOrder", body.Replace("{0}", "ol-partner-key"), "application/json");
            Assert.Equal("Not Implemented!", (string)right.Json["message"]);
            Assert.Equal("鸿远Li", Harness.Scalar<string>("select OperaterCode from sms_serviceLog where WorkOrderID='HY001' limit 1"));

            // A body that is not JSON gets the parse-failure message.
            var garbage = Harness.Post(new OLBaseHandler(), "api=CreateWorkOrder", "not json", "application/json");
            Assert.Equal(" 解析参数失败 ", (string)garbage.Json["message"]);
        }

        [Fact]
        public void KingdeeOrdersNeedAKeyAndAreNotImplemented()
        {
            // An empty object and an empty body both lack key and get the same message; with any
            // key value the stub answers 501.
            var noKey = Harness.Post(new KingdeeOrdersHandler(), "api=CreateSaleOrder", "{}", "application/json");
            Assert.Equal(" No key For Connection ", (string)noKey.Json["message"]);
            Assert.Equal(" No key For Connection ", (string)Harness.Post(new KingdeeOrdersHandler(), "api=CreateSaleOrder", "", "application/json").Json["message"]);
            var answer = Harness.Post(new KingdeeOrdersHandler(), "api=CreateSaleOrder", "{\"key\":\"k\"}", "application/json");
            Assert.Equal(501, answer.Status);
            Assert.Equal("Not Implemented!", (string)answer.Json["message"]);
        }

        [Fact]
        public void MallKingdeeRequestsAreLoggedWithTheirAnswer()
        {
            Harness.Clear("app_posterror_log");
            var answer = Harness.Get(new MallKingDeeBaseHandler(), "api=GetWorkorder&sign=s");
            Assert.Equal(501, answer.Status);
            // The logged Response equals the whole body returned, and the logged Request holds the
            // api as JSON.
            Assert.Equal(answer.Body, Harness.Scalar<string>("select Response from app_posterror_log"));
            Assert.Contains("\"api\":\"GetWorkorder\"", Harness.Scalar<string>("select Request from app_posterror_log"));
        }
    }
}
