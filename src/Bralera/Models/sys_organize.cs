using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using System;

namespace Bralera.Models
{
    /// <summary>
    /// An organize (table sys_organize): the company, its branches and the service points under
    /// them, linked by ParentCode ("0", null or empty at the top). A service point is marked by
    /// IsServicePoint = 1 or by NetPointType "02"/"03" (net points).
    /// </summary>
    public class sys_organize
    {
        public string OrganizeCode { get; set; }
        public string OrganizeName { get; set; }
        public string ParentCode { get; set; }
        public string NetPointType { get; set; }
        public bool? IsServicePoint { get; set; }
        public string ManageBrandName { get; set; }
        public string Department { get; set; }
        public bool? IsShareMaterial { get; set; }
        /// <summary>The level of an agent organize ("01" the highest); UperOrganize the organize that recruited it.</summary>
        public string OrganizeLevel { get; set; }
        public string UperOrganize { get; set; }
        public int? OrganizeID { get; set; }
        public string PointManageMan { get; set; }
        public string PointManageTel { get; set; }
        public string PointServiceTel { get; set; }
        public string MicroOpenID { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string OrganizeCode = "OrganizeCode";
        }
        public DateTime? CreateDate { get; set; }
        /// <summary>The organize's shipping address (GetOrganizeAddress/UpdateOrganizeAddress).</summary>
        public string TakeGoodsPerson { get; set; }
        public string TakeGoodsPhone { get; set; }
        public string TakeGoodsAddress { get; set; }
    }

    /// <summary>Companies, branches and service points (table sys_organize).</summary>
    public class sys_organizeService : ServiceBase<sys_organize>
    {
        /// <summary>
        /// The company the organize belongs to: the organize itself or the nearest one up its
        /// ParentCode chain that is no service point. Null when the code is unknown or the chain
        /// ends (or loops) before such an organize.
        /// </summary>
        public sys_organize GetHomeCompanyOrgnazie(string organizeCode)
        {
            var seen = new HashSet<string>();
            var code = organizeCode;
            while (!string.IsNullOrEmpty(code) && code != "0" && seen.Add(code))
            {
                var organize = GetModel(ParamQuery.Instance()
                    .Select("OrganizeCode,OrganizeName,ParentCode,NetPointType,IsServicePoint")
                    .AndWhere("OrganizeCode", code));
                if (organize == null)
                    return null;
                if (!IsPoint(organize))
                    return organize;
                code = organize.ParentCode;
            }
            return null;
        }

        /// <summary>
        /// The organize that serves an area (sys_userProvinceMap), the most precise level of the
        /// address codes given that one serves: .UserCode; null when none does.
        /// </summary>
        public dynamic GetOrganizeCodeByAddress(string province, string city, string town, string zone)
        {
            using (var db = Db.Context())
                return db.Sql("select top 1 UserCode from sys_userProvinceMap where ProvinceID in (@0,@1,@2,@3)"
                    + " order by case ProvinceID when @3 then 0 when @2 then 1 when @1 then 2 else 3 end,ID",
                    province ?? "", city ?? "", town ?? "", string.IsNullOrEmpty(zone) ? "-" : zone).QuerySingle();
        }

        /// <summary>The organizes of an attribute (NetPointType; all when none) as value/text options.</summary>
        public List<object> GetInstitutionalAttributesSelect(string attribute)
        {
            var query = ParamQuery.Instance().Select("OrganizeCode as value,OrganizeName as text,NetPointType").OrderBy("OrganizeCode asc");
            if (!string.IsNullOrEmpty(attribute))
                query.AndWhere("NetPointType", attribute);
            return GetDynamicList(query);
        }

        /// <summary>
        /// The organizes a consumer's IoT device can be activated under, for the app appid: the
        /// organize of the app (sys_OrganizeAppSettings) and all below it, each with its OrganizeID
        /// and ParentCode (a tree grid's rows). None for an unknown app.
        /// </summary>
        public List<dynamic> GetOrganizeForTreeGridForNetAactive(string appid)
        {
            var rows = new List<dynamic>();
            var root = new sys_OrganizeAppSettingsService().GetField<string>(ParamQuery.Instance().Select("Organize").AndWhere("MerchantNo", appid ?? ""));
            if (string.IsNullOrEmpty(root))
                return rows;
            var all = GetDynamicList(ParamQuery.Instance().Select("OrganizeID,OrganizeCode,OrganizeName,ParentCode,PointAddress,PointServiceTel").OrderBy("OrganizeCode"));
            var level = all.Where(o => (string)o.OrganizeCode == root).ToList();
            while (level.Count > 0)
            {
                rows.AddRange(level);
                var codes = new HashSet<string>(level.Select(o => (string)o.OrganizeCode));
                level = all.Where(o => codes.Contains((string)o.ParentCode) && !rows.Contains(o)).ToList();
            }
            return rows;
        }

