/*
 * Two request handlers load a stored water-treatment solution, rewrite its HTML and render it to
 * PDF and Word files in a PDF folder under the application root. GetWaterSolutionsEmail first
 * records the requested recipient in the solution-email table under a newly generated RowId. It
 * then requires a creator user, mails the PDF to the recipient and the Word file to that user, and
 * writes the PDF path back onto the same email row. GetWaterSolutionsFile sends no email and
 * checks no user; it passes an organization name found through a fixed manual code to the PDF
 * generator and returns a path built from a configured prefix. Each method reports expected
 * failures with APIUtility.AjaxFail and turns any exception into a NotImplemented response that
 * carries the exception text.
 */
using System;
using System.IO;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 水处理
    /// </summary>
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        #region 1.0、方案邮箱传递

        /// <summary>
        /// 方案邮箱传递
        /// </summary>
        /// <returns></returns>
        protected void GetWaterSolutionsEmail(SecureWorker user, HttpContext context)
        {
            try
            {
                #region Tip:1.0参数解析
                sys_codeService codeService = new sys_codeService();
                sys_WaterSolutionEmailService waterService = new sys_WaterSolutionEmailService();
                string WaterSolutionID = context.Request["WaterSolutionID"];//解决方案ID
                string Email = context.Request["Email"];//邮箱
                // The key is requested before the parameters are checked, so one is drawn even for
                // requests that are then rejected; the same RowId later picks out this exact row
                // for the FilePath update.
                string RowId = waterService.GetNewKey("RowId", "maxplus");
                #endregion
                
                #region Tip:2.0添加方案邮箱
                // Both values are required, and a missing or empty one fails with NotAcceptable
                // before anything is written.
                if (string.IsNullOrEmpty(WaterSolutionID) ||
                    string.IsNullOrEmpty(Email))
                {
                    APIUtility.AjaxFail("0", "参数不能为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                // The insert comes before the solution and user lookups, so the email row remains
                // recorded even if those later checks fail.
                int res = waterService.Insert(ParamInsert.Instance().
                    Column("WaterSolutionID", WaterSolutionID).
                    Column("RowId", RowId).
                    Column("Email", Email));


                // A result of 0 is taken to mean no row was inserted.
                if (res == 0)
                {
                    APIUtility.AjaxFail("0", "插入解决方案email记录失败！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                #endregion

                #region Tip：3.0根据此邮箱获取方案数据
                var iFormatProvider = new { WaterSolutionID, RowId };
                sys_WaterSolutionService waterSolutionService = new sys_WaterSolutionService();
                // Only EmployeesID, Company and Solution are loaded, and Company and Solution feed
                // both file generators.
                sys_WaterSolution model = waterSolutionService.GetModel(ParamQuery.Instance().
                    Select("EmployeesID,Company,Solution").
                    AndWhere("WaterSolutionID", WaterSolutionID),true);
                // WaterSolutionID is already known to be non-empty here, so only a missing
                // solution row reaches this branch.
                if (string.IsNullOrEmpty(WaterSolutionID) || model == null)
                {
                    APIUtility.AjaxFail("0", "方案内容为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                // Each Replace works on the previous result, in this order. "/upload" becomes the
                // configured WaterSolutionImg prefix, and every "https" in the text becomes
                // "http". Paragraph wrappers around tables are removed, so
                // "<p><table>…</table></p>" becomes "<table>…</table>".
                if (!string.IsNullOrEmpty(model.Solution))
                {
                    model.Solution = model.Solution.Replace("/upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                    model.Solution = model.Solution.Replace("https", "http");
                    model.Solution = model.Solution.Replace("<p><table", "<table");
                    model.Solution = model.Solution.Replace("</table></p>", "</table>");
                }
                
                sys_user CreatorUser = null;
                if (user != null)
                {
                    // The creator is matched by UserMobile equal to the caller's WorkerCode, and
                    // with no caller the lookup is skipped and the check below fails.
                    CreatorUser = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", user.WorkerCode),true);
                }

                // Email and Description are both passed to SendEmail as its last two arguments, so
                // both must be present.
                if (CreatorUser == null || string.IsNullOrEmpty(CreatorUser.Email) || string.IsNullOrEmpty(CreatorUser.Description))
                {
                    APIUtility.AjaxFail("0", "用户email异常！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                #endregion

                #region Tip:验证转换路径存在

                // The folder is created on demand, and both generators write their output into it.
                string filePath = HttpRuntime.AppDomainAppPath.ToString() + "PDF/";
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                #endregion

                #region Tip:生成PDF文件
                // An empty string is passed as the fourth argument here, while the file-transfer
                // handler passes an organization name.
                string filenamepdf = ConvertPDF.CreatConvertFilePath(model.Solution, model.Company, filePath, "");
                string filenameword = ConvertPDF.CreatWordFilePath(model.Solution, model.Company, filePath);
                #endregion

                #region Tip:发送生成文件到指定邮箱、发送报价
                if (!string.IsNullOrEmpty(filePath))
                {//转换pdf、发送邮箱、返回相对服务器应用程序的物理文件路径

                    // The PDF goes to the requested address and the Word file goes to the
                    // creator's own address. Both sends are attempted whatever the first one
                    // returns.
                    bool respdf = SendEmail("蓝泉净水解决方案", "蓝泉净水解决方案内容", Email, filenamepdf, CreatorUser.Email, CreatorUser.Description);
                    bool resword = SendEmail("蓝泉净水解决方案", "蓝泉净水解决方案内容", CreatorUser.Email, filenameword, CreatorUser.Email, CreatorUser.Description);
                    // Backslashes are turned into forward slashes before the path is stored. The
                    // update runs whether or not the sends succeeded.
                    filenamepdf = filenamepdf.Replace(@"\", "/");
                    int i = waterService.Update(ParamUpdate.Instance()
                        .Column("FilePath", filenamepdf)
                        .AndWhere("WaterSolutionID", WaterSolutionID)
                        .AndWhere("RowId", RowId)
                        );
                    // Success needs both sends to succeed. The payload is the serialized boolean
                    // resword, which is true on this path.
                    if (respdf && resword)
                    {
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(resword), "文件发送成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "文件发送失败！", System.Net.HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                }
                else
                {
                    APIUtility.AjaxFail("0", "转换pdf文件失败！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is sent back to the caller.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context);
            }
        }

        #endregion

        #region 2.0、方案文件传输
        /// <summary>
        /// 方案文件传输
        /// </summary>
        /// <returns></returns>
        protected void GetWaterSolutionsFile(SecureWorker user, HttpContext context)
        {
            try
            {
                #region Tip:1.0参数解析
                sys_codeService codeService = new sys_codeService();
                sys_WaterSolutionEmailService waterService = new sys_WaterSolutionEmailService();
                string WaterSolutionID = context.Request["WaterSolutionID"];//解决方案ID
                string RowId = waterService.GetNewKey("RowId", "maxplus");
                #endregion

                #region Tip：2.0获取方案数据
                var iFormatProvider = new { WaterSolutionID, RowId };
                sys_WaterSolutionService waterSolutionService = new sys_WaterSolutionService();
                sys_WaterSolution model = waterSolutionService.GetModel(ParamQuery.Instance().
                    Select("EmployeesID,Company,Solution").
                    AndWhere("WaterSolutionID", WaterSolutionID), true);
                // In this method this check is the only validation of WaterSolutionID, and it runs
                // after the query.
                if (string.IsNullOrEmpty(WaterSolutionID) || model == null)
                {
                    APIUtility.AjaxFail("0", "方案内容为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                // This uses the same ordered rewrite as the email handler, so the two outputs
                // match for the same solution.
                if (!string.IsNullOrEmpty(model.Solution))
                {
                    model.Solution = model.Solution.Replace("/upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                    model.Solution = model.Solution.Replace("https", "http");
                    model.Solution = model.Solution.Replace("<p><table", "<table");
                    model.Solution = model.Solution.Replace("</table></p>", "</table>");
                }
                #endregion

                #region Tip:验证转换路径存在

                string filePath = HttpRuntime.AppDomainAppPath.ToString() + "PDF/";
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                #endregion

                #region Tip:1.1.3、增加公司到文件名称-生成合并文件
                sms_ServiceManualService manualService = new sms_ServiceManualService();
                sys_organizeService organizeService = new sys_organizeService();
                // The organization comes from the manual with a fixed code, and its name is then
                // looked up. If either row is missing, dereferencing the null model throws, and
                // the catch below reports it as NotImplemented.
                string organize = manualService.GetModel(ParamQuery.Instance()
                                                         .Select("Organize")
                                                         .AndWhere("ManualCode", "SM-241231-00015"),true).Organize;
                string wyOrganizeName = organizeService.GetModel(ParamQuery.Instance()
                                                  .Select("OrganizeName")
                                                  .AndWhere("OrganizeCode", organize),true).OrganizeName;
                #endregion

                #region Tip:生成PDF文件
                // The organization name goes in as the fourth argument, which the email handler
                // leaves empty.
                string filenamepdf = ConvertPDF.CreatConvertFilePath(model.Solution, model.Company, filePath, wyOrganizeName);
                string filenameword = ConvertPDF.CreatWordFilePath(model.Solution, model.Company, filePath);
                // The physical application root is swapped for the ImagePath setting. For example,
                // with root "C:\app\" and output "C:\app\PDF\a.pdf" the result is ImagePath +
                // "PDF\a.pdf". The swap only works when the generator returns paths starting with
                // that root, and backslashes are not converted here.
                string path = filenamepdf.Replace(HttpRuntime.AppDomainAppPath.ToString(), ZConfig.GetOtherConfigString("ImagePath"));
                #endregion

                #region Tip:返回生成文件路径
                if (!string.IsNullOrEmpty(filePath))
                {
                    // Only the rewritten path is returned, inside an object under the key
                    // filepath.
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { filepath = path }), "文件发送成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "转换pdf文件失败！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                #endregion
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context);
            }
        }

        #endregion
    }
}
