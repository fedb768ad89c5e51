/*
 * Completes an agent login: it runs a token login for the agent and then either reports failure or
 * replies with the agent, a token, an expiry time and a hash of token and password.
 */
using System.Web;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;


namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler:BaseHandler
    {
   

        
        public static void GetDataForLoginAgent(dynamic worker, string pass, HttpContext context)
        {
            int logStatus = new Bralera.Models.AccessTokenService().TokenLoginAgent(worker, context.Request["version"]);

            // A status of 0 from the token login is the only failure case. It answers with a
            // GatewayTimeout error instead of a token.
            if (logStatus == 0)
            {
                APIUtility.AjaxFail("0", "登录出错,请稍后再试!", System.Net.HttpStatusCode.GatewayTimeout, context);
            }
            else
            {
                Bralera.Models.AccessTokenService tokenService = new Bralera.Models.AccessTokenService();
                dynamic token = tokenService.GetToken(worker.UserCode, worker.UserId);
                // The hash is the lowercase hex MD5 of the token string followed by the password.
                string hashCode = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(token.token + pass, "MD5").ToLower();
                tokenService.InsertLoginLog(token);
                // expirTime is the server's local time plus 29 days, written with DateTime's
                // default string format.
                APIUtility.AjaxSuccess("{\"Agent\":" + Bralera.Utils.JsonAllStringConvert.SerializeObject(worker) + ", \"token\":\"" + token.token + "\",\"expirTime\":\"" + System.DateTime.Now.AddDays(29) + "\", \"hashCode\":\"" + hashCode + "\"}", "操作成功", context);
            
            }
        }

    }
}
