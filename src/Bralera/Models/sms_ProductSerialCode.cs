using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>QR codes bound to products (table sms_ProductSerialCode).</summary>
    public class sms_ProductSerialCodeService : ServiceBase
    {
        /// <summary>Binds the code (serialNum) to the order's product line (rowId): -1 when the code is bound elsewhere, else the rows written.</summary>
        public int BindQRCode(string workerCode, string workOrderId, string rowId, string serialNum)
        {
            if (GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("SerialNum", serialNum).AndWhere("RowId", rowId, Cp.NotEqual)) > 0)
                return -1;
            Delete(ParamDelete.Instance().AndWhere("RowId", rowId));
            var rows = Insert(ParamInsert.Instance().Column("SerialNum", serialNum).Column("WorkOrderID", workOrderId).Column("RowId", rowId)
                .Column("CreatePerson", workerCode).Column("CreateDate", DateTime.Now));
            new sms_WorkOrderProductsService().Update(ParamUpdate.Instance().Column("SerialNum", serialNum).AndWhere("RowId", rowId));
            return rows;
        }
    }
}
