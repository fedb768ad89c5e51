/*
 * A recursive node for displaying service standards: a code, its name, its standards, and its
 * child nodes.
 */
using System.Collections.Generic;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 用于展示服务标准的模型
    /// </summary>
    public class ServiceStandardModel
    {
        public string Code { get; set; }
        public string CodeName { get; set; }
        public List<sms_ServiceStandard> Standards { get; set; }
        public List<ServiceStandardModel> Children { get; set; }
    }
}
