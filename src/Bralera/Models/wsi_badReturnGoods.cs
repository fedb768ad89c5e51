using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A line of a return notice (table wsi_badReturnGoods).</summary>
    public class wsi_badReturnGoods
    {
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public int? Num { get; set; }
        public string MaterialGroup { get; set; }
        public string ManagementStyle { get; set; }
        public string Unit { get; set; }
        public decimal? UnitPrice { get; set; }
        public string SerialNum { get; set; }
    }

    public class wsi_badReturnGoodsService : ServiceBase<wsi_badReturnGoods>
    {
        /// <summary>The ERP rejects a return notice: its parts go back into the technician's stock (sms_WorkerStock); the lines booked, 0 when it failed.</summary>
        public int BackReturn(List<sms_WorkOrderMaterials> materials, string billNo, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                try
                {
                    foreach (var m in materials)
                        db.Sql("insert into sms_WorkerStock (WorkerCode,MaterialCode,Num,SerialNum,BillNo,CreateDate) values (@0,@1,@2,@3,@4,@5)",
                            workerCode, m.GoodNo, m.Num, m.SerialNum, billNo, DateTime.Now).Execute();
                    db.Commit();
                    return materials.Count;
                }
                catch
                {
                    db.Rollback();
                    return 0;
                }
            }
        }

    }
}
