using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>The service items charged on a work order (table sms_WorkOrderProduct).</summary>
    public class sms_WorkOrderProductService : ServiceBase
    {
        /// <summary>
        /// Sets the work order's service items to the list (items {ProductCode, Num}, at the
        /// item's price). "" when saved; else what is wrong (nothing is written).
        /// </summary>
        public string SubmitService(string workOrderID, JArray services, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select WorkOrderID from sms_WorkOrder where WorkOrderID=@0", workOrderID ?? "").QuerySingle<string>() == null)
                    return "工单信息不存在";
                db.Sql("delete from sms_WorkOrderProduct where WorkOrderID=@0", workOrderID).Execute();
                foreach (var item in services ?? new JArray())
                {
                    var code = (string)item["ProductCode"];
                    dynamic product = db.Sql("select ProductCode,ProductName,Price from sms_product where ProductCode=@0 and IsService=1 and IsEnable=1 and Deleted=0", code ?? "").QuerySingle();
                    if (product == null)
                        return "服务项目不存在:" + code;
                    var num = (int?)item["Num"] ?? 1;
                    decimal price = product.Price ?? 0m;
                    db.Sql("insert into sms_WorkOrderProduct (WorkOrderID,ProductCode,ProductName,Num,Price,Money,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7)",
                        workOrderID, code, (string)product.ProductName, num, price, num * price, workerCode, DateTime.Now).Execute();
                }
                db.Commit();
                return "";
            }
        }

        /// <summary>Takes a service item off the work order; whether there was one.</summary>
        public bool DelService(string workOrderID, string productCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("WorkOrderID", workOrderID).AndWhere("ProductCode", productCode)) > 0;
        }
    }
}
