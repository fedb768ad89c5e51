/*
 * Looks up the calling worker's enabled user record to get its organize code, then loads that
 * organization's details. It turns the stored picture names into paths under the configured image
 * base and fills a few display fields. The result is returned as a JSON success response. If there
 * is no enabled user, or it has no organize code, a failure response is written instead.
 */
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void GetOrganizeByCode(HttpContext context,SecureWorker user)
        {
            // Only OrganizeCode is read, and only from a row that matches the worker's code and
            // has IsEnable set to 1.
            var sys_user = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("OrganizeCode")
               .AndWhere("UserCode",user.WorkerCode)
               .AndWhere("IsEnable",1));

            if (sys_user!=null&&!string.IsNullOrEmpty(sys_user.OrganizeCode))
            {
                // The isnull wrappers turn NULL columns into empty strings, so the later checks
                // can compare against "" without meeting null.
                var organize = new sys_organizeService().GetDynamic(ParamQuery.Instance()
                    .Select("isnull(TakeGoodsPerson,'') as TakeGoodsPerson,isnull(TakeGoodsPhone,'') as TakeGoodsPhone,isnull(TakeGoodsAddress,'') as TakeGoodsAddress,OrganizeName,PointManageMan,PointManageTel,PointAddress,Industry,OrganizeLevel,UperOrganize,UperOrganize,IsPractice,PicUrl,WXPic,State,Type,isnull(CertificationPeopleName,'') as CertificationPeopleName,isnull(CertificationPeopleCard,'') as CertificationPeopleCard,isnull(FRIDCardPic,'') as FRIDCardPic,isnull(Remark,'') as Remark,isnull(FRAccountPic,'') as FRAccountPic,isnull(BusinessLicenseCard,'') as BusinessLicenseCard ")
                    .AndWhere("OrganizeCode", sys_user.OrganizeCode)

                    );

                // IsPractice is dynamic and is replaced by display text only when it equals false
                // or true; any other value is left unchanged.
                if (organize.IsPractice == false)
                {
                    organize.IsPractice = "是";
                }
                else 
                {
                    if (organize.IsPractice == true)
                    {
                        organize.IsPractice = "否";
                    }
                    
                }

                List<string> FRIDCardPicList = new List<string>();
                // The column holds file names joined by '|', so "a.jpg|b.jpg" gives two entries,
                // each prefixed by the base path. A ProductImg setting of "../../Upload/img/"
                // becomes "/img/".
                if (organize.FRIDCardPic != "")
                {
                    string[] Pros = organize.FRIDCardPic.Split('|');
                    foreach (string ss in Pros)
                    {
                        FRIDCardPicList.Add((ZConfig.GetConfigString("ProductImg").Replace("../../", "/").Replace("/Upload", "").Replace("/upload", "")) + ss);
                    }
                }
                // An empty list is assigned when there are no pictures, so the field is always
                // set.
                organize.FRIDCardPicList = FRIDCardPicList;

                List<string> FRAccountPicList = new List<string>();
                if (organize.FRAccountPic != "")
                {
                    string[] Pros = organize.FRAccountPic.Split('|');
                    foreach (string ss in Pros)
                    {
                        FRAccountPicList.Add((ZConfig.GetConfigString("ProductImg").Replace("../../", "/").Replace("/Upload", "").Replace("/upload", "")) + ss);
                    }

                }
                organize.FRAccountPicList = FRAccountPicList;

                if (!string.IsNullOrEmpty(organize.WXPic))
                {
                    organize.WXPic = ZConfig.GetConfigString("ProductImg").Replace("../../", "/").Replace("/Upload", "").Replace("/Upload", "").Replace("/upload", "") + organize.WXPic;
                }

                organize.WXNote = "请保存以上图片,微信扫码添加小助手企业微信号,方便接收后续重要信息";


                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(organize), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "机构信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
                
              
        }
    }
}
