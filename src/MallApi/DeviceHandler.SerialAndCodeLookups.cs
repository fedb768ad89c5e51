/*
 * Serves device lookup requests. Each handler reads values from the HttpContext request and passes
 * them to a model service. It writes the result as JSON through APIUtility.AjaxSuccess, or sends
 * AjaxFail with NotAcceptable when a required input is empty or no match is found. The
 * foreign-device handler also saves the flow values it fetches before it answers. The handlers
 * share no state and create new service instances on each call.
 */
namespace Bralera.Web.WebAPI.MallApi;

public partial class DeviceHandler : global::Bralera.Web.WebAPI.API.MallBaseHandler {
	public void GetBrandCategoryBySerialNum(global::System.Web.HttpContext context) {
		var serialNum = context.Request["serialNum"];
		var device = new global::Bralera.Models.sms_DeviceRecordService().GetDeviceBySerialNum(serialNum);
		global::Bralera.Utils.APIUtility.AjaxSuccess(global::Bralera.Utils.JsonAllStringConvert.SerializeObject(device), "操作成功", context);
	}

	public void GetListByBrandAndLocation(global::System.Web.HttpContext context) {
		var request = context.Request;
		var brand = request["brand"];
		var location = request["location"];
		var list = new global::Bralera.Models.sys_organizeService().GetListByBrandAndLocation(brand, location);
		global::Bralera.Utils.APIUtility.AjaxSuccess(global::Bralera.Utils.JsonAllStringConvert.SerializeObject(list), "操作成功", context);
	}

	/// <summary>
	/// MaterialCode is checked before DeviceNo, so when both are empty only the MaterialCode
	/// failure is sent. The return after each AjaxFail stops the lookup from running.
	/// </summary>
	protected void GetFilterInfoByCode(global::System.Web.HttpContext context, string sign) {
		var materialCode = context.Request["MaterialCode"];
		if (global::System.String.IsNullOrEmpty(materialCode)) {
			global::Bralera.Utils.APIUtility.AjaxFail("0", "设备编码不能为空", global::System.Net.HttpStatusCode.NotAcceptable, context);
			return;
		}
		var deviceNo = context.Request["DeviceNo"];
		if (global::System.String.IsNullOrEmpty(deviceNo)) {
			global::Bralera.Utils.APIUtility.AjaxFail("0", "档案编码不能为空", global::System.Net.HttpStatusCode.NotAcceptable, context);
			return;
		}
		var filterInfoByCode = new global::Bralera.Models.sms_DeviceSearchService().GetFilterInfoByCode(materialCode, deviceNo);
		global::Bralera.Utils.APIUtility.AjaxSuccess(global::Bralera.Utils.JsonAllStringConvert.SerializeObject(filterInfoByCode), "操作成功", context);
	}

	/// <summary>
	/// 获取海外设备基础信息
	/// </summary>
	protected void GetForeignDeviceBaseInfo(global::System.Web.HttpContext context, string sign) {
		var netDeviceId = context.Request["NetDeviceID"];
		// The literal string "null" counts as a missing ID. Such devices get a fixed offline
		// payload as a success, not a failure.
		if (global::System.String.IsNullOrEmpty(netDeviceId) || netDeviceId == "null") {
			global::Bralera.Utils.APIUtility.AjaxSuccess(global::Bralera.Utils.JsonAllStringConvert.SerializeObject(new {
				dCurrentCookFlowToday = "关机",
				dStatus = "关",
				dConnectStatus = "未连接",
				controllerType = "非物联网机"
			}), "操作成功", context);
			return;
		}
		var recordService = new global::Bralera.Models.sms_DeviceRecordService();
		var foreignDeviceInfo = recordService.GetForeignDeviceInfo("App.Device_DeviceCmd.GetLatestData", netDeviceId);
		if (foreignDeviceInfo == null) {
			global::Bralera.Utils.APIUtility.AjaxFail("0", "设备信息不匹配", global::System.Net.HttpStatusCode.NotAcceptable, context);
			return;
		}
		// The "data" member is parsed again into a JObject and read dynamically, so any field it
		// lacks comes back as null.
		dynamic data = global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::Newtonsoft.Json.Linq.JObject>(foreignDeviceInfo["data"].ToString());
		string cookFlowToday = "关机";
		string status = "关";
		// Without dStatus the off defaults stay. Otherwise its text must parse as an int for the
		// cook-flow lookup, and only "4" maps to the off status.
		if (data.dStatus != null) {
			cookFlowToday = recordService.GetForeignDeviceType(global::System.Convert.ToInt32(data.dStatus.ToString()));
			status = ((data.dStatus == "4") ? "关" : "开");
		}
		string connectStatus = (data.isOnline == 0) ? "未连接" : "已连接";
		// This stays empty here, while the payload for a missing ID sends a fixed controller type.
		string controllerType = "";
		string usedFlow = data.dUsedFlow;
		string remainFlow = data.dRemainFlow;
		// The fetched used and remaining flow are written to the local record matched by
		// NetDeviceID before the response is sent.
		new global::Bralera.Models.sms_DeviceRecordService().Update(global::Bralera.Core.ParamUpdate.Instance().Column("UsedFlow", usedFlow).Column("RemainFlow", remainFlow)
			.AndWhere("NetDeviceID", netDeviceId));
		global::Bralera.Utils.APIUtility.AjaxSuccess(global::Bralera.Utils.JsonAllStringConvert.SerializeObject(new {
			dCurrentCookFlowToday = cookFlowToday,
			dStatus = status,
			dConnectStatus = connectStatus,
			controllerType = controllerType
		}), "操作成功", context);
	}
}
