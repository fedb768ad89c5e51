/*
 * Registers a worker from a request's mobile number and SMS verification code, replying through
 * APIUtility.AjaxFail or AjaxSuccess. The steps run in order. First it checks the code against a
 * stored SMS record. Then it creates or reuses an sms_worker row and rewrites the worker's service
 * areas. Next it creates the organize, user, role, organize-map and worker-organize rows, plus a
 * warehouse if none exists. The province maps and the final worker update come last. Area names
 * and codes go into one list while parsing and are read only after the organize insert, so that
 * list links the two halves.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Utils.CommonModel;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// Reads all inputs from context.Request and ends by writing a response, with nothing
        /// returned; each early exit writes a fail response and returns.
        /// </summary>
        public void WorkerReg(HttpContext context)
        {
            string mobile = context.Request["mobile"];
            string vcode = context.Request["vcode"];
            string createtime = context.Request["createtime"];
            // Absent isDistribute becomes "0", which is stored on the organize row. An absent
            // TuiMobile becomes "", so the referral check and the final worker update never get
            // null.
            string isDistribute = context.Request["isDistribute"] ?? "0";
            string TuiMobile = context.Request["TuiMobile"] ?? "";//推荐人
            string area = context.Request["area"];
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(vcode))
            {
                APIUtility.AjaxFail("0", "手机号或验证码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // Looks up the SMS record matching mobile, code and TimeToken. The ?? fallback gives
            // an empty model on no match, so the single GUID check below covers both no match and
            // an empty record.
            sms_SendMsg popenYD = new sms_SendMsgService().GetModel(
                ParamQuery.Instance()
                .AndWhere("Moblie", mobile)
                .AndWhere("Code", vcode)
                .AndWhere("TimeToken", createtime), true
            ) ?? new sms_SendMsg();

            if (string.IsNullOrEmpty(popenYD.GUID))
            {
                APIUtility.AjaxFail("0", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // WorkerCode is always written as the mobile number by this method, so a lookup by
            // mobile finds rows an earlier call created.
            var workerModel = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", mobile), true);
            var code = "";
            // Within this method WorkerName is written only by the final update, so a row with
            // both code and name is a finished registration and is rejected. A row with a code but
            // no name comes from an earlier call that never reached that update, and it is reused
            // below.
            if (workerModel != null && (!string.IsNullOrEmpty(workerModel.WorkerCode) && !string.IsNullOrEmpty(workerModel.WorkerName)))
            {
                APIUtility.AjaxFail("0", "该手机号码已经注册，请确认", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                if (workerModel != null && !string.IsNullOrEmpty(workerModel.WorkerCode))
                {//如果已经有注册，直接提交申请
                    code = workerModel.WorkerCode;

                }
                else
                {
                    // The referral row is written only when a new worker row is created, so
                    // retrying on an unfinished row adds no second recommendation.
                    if (!string.IsNullOrWhiteSpace(TuiMobile))
                    {
                        //注册成功+插入推荐邀请
                        new sms_ConsumerRecommendService().Insert(ParamInsert.Instance().Column("RecommendMobile", TuiMobile).Column("LogonMobile", mobile).Column("LogonDate", DateTime.Now).Column("PlatType", "1"));

                    }
                    // StoreKeyWithType produces the WorkerNo for the new row. Setting code to the
                    // mobile afterwards lets the area block run on this path too.
                    var workerNoLx = new sms_workerService().StoreKeyWithType(null, "WN", "yymmdd", 5, "sms_worker", "WorkerNo");
                    new sms_workerService().Insert(ParamInsert.Instance().Column("mobile", mobile).Column("WorkerCode", mobile).Column("WorkerNo", workerNoLx));
                    code = mobile;
                }
                // addressModelList gathers distinct province, city and town entries from every
                // area. prov, city1, town and zone are reset per entry inside the loop.
                List<AddressModel> addressModelList = new List<AddressModel>();
                dynamic ada = null;
                string prov = "";
                string city1 = "";
                string town = "";
                string zone = "";
                if (!string.IsNullOrEmpty(area) && !string.IsNullOrEmpty(code))
                {
                    // This worker's existing area rows are deleted first, so a repeated call
                    // replaces the areas rather than adding to them. That happens only when area
                    // is non-empty.
                    new sms_WorkerAreaService().Delete(
                        ParamDelete.Instance().AndWhere("workerCode", code)
                    );

                    // area is a comma list of slash paths. For example, "A/B/C,A/D" gives two
                    // entries: prov A, city B, town C; then prov A, city D, town "".
                    string[] areaSplit = area.Split(',');

                    for (int x = 0; x < areaSplit.Length; x++)
                    {
                        string province_code = "";
                        string city_code = "";
                        string town_code = "";
                        string zone_code = "";


                        string[] areaDetailSplit = areaSplit[x].Trim().Split('/');

                        // Split always returns at least one element, so index 0 exists. Levels
                        // beyond the given depth stay "".
                        prov = areaDetailSplit[0];
                        city1 = ""; town = ""; zone = "";

                        if (areaDetailSplit.Length > 1) city1 = areaDetailSplit[1];

                        if (areaDetailSplit.Length > 2) town = areaDetailSplit[2];

                        if (areaDetailSplit.Length > 3) zone = areaDetailSplit[3];

                        Dictionary<string, string> addressDictionary = new Dictionary<string, string>();

                        addressDictionary.Add("province", prov);
                        addressDictionary.Add("city", city1);
                        addressDictionary.Add("district", town);
                        addressDictionary.Add("Zone", zone);
                        // GetAddressOnline turns the names into codes. When it returns null, all
                        // codes stay "" and the area row is still inserted with names only.
                        ada = new sys_addressCodeService().GetAddressOnline(null, addressDictionary);
                        if (ada != null)
                        {
                            province_code = ada.Province.ToString();
                            city_code = ada.City.ToString();
                            town_code = ada.Town.ToString();

                            // Zone may be null, so it is turned into "" instead of calling
                            // ToString on it.
                            zone_code = ada.Zone == null ? "" : ada.Zone.ToString();

                        }

                        AddressModel myModel = new AddressModel
                        {
                            AddressName = prov,
                            AddressCode = province_code
                        };

                        // Entries are deduplicated by AddressCode alone, across all levels and
                        // entries. With "A/B/C,A/D", province A is added once. Because every entry
                        // whose lookup failed has the code "", only the first such name survives.
                        if (!addressModelList.Exists(delegate (AddressModel t) { return t.AddressCode == myModel.AddressCode; }))
                        {
                            addressModelList.Add(myModel);
                        }
                        myModel = new AddressModel
                        {
                            AddressName = city1,
                            AddressCode = city_code
                        };
                        if (!addressModelList.Exists(delegate (AddressModel t) { return t.AddressCode == myModel.AddressCode; }))
                        {
                            addressModelList.Add(myModel); 
                        }

                        myModel = new AddressModel
                        {
                            AddressName = town,
                            AddressCode = town_code
                        };
                        if (!addressModelList.Exists(delegate (AddressModel t) { return t.AddressCode == myModel.AddressCode; }))
                        {
                            addressModelList.Add(myModel);
                        }

                        // Each area entry gets its own sms_WorkerArea row, even when provinces
                        // repeat. The zone is not written, and WorkerCode is the mobile, which
                        // equals code on both paths.
                        new sms_WorkerAreaService().Insert(
                                ParamInsert.Instance()
                                    .Column("Rowid", Guid.NewGuid().ToString("N"))
                                    .Column("Province", province_code)
                                    .Column("ProvinceName", prov)
                                    .Column("WorkerCode", mobile)
                                    .Column("City", city_code)
                                    .Column("CityName", city1)
                                    .Column("Town", town_code)
                                    .Column("TownName", town)
                            );


                    }
                }

                // phone is read from the same "mobile" key, so it equals mobile. Name is not
                // validated and may be null.
                string phone = context.Request["mobile"];
                string name = context.Request["Name"];
                string workerShopType = context.Request["WorkerShopType"];
                // This check runs after the worker, referral and area rows are written, so failing
                // here leaves them in place. A retry then takes the unfinished-row path.
                if (string.IsNullOrEmpty(workerShopType))
                {
                    APIUtility.AjaxFail("0", "请选择身份类型", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                string industryParentType = context.Request["IndustryParentType"] ?? "";
                string IndustryName = "";
                // The raw comma list is saved against the organize code. Each code's sys_code text
                // is joined with commas, so "a,b" becomes "textA,textB".
                if (!string.IsNullOrEmpty(industryParentType))
                {
                    new sys_userService().SaveServiceCategoryMap("040101010101" + phone, industryParentType);
                    string[] indusArr = industryParentType.Split(',');
                    foreach (var item in indusArr)
                    {
                        IndustryName += new sys_codeService().GetField<string>(ParamQuery.Instance().Select("text").AndWhere("code", item)) + ",";
                    }
                    IndustryName = IndustryName.TrimEnd(',');
                }
                string remark = context.Request["Remark"];

                // The organize code is the fixed prefix plus phone, and the same string is reused
                // as OrganizeCode in the later rows and as UserCode in the province map. i gates
                // the block at 278. The contact period runs 180 days from now.
                int i = new sys_organizeService().Insert(
                    ParamInsert.Instance()
                        .Column("OrganizeCode", "040101010101" + phone)
                        .Column("ParentCode", "040101010101")
                        .Column("PointShortName", name)
                        .Column("OrganizeName", name)
                        .Column("PointManageMan", name)
                        .Column("isDistribute", isDistribute)
                        .Column("PointManageTel", phone)
                        .Column("PointServiceTel", phone)
                        .Column("PointAddress", "")
                        .Column("Industry", industryParentType)
                        .Column("IndustryName", IndustryName)
                        .Column("IsPractice", "")
                        .Column("ServiceMeasures", "0")
                        .Column("IsUsedMaterial", "1")
                        .Column("IsValidPoint", "1")
                        .Column("IsGetPicFromMobile", "1")
                        .Column("OrganizeLevel", "")
                        .Column("RecommandOrganize", "")
                        .Column("RecommandOrganizeName", "")
                        .Column("PointContactBeginTime", DateTime.Now)
                        .Column("PointContactEndTime", DateTime.Now.AddDays(180))
                        .Column("UperOrganize", "")
                        .Column("MicroOpenID", "")
                        .Column("PicUrl", "")
                        .Column("OrganizeID", ApiUtils.GetOrganizeID("040101010101" + phone, name)).Column("NetPointType", "03")
                        .Column("AuditState", "passed")
                        .Column("IsServicePoint", "1")
                );
                // The user logs in with phone as UserCode and UserId. Password holds the lowercase
                // result of NewKey.GetMd5HashStr on a fixed string. j is never checked.
                int j = new sys_userService().Insert(
                    ParamInsert.Instance()
                        .Column("UserCode", phone)
                        .Column("UserId", phone)
                        .Column("UserName", name)
                        .Column("Password", NewKey.GetMd5HashStr("1234").ToLower())
                        .Column("OrganizeCode", "040101010101" + phone)
                        .Column("OrganizeName", name)
                        .Column("UserMobile", phone)
                        .Column("IsEnable", true)
                );

                // m is overwritten by each later insert, and none of these results is checked.
                int m = new sys_userRoleMapService().Insert(
                    ParamInsert.Instance()
                        .Column("RoleCode", "001")
                        .Column("UserCode", phone)
                );
                m = new sys_userOrganizeMapService().Insert(
                    ParamInsert.Instance()
                        .Column("OrganizeCode", "040101010101" + phone)
                        .Column("UserCode", phone)
                );

                // Links the worker to the organize with IsPay 0 and a service window of 30 days
                // from now.
                int k = new sms_WorkerOrganizeService().Insert(
                    ParamInsert.Instance()
                        .Column("WorkerCode", phone)
                        .Column("OrganizeCode", "040101010101" + phone)
                        .Column("IsPay", 0)
                        .Column("IsDeleted", 0)
                        .Column("WorkerType", "worker")
                        .Column("ServiceBeginTime", DateTime.Now)
                        .Column("ServiceEndTime", DateTime.Now.AddDays(30))
                );
                // The warehouse is keyed by phone. It and its organize and user maps are created
                // only when no warehouse with that code exists, so a retry creates no duplicates.
                string warehouseCode = new sys_warehouseService().GetField<string>(ParamQuery.Instance().Select("WarehouseCode").AndWhere("WarehouseCode", phone));
                if (string.IsNullOrEmpty(warehouseCode))
                {
                    m = new sys_warehouseService().Insert(ParamInsert.Instance()
                        .Column("WarehouseCode", phone)
                        .Column("ParentCode", "01")
                        .Column("WarehouseSeq", 0)
                        .Column("WarehouseName", name + "仓库")
                        .Column("Description", "")
                        .Column("IsEnable", true)
                        .Column("IsServicePoint", true)
                        .Column("MoneyLimited", 0)
                        .Column("UsedLimited", 0)
                        .Column("OrganizeCode", "040101010101" + phone)
                        .Column("CreatePerson", name)
                        .Column("CreateDate", DateTime.Now)
                    );
                    m = new sys_warehouseOrganizeMapService().Insert(ParamInsert.Instance()
                        .Column("WarehouseCode", phone)
                        .Column("OrganizeCode", "040101010101" + phone)
                    );
                    m = new sys_userWarehouseMapService().Insert(ParamInsert.Instance()
                        .Column("UserCode", phone)
                        .Column("WarehouseCode", phone)
                    );
                }


                string ManageAreaName = "";
                // The province maps, ManageAreaName and the final worker update run only when the
                // organize insert reported affected rows. The success reply below is sent either
                // way.
                if (i > 0)
                {
                    // Old province maps for this organize code are deleted before the collected
                    // codes are inserted. Every entry goes into ProvinceID, including city and
                    // town codes.
                    new sys_userProvinceMapService().Delete(
                        ParamDelete.Instance().AndWhere("UserCode", "040101010101" + phone)
                    );

                    foreach (var item in addressModelList)
                    {
                        new sys_userProvinceMapService().Insert(
                            ParamInsert.Instance()
                                .Column("UserCode", "040101010101" + phone)
                                .Column("ProvinceID", item.AddressCode)
                        );

                        // Names are joined in list order, and the trailing comma is trimmed in the
                        // update, so A, B, C becomes "A,B,C".
                        ManageAreaName += item.AddressName + ",";
                    }

                    new sys_organizeService().Update(
                        ParamUpdate.Instance()
                            .Column("ManageAreaName", ManageAreaName.TrimEnd(','))
                            .AndWhere("OrganizeCode", "040101010101" + phone)
                    );

                    // This update sets WorkerName and marks the worker passed, which makes the
                    // check at the top reject this mobile afterwards. The OrganizeName column
                    // receives the organize code. z is not checked.
                    int z = new sms_workerService().Update(
                        ParamUpdate.Instance()
                            .Column("WorkerName", name)
                            .Column("WorkerShopType", workerShopType)
                            .Column("AuditState", "passed")
                            .Column("IsStationLeader", "1")
                            .Column("Address", "")
                            .Column("IndustryParentType", industryParentType)
                            .Column("IndustryParentTypeName", IndustryName)
                            .Column("Remark", remark)
                            .Column("OrganizeName", "040101010101" + phone)
                            .Column("TuiMobile", TuiMobile)   //扫推荐码成功后记录推荐人手机
                            .AndWhere("workercode", phone)
                    );
                }

                // Success is reported once the WorkerShopType check has passed, whatever the
                // insert counts were.
                APIUtility.AjaxSuccess("1", "提交成功", context);
            }
            return;
        }
    }
}
