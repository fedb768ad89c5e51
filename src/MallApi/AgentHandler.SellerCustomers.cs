/*
 * Handles seller-side customer requests for an agent API: it creates and edits customer records,
 * records payments, links payment bills to sales bills, and adds, soft-deletes and lists
 * house-plan files. Each handler reads its input from the JSON body via getJson or from request
 * fields, validates it, calls one service, and answers through APIUtility.AjaxSuccess or AjaxFail.
 * Files written by AddHousePic and hidden by DeleteHousePic are the same gc_RetailsalesFilesEdit
 * rows that GetPlanFilesByConsumerAddressId reads back. GetStringFirstSpell stands alone and
 * reduces the first character of a string to one uppercase letter, or "*" when it finds no match.
 */
namespace Bralera.Web.WebAPI.MallApi
{
    using Newtonsoft.Json.Linq;
    using Bralera.Models;
    using Bralera.Utils;
    using Bralera.Web.WebAPI.API;
    using Core;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Net;
    using System.Text;
    using System.Web;
    /// <summary>
    /// 经纪人
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>  
        /// 得到汉字首字母  
        /// </summary>  
        /// <param name="cnChar">汉字字符串</param>  
        /// <returns>首字母</returns>  
        public string GetStringFirstSpell(string cnChar)
        {
            // "*" is the fallback for blank input, for two-byte codes outside every range, and for
            // single-byte characters that are neither letters nor digits.
            string strReturn = "*";
            if (string.IsNullOrEmpty(cnChar.Trim()))
                return strReturn;
            // Substring takes the first UTF-16 char, so the byte length below depends on how
            // Encoding.Default encodes that single char.
            cnChar = cnChar.Trim().Substring(0, 1); //只取第一个字母 

            // Encoding.Default is the platform's default code page, so a character counts as
            // double-byte only if that code page encodes it with more than one byte.
            byte[] arrCN = System.Text.Encoding.Default.GetBytes(cnChar);
            if (arrCN.Length > 1)
            {
                int cnNum = (int)arrCN[0];
                int cnNum2 = (int)arrCN[1];
                // The first byte is the high half and the second the low half; e.g. bytes 180 and
                // 0 give (180<<8)+0 = 46080.
                int Code = (cnNum << 8) + cnNum2;
                // The bounds ascend, and index i stands for the letter 'A'+i; entry i is the
                // inclusive lower bound of that letter's range and entry i+1 is its exclusive
                // upper bound.
                int[] AsciiCode = new int[] {
                        45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119,
                        48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446,
                        52218, 52698, 52698, 52698, 52980, 53689, 54481};
                // A code below 45217 matches no range and falls through to "*". Where neighbouring
                // bounds are equal (indexes 8 and 9, and 20 to 22), the lower index's range is
                // empty, so those letters are never returned.
                for (int i = 0; i < 26; i++)
                {
                    // The last letter (i = 25) has no next entry, so 55290 is its exclusive upper
                    // bound; codes at or above it return "*".
                    int temp = 55290;
                    if (i != 25)
                        temp = AsciiCode[i + 1];
                    if (AsciiCode[i] <= Code && Code < temp)
                    {
                        // 65+i is the ASCII code of the letter; e.g. 46080 lies in [45761, 46318)
                        // at i = 2, giving 67, "C".
                        return Encoding.Default.GetString(new byte[] { (byte)(65 + i) });
                    }
                }
                return strReturn;
            }
            else
            {
                int cnNum = (int)arrCN[0];
                // ASCII uppercase A–Z is returned unchanged.
                if ((cnNum >= 65) && (cnNum <= 90))
                    return cnChar;

                // ASCII lowercase is uppercased by subtracting 32, e.g. 'b' 98 becomes 66, "B".
                if ((cnNum >= 97) && (cnNum <= 122))
                    return Encoding.Default.GetString(new byte[] { (byte)(cnNum - 32) });
                //若是数字tel检测
                switch (cnChar)
                {
                    // Each digit maps to the fixed letter in this switch; any other single-byte
                    // character leaves strReturn as "*".
                    case "1":
                        strReturn = "Y";
                        break;
                    case "2":
                        strReturn = "E";
                        break;
                    case "3":
                        strReturn = "S";
                        break;
                    case "4":
                        strReturn = "S";
                        break;
                    case "5":
                        strReturn = "W";
                        break;
                    case "0":
                        strReturn = "L";
                        break;
                    case "6":
                        strReturn = "L";
                        break;
                    case "7":
                        strReturn = "Q";
                        break;
                    case "8":
                        strReturn = "B";
                        break;
                    case "9":
                        strReturn = "J";
                        break;
                }
                return strReturn;
            }

        }
        /// <summary>
        /// 导购创建客户档案
        /// </summary>
        public void CreateCustomerBySeller(SecureWorker user, HttpContext context)
        {
            // The caller's account is looked up again, restricted to enabled users, so that the
            // organisation code comes from the user table rather than from the token.
            sys_userService userService = new sys_userService();

            sys_user userModel = userService.GetModel(ParamQuery.Instance()
                .Select("OrganizeCode,UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);

            // A missing, disabled, or organisation-less account drops straight to the "账号信息错误"
            // failure without reading the body.
            if (userModel != null && !string.IsNullOrEmpty(userModel.OrganizeCode))
            {
                string paramJArray = getJson(context);

                JObject paramsData = (JObject)JsonConvert.DeserializeObject(paramJArray);
                // A JSON null here yields an empty ToString, so both an absent key and a null or
                // empty value are rejected.
                if (paramsData["Name"] == null || paramsData["Name"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (paramsData["Mobile"] == null || paramsData["Mobile"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                sms_ConsumerService consumerService = new sms_ConsumerService();

                // The raw JSON text is passed through unchanged, and the service reads the
                // remaining fields itself. A non-empty return string is an error message that is
                // relayed verbatim to the client.
                string msg = consumerService.CreateCustomerBySeller(paramJArray, userModel.OrganizeCode, userModel.UserCode);
                if (!string.IsNullOrEmpty(msg))
                {
                    APIUtility.AjaxFail("0", msg, HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                APIUtility.AjaxSuccess("1", "操作成功!", context);

            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// 导购编辑客户档案
        /// </summary>
        public void EditCustomerBySeller(SecureWorker user, HttpContext context)
        {

            sys_userService userService = new sys_userService();

            sys_user userModel = userService.GetModel(ParamQuery.Instance()
                .Select("OrganizeCode,UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);

            // Same account gate as CreateCustomerBySeller; edits are scoped by the looked-up
            // OrganizeCode and UserCode.
            if (userModel != null && !string.IsNullOrEmpty(userModel.OrganizeCode))
            {
                string paramJArray = getJson(context);

                JObject paramsData = (JObject)JsonConvert.DeserializeObject(paramJArray);
                // Editing additionally requires ConsumerID, which identifies the record to change.
                if (paramsData["ConsumerID"] == null || paramsData["ConsumerID"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "客户档案编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (paramsData["Name"] == null || paramsData["Name"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (paramsData["Mobile"] == null || paramsData["Mobile"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                sms_ConsumerService consumerService = new sms_ConsumerService();

                int isSucess = consumerService.EditCustomerBySeller(paramJArray, userModel.OrganizeCode, userModel.UserCode);
                // Only a zero return counts as failure; any other value is reported as success.
                if (isSucess == 0)
                {
                    APIUtility.AjaxFail("0", "操作失败!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                APIUtility.AjaxSuccess("1", "操作成功!", context);

            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        /// <summary>
        /// 导购-添加收款
        /// </summary>
        public void AddPayLog(SecureWorker user, HttpContext context)
        {
            // Unlike the customer handlers, this one does not re-check the account and uses the
            // SecureWorker fields directly.
            string paramJArray = getJson(context);
            JObject paramsData = (JObject)JsonConvert.DeserializeObject(paramJArray);

            string customerid = "";//客户档案编号
            // Only key presence is checked, so a present key holding an empty string or a JSON
            // null is accepted as an empty value.
            if (paramsData["ConsumerID"] != null)
            {
                customerid = paramsData["ConsumerID"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "客户档案编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string retailsalesbillno = "";//零售单号
            if (paramsData["BillNo"] != null)
            {
                retailsalesbillno = paramsData["BillNo"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "销售单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string bankAccount = "";//收款账号
            if (paramsData["BankAccount"] != null)
            {
                bankAccount = paramsData["BankAccount"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "收款账号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            decimal payTotalMSum = 0;//收款金额
            if (paramsData["PayMoney"] != null)
            {
                // Convert.ToDecimal throws a FormatException for non-numeric text, including the
                // empty string that a JSON null produces.
                payTotalMSum = Convert.ToDecimal(paramsData["PayMoney"].ToString());
            }
            else
            {
                APIUtility.AjaxFail("0", "收款金额不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // The DateTime.Now default never reaches the service: the branch either replaces it
            // with the parsed date or returns. Unlike the other fields, an empty PayDate is
            // rejected.
            DateTime? payDate = DateTime.Now;
            if (paramsData["PayDate"] != null && !string.IsNullOrEmpty(paramsData["PayDate"].ToString()))
            {
                payDate = Convert.ToDateTime(paramsData["PayDate"].ToString());
            }
            else
            {
                APIUtility.AjaxFail("0", "收款日期不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string payType = "";//收款方式payType
            if (paramsData["PayType"] != null)
            {
                payType = paramsData["PayType"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "收款方式不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string payPic = "";//收款凭证payPic
            if (paramsData["PayPic"] != null)
            {
                payPic = paramsData["PayPic"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "请上传收款凭证!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string payRemark = "";//收款备注
            // PayRemark and ConsumerAddressId are optional and default to empty strings.
            if (paramsData["PayRemark"] != null)
            {
                payRemark = paramsData["PayRemark"].ToString();
            }

            string consumerAddressId = "";//客户地址Id
            if (paramsData["ConsumerAddressId"] != null)
            {
                consumerAddressId = paramsData["ConsumerAddressId"].ToString();
            }

            //写日志
            int lodid = new app_error_logService().Insert(ParamInsert.Instance()
     .Column("targetpage", "AddPayLog")
           .Column("errortime", DateTime.Now)
          .Column("errorlevel", "")
          .Column("errormessage", "data:" + paramJArray + ",OrganizeCode:"
          + user.OrganizeCode + ",UserCode:" + user.WorkerCode));

            // Any positive result counts as success.
            int result = new gc_RetailsalesPayLogService().UpdatePayLog(retailsalesbillno, consumerAddressId,
                "", "", payPic, payDate,
                payType, bankAccount, payTotalMSum,
                user.WorkerName, payRemark, customerid, false, null, user.WorkerCode, "", 0);
            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "新增收款成功!", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "新增收款失败!", HttpStatusCode.MethodNotAllowed, context);
            }

        }

        /// <summary>
        /// 导购-上传户型图纸
        /// </summary>
        public void AddHousePic(SecureWorker user, HttpContext context)
        {
            string paramJArray = getJson(context);
            JObject paramsData = (JObject)JsonConvert.DeserializeObject(paramJArray);

            // As in AddPayLog, only key presence is checked, so empty strings are accepted.
            string customerid = "";//客户档案编号
            if (paramsData["ConsumerID"] != null)
            {
                customerid = paramsData["ConsumerID"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "客户档案编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string consumerAddressId = "";//客户地址Id
            if (paramsData["ConsumerAddressId"] != null)
            {
                consumerAddressId = paramsData["ConsumerAddressId"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "客户地址Id不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string picUrl = "";//图纸

            if (paramsData["PicUrl"] != null)
            {
                picUrl = paramsData["PicUrl"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "请上传户型图纸!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            gc_RetailsalesFilesEditService service = new gc_RetailsalesFilesEditService();

            // FileSource "1" matches the default source that GetPlanFilesByConsumerAddressId
            // filters on. CreatePerson is stored here because DeleteHousePic only removes rows
            // whose creator matches its own caller.
            int result = service.Insert(ParamInsert.Instance()
                .Column("FileName", "户型图纸")
                .Column("ConsumerID", customerid).Column("ConsumerAddressId", consumerAddressId)
                .Column("PicUrl", picUrl).Column("FileSource", "1").Column("FileType", "1001")
                .Column("CreateDate", DateTime.Now).Column("CreatePerson", user.WorkerCode)
                .Column("UpdateDate", DateTime.Now).Column("UpdatePerson", user.WorkerCode));

            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "提交成功!", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "提交失败!", HttpStatusCode.MethodNotAllowed, context);

            }
        }
        /// <summary>
        /// 导购-关联销售单
        /// </summary>
        public void RetailsalesPayLogBindBillNo(SecureWorker user, HttpContext context)
        {

            string paramJArray = getJson(context);
            JObject paramsData = (JObject)JsonConvert.DeserializeObject(paramJArray);

            // Same presence-only checks as AddPayLog.
            string PayLogBillNo = "";//收款单号
            if (paramsData["PayLogBillNo"] != null)
            {
                PayLogBillNo = paramsData["PayLogBillNo"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "收款单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string retailsalesbillno = "";//零售单号
            if (paramsData["BillNo"] != null)
            {
                retailsalesbillno = paramsData["BillNo"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "销售单号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }


            // A positive result means linked; -1 is a distinct outcome with its own message.
            int result = new gc_RetailsalesPayLogService().UpdateRetailsalesPayLogByBillNo(null,
                user.WorkerCode, PayLogBillNo, retailsalesbillno);
            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "关联销售单成功!", context);
            }
            else if (result == -1)
            {
                // This case is sent with success code "1" and only the message explains that the
                // payment was refunded, so clients must read the message to tell it apart.
                APIUtility.AjaxSuccess("1", "该收款单据已退款,暂不能关联销售单!", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "关联销售单失败!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// 导购-删除户型图纸
        /// </summary>
        public void DeleteHousePic(SecureWorker user, HttpContext context)
        {
            // Unlike the JSON handlers, this reads ID from the request's query or form values, and
            // an empty value is rejected.
            string ID = "";//对应的ID
            if (!string.IsNullOrEmpty(context.Request["ID"]))
            {
                ID = context.Request["ID"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "记录ID不能为空!", HttpStatusCode.MethodNotAllowed, context);

                return;
            }
            gc_RetailsalesFilesEditService service = new gc_RetailsalesFilesEditService();

            // This is a soft delete that sets Deleted = 1, and it is filtered on CreatePerson, so
            // a seller can only delete rows they created. A foreign or unknown ID updates nothing
            // and is reported as failure.
            int result = service.Update(ParamUpdate.Instance().Column("Deleted", 1)
                .Column("UpdatePerson", user.WorkerCode).Column("UpdateDate", DateTime.Now)
                .AndWhere("id", ID).AndWhere("CreatePerson", user.WorkerCode));

            if (result > 0)
            {
                APIUtility.AjaxSuccess("1", "删除成功!", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "删除失败!", HttpStatusCode.MethodNotAllowed, context);
            }

        }

        /// <summary>
        /// 导购-获取客户方案图纸列表
        /// </summary>
        public void GetPlanFilesByConsumerAddressId(SecureWorker user, HttpContext context)
        {
            // The "1" default never applies, because an empty FileSource returns a failure.
            string FileSource = "1";//方案来源
            if (!string.IsNullOrEmpty(context.Request["FileSource"]))
            {
                FileSource = context.Request["FileSource"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "方案来源不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            string ConsumerAddressId = "";//客户地址Id
            if (!string.IsNullOrEmpty(context.Request["ConsumerAddressId"]))
            {
                ConsumerAddressId = context.Request["ConsumerAddressId"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "地址Id不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            string AddressDetail = "";
            // The address text is optional; an unknown ID leaves Address as an empty string
            // instead of failing.
            string detailAddress = new sms_ConsumerAddressService().GetField<string>(ParamQuery.Instance().Select("DetailAddress")
                .AndWhere("ID", ConsumerAddressId));
            if (!string.IsNullOrEmpty(detailAddress))
            {
                AddressDetail = detailAddress;
            }

            // The left join keeps files whose creator has no sys_user row, with a null
            // CreatePersonName. Rows soft-deleted by DeleteHousePic are excluded, and ordering by
            // ID ascending lists files in insertion order.
            List<dynamic> PlanList = new gc_RetailsalesFilesEditService().GetDynamicList(ParamQuery.Instance()
                .Select("A.id,A.PicUrl,A.CreateDate,B.UserName as CreatePersonName,A.FileUrl")
              .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson")
                .AndWhere("A.ConsumerAddressId", ConsumerAddressId)
                .AndWhere("A.FileSource", FileSource)
                .AndWhere("A.Deleted", 0)
                .OrderBy("A.ID ASC"));


            // An ExpandoObject is used as a dictionary so the response gets exactly the two keys
            // Address and PlanList.
            IDictionary<string, object> responseData = new ExpandoObject();
            responseData["Address"] = AddressDetail;
            responseData["PlanList"] = PlanList;

            // The serialized payload is passed as AjaxSuccess's first argument, where the other
            // handlers pass the code "1".
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(responseData), "操作成功", context);
        }
    }
}