        /// <summary>
        /// The service points that manage the brand (ManageBrandName) in the location (their managed
        /// areas or address), each when given.
        /// </summary>
        public List<dynamic> GetListByBrandAndLocation(string brand, string location)
        {
            var query = ParamQuery.Instance().Select("OrganizeID,OrganizeCode,OrganizeName,PointShortName,PointAddress,PointServiceTel,PointManageMan,ManageBrandName")
                .AndWhere("", "", w => "(IsServicePoint=1 or NetPointType in ('02','03'))").OrderBy("OrganizeCode");
            if (!string.IsNullOrEmpty(brand))
                query.AndWhere("ManageBrandName", brand, Cp.Like);
            if (!string.IsNullOrEmpty(location))
                query.AndWhere("", "%" + location + "%", w => { var p = w.Param(); return "(ManageAreaName like " + p + " or PointAddress like " + p + ")"; });
            return GetDynamicList(query);
        }

        private static bool IsPoint(sys_organize organize)
        {
            return organize.IsServicePoint == true || organize.NetPointType == "02" || organize.NetPointType == "03";
        }

        /// <summary>The organizes the user may look at on the map (sys_userOrganizeMapLook) with their place.</summary>
        public List<object> GetUserOrganizeMapLookInMap(string userCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.OrganizeCode,B.OrganizeName,B.PointAddress,B.PointManageMan,B.PointManageTel")
                .From("sys_userOrganizeMapLook A inner join sys_organize B on B.OrganizeCode=A.OrganizeCode").AndWhere("A.UserCode", userCode)
                .OrderBy("A.OrganizeCode"));
        }

        /// <summary>The users of the viewer's map organizes who reported a place (sms_workerLocation) on the day.</summary>
        public List<object> GetUserOnLine(string userCode, DateTime date)
        {
            return Located(userCode, date, true);
        }

        /// <summary>The users of the viewer's map organizes who reported no place on the day.</summary>
        public List<object> GetUserOffLine(string userCode, DateTime date)
        {
            return Located(userCode, date, false);
        }

        private List<object> Located(string userCode, DateTime date, bool online)
        {
            var query = ParamQuery.Instance().Select("U.UserCode,U.UserName,U.OrganizeCode,B.OrganizeName")
                .From("sys_user U inner join sys_userOrganizeMapLook A on A.OrganizeCode=U.OrganizeCode left join sys_organize B on B.OrganizeCode=U.OrganizeCode")
                .AndWhere("A.UserCode", userCode)
                .AndWhere("", date.Date, w => (online ? "" : "not ") + "exists (select 1 from sms_workerLocation L where L.WorkerCode=U.UserCode and L.CreateDate>="
                    + w.Param() + " and L.CreateDate<" + w.Param(date.Date.AddDays(1)) + ")")
                .OrderBy("U.UserCode");
            return GetDynamicList(query);
        }

        /// <summary>
        /// A page of the work orders of the organize (its service point's, or of its consumers):
        /// service type, days back (dateOffset), keywords (consumer name, mobile or order), status,
        /// repair type (type), return status (isBack) and industry (industryType, the order's
        /// ServiceCategory), each when given; only the user's own customers when he sees only his own.
        /// </summary>
        public dynamic GetWorkOrderListByMobile(int pageSize, int pageNum, string organizeCode, string serviceTel, string serviceType, string dateOffset, string keywords,
            string type, string status, string isBack, string industryType, sys_user user)
        {
            var query = ParamQuery.Instance()
                .Select("A.WorkOrderID as ServiceNumber,A.CreateDate as CreateTime,A.ServiceType,C.Text as ServiceTypeName,A.Status,D.Text as StatusName,B.Name,B.Mobile,H.DetailAddress")
                .From("sms_WorkOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress H on H.ID=A.ConsumerAddressID "
                    + "left join sys_code C on C.Code=A.ServiceType left join sys_code D on D.Code=A.Status")
                .AndWhere("", organizeCode ?? "", w => "(A.ServicePoint=" + w.Param() + " or B.Organize=" + w.Param() + ")");
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("A.Status", status);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.RepairType", type);
            if (!string.IsNullOrEmpty(isBack))
                query.AndWhere("A.RebackStatus", isBack);
            if (!string.IsNullOrEmpty(industryType))
                query.AndWhere("A.ServiceCategory", industryType);
            if (int.TryParse(dateOffset, out var days) && days > 0)
                query.AndWhere("A.CreateDate", DateTime.Now.Date.AddDays(-days), Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "%" + keywords + "%", w => "(B.Name like " + w.Param() + " or B.Mobile like " + w.Param() + " or A.WorkOrderID like " + w.Param() + ")");
            if (user != null && user.IsSelfView.GetValueOrDefault())
                query.AndWhere("H.BusinessMan", user.UserCode);
            return GetDynamicListWithPaging(query.OrderBy("A.CreateDate desc").Paging(pageNum, pageSize));
        }
    }
}
