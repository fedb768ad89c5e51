/*
 * Handles a work order's photo upload: it checks the request, turns optional lat/lng into an
 * address, and decides whether to watermark from the service point organization's IsPhotoPosition
 * flag. It logs the coordinates, address and watermark choice, saves each accepted file, and
 * returns the saved paths joined by '|'.
 */
using System;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Messages;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
	/// <summary>
	/// 工单任务
	/// </summary>
	public partial class WorkOrderHandler : BaseHandler
	{

		/// <summary>
		/// 工单任务-图片上传
		/// </summary>
		/// <param name="user"></param>
		/// <param name="context"></param>
		[BaseHandlerAttribute(NotJurisdiction = true)]
		public void SubImage(SecureWorker user, HttpContext context)
		{
			var WorkOrderID = context.Request["WorkOrderID"];//工单编码 
			// A missing ID or no files ends the request with Forbidden before any lookup or
			// logging.
			if (string.IsNullOrEmpty(WorkOrderID))
			{
				APIUtility.AjaxFail("error", "工单编码为空!", HttpStatusCode.Forbidden, context);
				return;
			}
			if (context.Request.Files.Count == 0)
			{
				APIUtility.AjaxFail("error", "上传图片为空!", HttpStatusCode.Forbidden, context);
				return;
			}
			//获取时间
			var Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");//8. 照片上的显示时间，分为两种：有些客户是要求拍摄时 间显示， 有些客户是要求图片上传时的系统时间显示； 

			var lat = context.Request["lat"];  //纬度   
			var lng = context.Request["lng"];  //经度   
			string address = ""; //详细地址 
			// Both coordinates are required; otherwise address stays empty.
			if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(lng))
			{
				address = MapQQUtils.GetAddressByLngLat(lng, lat);

			}

			var imagePath = ZConfig.GetOtherConfigString("ImagePath");//图片路径前缀配置

			//判断是否水印 

			bool IsWater = false;
			var servicepoint = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("B.IsPhotoPosition").From("sms_WorkOrder A inner join sys_organize B on A.servicepoint = B.OrganizeCode").AndWhere("A.workorderid", WorkOrderID));
			if (servicepoint != null && servicepoint.IsPhotoPosition == true)
			{
				IsWater = true;
			}
			// An empty address overrides the organization flag and turns watermarking off.
			if (address == "")
			{
				IsWater = false;
			}
			//记录日志
			var errorlog = new app_error_logService().Insert(ParamInsert.Instance()
		   .Column("targetpage", "SubImage_lat_and_lng")
		   .Column("errortime", DateTime.Now)
		   .Column("errorlevel", "11")
		   .Column("errormessage", "lat:" + lat + ",lng:" + lng + ",详细地址:" + address + ",是否水印:" + IsWater));

			//读取本地空间图片上传
			var ImageRrl = "";
			HttpPostedFile file = null;
			// Files with other content types are skipped silently, and i counts all files, not
			// only the accepted ones.
			for (int i = 0; i < context.Request.Files.Count; i++)
			{
				file = context.Request.Files[i];
				var ContentType = file.ContentType.ToString().ToLower();
				//过滤空间图片
				if (ContentType == "image/jpeg" ||
				ContentType == "image/jpg" ||
				ContentType == "image/x-png" ||
				ContentType == "image/gif" ||
				ContentType == "image/bmp" ||
				ContentType == "image/png" ||
				ContentType == "application/octet-stream" //解决华为拍照无法上传的问题 
				)
				{
					var filepath = UploadHelper.UploadSingleFile(file, user.WorkerCode, WorkOrderID, i, address, IsWater);
					if (!string.IsNullOrEmpty(filepath))
					{
						// With prefix "P" and paths "a" and "b", this builds "Pa|b|", which is
						// trimmed below to "Pa|b".
						imagePath += filepath + "|";
						ImageRrl += filepath + "|";
					}
				}
			}
			imagePath = imagePath.TrimEnd('|');
			// ImageRrl, not imagePath, shows whether any file was saved, since imagePath already
			// starts with the prefix.
			if (string.IsNullOrEmpty(ImageRrl) || imagePath == "0")
			{
				APIUtility.AjaxFail("error", "上传图片为空2!", HttpStatusCode.Forbidden, context);
				return;
			}
			APIUtility.AjaxSuccess("\"" + imagePath + "\"", "操作成功！", context);
		}
	}
}
