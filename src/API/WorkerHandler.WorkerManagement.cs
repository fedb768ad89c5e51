/*
 * Serves the worker and clerk management endpoints: profile lookups, organization details,
 * remaining service days, and adding, editing and deleting staff. Most handlers read form or query
 * values from the request and branch on a type string, "worker" or "clerk". They then query or
 * change rows through service objects fed with ParamQuery, ParamInsert or ParamUpdate builders,
 * and write the outcome with APIUtility.AjaxSuccess or AjaxFail. Handlers that take a SecureWorker
 * work within the caller's WorkerCode and the organization code stored in that worker's
 * OrganizeName. Workers live in sms_worker with memberships in sms_WorkerOrganize, and clerks live
 * in sys_user. No state is kept between calls, because each call creates fresh service instances.
 */
using System;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 返回用户接口信息
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 返回员工信息
        /// </summary>
        public void GetWorkerInfo(SecureWorker user, System.Web.HttpContext context)
        {
            // The caller's own code is used when no WorkerNo is given, and it always scopes the
            // area list.
            var WorkerCode = user.WorkerCode;
            var WorkerNo = context.Request["WorkerNo"];
            // A missing type defaults to "worker". A value other than "worker" or "clerk" matches
            // neither branch below.
            var WorkerType = context.Request["WorkerType"] ?? "worker";//员工类型
            if (WorkerType == "worker")
            {
                object model = null;
                if (!string.IsNullOrEmpty(WorkerNo))
                {
                    // Looks up another worker by WorkerNo. It joins that worker's membership row
                    // for the current organization, which supplies EmployeeType and IsDistribute,
                    // and the address table three times for the province, city and town names.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("*,sysorganize.IsDistribute, Organize.WorkerType as EmployeeType,b.name as ProvinceName,c.name as CityName,d.name as TownName ").
                        From("sms_worker a left join sms_WorkerOrganize Organize on a.WorkerCode=Organize.WorkerCode and  a.OrganizeName=Organize.OrganizeCode  left join sys_organize sysorganize  on sysorganize.OrganizeCode=Organize.OrganizeCode  left join sys_addressCode b on a.province=b.id left join sys_addressCode c on a.city=c.id left join sys_addressCode d on a.town = d.id").
                        AndWhere("WorkerNo", WorkerNo));
                }
                else
                {
                    // Without WorkerNo, returns the caller's own record. IsDistribute comes
                    // straight from the organization in OrganizeName, and no EmployeeType column
                    // is selected.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("*,sysorganize.IsDistribute, b.name as ProvinceName,c.name as CityName,d.name as TownName ").
                       From("sms_worker a left join sys_addressCode b on a.province=b.id left join sys_addressCode c on a.city=c.id left join sys_addressCode d on a.town = d.id  left join sys_organize sysorganize  on sysorganize.OrganizeCode=a.OrganizeName").AndWhere("WorkerCode", WorkerCode));
                }
                // The area list is keyed by the caller's WorkerCode, not by WorkerNo, so it
                // belongs to the logged-in worker in both lookups.
                var models = new sms_WorkerAreaService().GetDynamicList(ParamQuery.Instance().AndWhere("WorkerCode", WorkerCode));

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    model = model,
                    models = models
                }), "添加完成", context);
            }
            if (WorkerType == "clerk")
            {

                object model = null;
                // A clerk is only looked up when WorkerNo is given. Otherwise model stays null and
                // only the area list is returned.
                if (!string.IsNullOrEmpty(WorkerNo))
                {
                    // Clerks are read from sys_user, which is matched on UserId. The columns are
                    // aliased to the worker field names and EmployeeType is fixed to 'clerk', so
                    // the client gets the same shape as for a worker.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance().Select(" sysorganize.IsDistribute, UserName WorkerName,UserCode WorkerCode,Description Remark,'clerk' EmployeeType "). From("sys_user a  left join sms_WorkerOrganize Organize on a.UserCode=Organize.WorkerCode and  a.OrganizeName=Organize.OrganizeCode  left join sys_organize sysorganize  on sysorganize.OrganizeCode=Organize.OrganizeCode")
                        .AndWhere("UserId", WorkerNo));
                }
                var models = new sms_WorkerAreaService().GetDynamicList(ParamQuery.Instance().AndWhere("WorkerCode", WorkerCode));

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    model = model,
                    models = models
                }), "添加完成", context);
            }
        }

        /// <summary>
        /// Overload that has no logged-in worker. Every lookup here is keyed by the WorkerNo
        /// parameter, which is matched against WorkerCode for workers and UserId for clerks.
        /// </summary>
        public void GetWorkerInfo(System.Web.HttpContext context)
        {
            var WorkerNo = context.Request["WorkerNo"];
            var WorkerType = context.Request["WorkerType"] ?? "worker";//员工类型
            if (WorkerType == "worker")
            {
                object model = null;
                if (!string.IsNullOrEmpty(WorkerNo))
                {
                    // Matches a.WorkerCode against WorkerNo, so in this overload WorkerNo carries
                    // the worker's code. The membership join supplies EmployeeType.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("*, Organize.WorkerType as EmployeeType,b.name as ProvinceName,c.name as CityName,d.name as TownName ")
                        .From(@"sms_worker a left join sms_WorkerOrganize Organize on a.WorkerCode=Organize.WorkerCode and  a.OrganizeName=Organize.OrganizeCode  left join sys_addressCode b on a.province=b.id left join sys_addressCode c on a.city=c.id left join sys_addressCode d on a.town = d.id")
                        .AndWhere("a.WorkerCode", WorkerNo));
                }
                else
                {
                    // Reached when WorkerNo is empty, so the filter uses that empty or null value.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("*,b.name as ProvinceName,c.name as CityName,d.name as TownName ")
                       .From("sms_worker a left join sys_addressCode b on a.province=b.id left join sys_addressCode c on a.city=c.id left join sys_addressCode d on a.town = d.id")
                       .AndWhere("a. WorkerCode", WorkerNo));
                }
                // GetModel returns a single area record here, whereas the other overload returns a
                // list from GetDynamicList.
                var models = new sms_WorkerAreaService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", WorkerNo));

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    model = model,
                    models = models
                }), "添加完成", context);
            }
            if (WorkerType == "clerk")
            {
                //文员信息
                object model = null;
                if (!string.IsNullOrEmpty(WorkerNo))
                {
                    // Same aliasing as the other overload, but without the organization table, so
                    // IsDistribute is absent.
                    model = new sms_workerService().GetDynamic(ParamQuery.Instance()
                        .Select(" UserName WorkerName,UserCode WorkerCode,Description Remark,'clerk' EmployeeType ")
                        .From(@"sys_user a left join sms_WorkerOrganize Organize on a.UserCode=Organize.WorkerCode and  a.OrganizeName=Organize.OrganizeCode ")
                        .AndWhere("UserId", WorkerNo));
                }
                var models = new sms_WorkerAreaService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", WorkerNo));

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    model = model,
                    models = models
                }), "添加完成", context);
            }      
        }

        /// <summary>
        /// 返回机构信息
        /// </summary>
        public void GetOrganizeInfo(System.Web.HttpContext context)
        {
            var OrganizeID = context.Request["OrganizeID"];
            // OrganizeID is passed through unchecked and the whole organization row is returned.
            var model = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("*")
                        .AndWhere("OrganizeID", OrganizeID));
          
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "获取完成", context);
        }


        /// <summary>
        /// 返回业务员剩余天数
        /// </summary>
        public void GetWorkerLeftDay(SecureWorker user, System.Web.HttpContext context)
        {
            // Remaining days are counted from the membership that links the caller to the
            // organization in their OrganizeName.
            var WorkerCode = user.WorkerCode;

            int day = 0;
            var model = new sms_workerService().GetModel(ParamQuery.Instance().Select("OrganizeName")
                        .AndWhere("WorkerCode", WorkerCode));
            // With no worker row or an empty organization, day stays 0.
            if (model != null && !string.IsNullOrEmpty(model.OrganizeName))
            {
                var model1 = new sms_WorkerOrganizeService().GetModel(ParamQuery.Instance().Select("ServiceEndTime")
                    .AndWhere("WorkerCode", WorkerCode)
                    .AndWhere("OrganizeCode", model.OrganizeName));
                if (model1 != null)
                {
                    // A missing ServiceEndTime is treated as ending now, which yields 0 days.
                    DateTime date = model1.ServiceEndTime == null ? DateTime.Now : (DateTime)model1.ServiceEndTime;
                    // TimeSpan.Days drops the fractional part toward zero. An end 2 days 20 hours
                    // away gives 2, one that passed 30 hours ago gives -1, and one 10 hours away
                    // gives 0.
                    day = date.Subtract(DateTime.Now).Days;
                }
            }
            // The result is sent as a bare integer string.
            APIUtility.AjaxSuccess(day.ToString(), "获取成功", context);
        }


        /// <summary>
        /// 删除员工
        /// </summary>
        public void DelWorker(SecureWorker user, System.Web.HttpContext context)
        {
            var WorkerCode = user.WorkerCode;
            var WorkerNo = context.Request["WorkerNo"];
            string workertype = context.Request["workertype"];
            // The type is checked first, because the ownership rules below differ between workers
            // and clerks.
            if (string.IsNullOrEmpty(workertype))
            {
                APIUtility.AjaxFail("0", "亲，请选择员工类型", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            var owner = new sms_workerService().GetModel(ParamQuery.Instance().Select("OrganizeName").AndWhere("WorkerCode", WorkerCode));
            // The caller's organization is the boundary for deletions. A caller with no
            // organization cannot delete anyone.
            string OrganizeName = owner == null ? null : owner.OrganizeName;

            //员工
            if (workertype == "worker")
            {
                var model = new sms_workerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("WorkerNo", WorkerNo));

                // The target must exist and belong to the same organization as the caller.
                // Otherwise the request is refused with 406.
                if (model == null || string.IsNullOrEmpty(OrganizeName) || model.OrganizeName != OrganizeName)
                {
                    APIUtility.AjaxFail("0", "亲，无权删除该员工", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                // A caller cannot delete their own account even inside their own organization.
                if (WorkerCode == model.WorkerCode)
                {
                    APIUtility.AjaxFail("0", "亲，不能删除自己的账号信息", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                var result = new sms_workerService().DelWorker(model.WorkerCode, model.WorkerCode, model.OrganizeName);
                APIUtility.AjaxSuccess(result.ToString(), "删除完成", context);
                return;
            }

            //文员
            if (workertype == "clerk")
            {
                //根据Id 查询
                var model = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserId", WorkerNo).AndWhere("OrganizeCode", OrganizeName));
                // A clerk is deleted only when the lookup found it by UserId within the caller's
                // organization. The clerk is then removed by its UserCode.
                if (model != null && !string.IsNullOrEmpty(model.UserId) && !string.IsNullOrEmpty(OrganizeName))
                {
                    var result = new sys_userService().DeleteFactory(model.UserCode);

                    APIUtility.AjaxSuccess(result.ToString(), "删除完成", context);
                    return;
                }
            }
        }

        /// <summary>
        /// 业务员添加
        /// </summary>
        public void AddWorker(SecureWorker user, System.Web.HttpContext context)
        {
            var WorkerCode = user.WorkerCode;


            var WorkerName = context.Request["WorkerName"];
            var Mobile = context.Request["Mobile"];
            // The shop type defaults to "0" when absent.
            var WorkerShopType = context.Request["WorkerShopType"] ?? "0";
            var MaterialType = context.Request["MaterialType"];
            string MaterialName = "";
            var Remark = context.Request["Remark"];//备注说明

            // This value selects the branch and is also passed on to AddWorker.
            var EmployeeType = context.Request["EmployeeType"];//增加员工字符串


            //员工
            if (EmployeeType.Trim() == "worker")
            {
                //电话号码查询
                var model = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", Mobile));

                
                // The caller's record supplies the organization that the new or existing worker is
                // attached to.
                var model1 = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", WorkerCode));

                //业务员已经注册
                if (model != null && !string.IsNullOrEmpty(model.WorkerCode) && !string.IsNullOrEmpty(model.WorkerName))
                {
                    // When the mobile already belongs to a registered worker, no new worker is
                    // created. Instead a membership in the caller's organization is inserted,
                    // unpaid, with a service window from now to seven days later. For example, one
                    // added at 09:00 ends at 09:00 a week later.
                    var r = new sms_WorkerOrganizeService().Insert(ParamInsert.Instance().Column("WorkerCode", Mobile).Column("OrganizeCode", model1.OrganizeName).Column("IsPay", 0).Column("IsDeleted", 0).Column("WorkerType", "worker")
                        .Column("ServiceBeginTime", DateTime.Now).Column("ServiceEndTime", DateTime.Now.AddDays(7)));


                    APIUtility.AjaxSuccess(r.ToString(), "添加完成", context);
                    return;
                }

                //业务员

                if (!string.IsNullOrEmpty(MaterialType))
                {
                    // MaterialType is a comma-separated list of type codes. Each code's name is
                    // looked up and appended with a comma, so "3,5" becomes "Name3,Name5," before
                    // trimming. A code with no name adds an empty segment.
                    var models2 = MaterialType.Split(',');
                    foreach (var item in models2)
                    {
                        MaterialName += new sms_materialTypeService().GetField<string>(ParamQuery.Instance().Select("MaterialTypeName").AndWhere("MaterialType", item)) + ",";
                    }
                    // Trims the trailing separator left by the loop.
                    MaterialName = MaterialName.TrimEnd(',');
                }

                // Creates the worker under the caller, with the mobile, the resolved material
                // names and the employee type.
                var result1 = new sms_workerService().AddWorker(WorkerCode, WorkerName, Mobile, WorkerShopType, MaterialType, MaterialName, Remark, EmployeeType);
                APIUtility.AjaxSuccess(result1.ToString(), "添加完成", context);
            }
            //员工文员增加
            if (EmployeeType.Trim() == "clerk")
            {
                //用户名
                var model = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserCode", Mobile));
                // The clerk account is keyed by the mobile as UserCode, so an existing account
                // with that code blocks the insert.
                if (model != null && !string.IsNullOrEmpty(model.UserCode))
                {
                    APIUtility.AjaxFail("0", "亲，该文员账号已经存在，请联系服务商处理！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                var model1 = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", WorkerCode));

                // The clerk is placed in the caller's organization and the caller's WorkerCode is
                // passed along with it.
                var result = new sys_userService().InsertClerk(null, Mobile, WorkerName, model1.OrganizeName, EmployeeType, WorkerCode);

                APIUtility.AjaxSuccess(result.ToString(), "添加完成", context);
            }
        }
        /// <summary>
        /// 业务员编辑
        /// </summary>
        public void EditWorker(SecureWorker user, System.Web.HttpContext context)
        {
            var WorkerCode = user.WorkerCode;
            var WorkerNo = context.Request["WorkerNo"];
            var Name = context.Request["Name"];
            var Mobile = context.Request["Mobile"];
            // Unlike AddWorker, no default applies here, so a missing shop type stays null.
            string WorkerShopType = context.Request["WorkerShopType"];
            var MaterialType = context.Request["MaterialType"];
            string MaterialName = "";
            var Remark = context.Request["Remark"];//备注说明
            var EmployeeType = context.Request["EmployeeType"];//区分是员工还是文员
            if (EmployeeType == "worker")
            {
                //重复验证
                var model1 = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", Mobile).AndWhere("WorkerNo", String.Format("WorkerNo!='{0}'", (WorkerNo ?? "").Replace("'", "''")), Cp.SQL));

                // A match counts as registered only if it has both a code and a name.
                if (model1 != null && !string.IsNullOrEmpty(model1.WorkerCode) && !string.IsNullOrEmpty(model1.WorkerName))
                {
                    APIUtility.AjaxFail("0", "该手机号码已经注册，请更换号码填写", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }

                //行业名字
                if (!string.IsNullOrEmpty(MaterialType))
                {
                    // Material names are rebuilt the same way as in AddWorker, with the trailing
                    // comma trimmed after the loop.
                    var models2 = MaterialType.Split(',');
                    foreach (var item in models2)
                    {
                        MaterialName += new sms_materialTypeService().GetField<string>(ParamQuery.Instance().Select("MaterialTypeName").AndWhere("MaterialType", item)) + ",";
                    }
                    MaterialName = MaterialName.TrimEnd(',');
                }
                // WorkerNo selects the row and WorkerCode identifies the caller making the edit.
                var result = new sms_workerService().EditWorker(WorkerNo, WorkerCode, Name, Mobile, WorkerShopType, MaterialType, MaterialName, Remark);

                APIUtility.AjaxSuccess(result.ToString(), "修改完成", context);
            }

            if (EmployeeType == "clerk")
            {
                // Clerks are matched by UserCode equal to the mobile, and only the name and
                // description change.
                var result = new sys_userService().Update(ParamUpdate.Instance().Column("UserName", Name).Column("Description", Remark).AndWhere("UserCode", Mobile));

                APIUtility.AjaxSuccess(result.ToString(), "修改完成", context);

            }
           
        }
    }
}
