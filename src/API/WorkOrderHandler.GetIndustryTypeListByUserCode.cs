/*
 * Groups a worker's universal-map entries by their value field and writes them to the HTTP context
 * as a JSON success response. Each group holds the code, name and count of every entry sharing
 * that value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
 
namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
 
 
 
        public void GetIndustryTypeListByUserCode(Bralera.Models.SecureWorker user, HttpContext context)
        {
            var list = new List<object>();
            var userMenu = new sys_userUniversalMapService().GetUserUniversalMap(user.WorkerCode);
            if (userMenu.Count > 0)
            {
                string ParentCode = "";
                var addedCodes = new HashSet<string>();
                foreach (var item in userMenu)
                {
                    // Only consecutive entries with the same value are skipped here; the same value
                    // appearing again later, after a different one, is not added as another group.
                    if (ParentCode == item.value)
                    {
                        continue;
                    }
                    ParentCode = item.value;
                    // The whole userMenu is scanned, so a group also collects matching entries
                    // that are not adjacent, e.g. values A, B, A give group A two members.
                    var cols = userMenu.Where(p => p.value == ParentCode).Select(p => new { value = p.Code, name = p.Name, count = p.Count }).ToList();
                    // The group's name is the entire first entry object with that value, not just
                    // its value string.
                    var menu = new { name = item, list = cols };
                    if (addedCodes.Add(ParentCode))
                    {
                       list.Add(menu);
                    }
                }
            }
            // With no map entries, an empty JSON array is still reported as success.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

    }
}
