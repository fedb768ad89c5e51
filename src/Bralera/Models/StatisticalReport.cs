using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// The figures of the big screen, read from the work orders, sales orders, consumers and
    /// devices. A type of "day", "week", "month" or "year" keeps what falls in the current one
    /// (by the date the figure is about); any other type keeps all.
    /// </summary>
    public class StatisticalReportService : ServiceBase
    {
        private const string OrderRows = "select top {1} A.WorkOrderID,A.FactoryWO,B.Name,C.Text as ServiceTypeName,D.Text as StatusName,A.CreateDate,A.FinishDate"
            + " from sms_WorkOrder A left join sms_Consumer B on A.ConsumerID=B.ConsumerID left join sys_code C on A.ServiceType=C.Code"
            + " left join sys_code D on A.Status=D.Code where 1=1{0} order by A.CreateDate desc";
        private const string SalerRows = "select {1} S.CreatePerson as UserCode,U.UserName,count(*) as OrderNum,isnull(sum(S.TotalMoney),0) as TotalMoney"
            + " from psi_salesOrder S left join sys_user U on S.CreatePerson=U.UserCode where 1=1{0} group by S.CreatePerson,U.UserName order by sum(S.TotalMoney) desc";
        private const string GoodsFrom = " from psi_salesOrderGoods G join psi_salesOrder S on G.BillNo=S.BillNo";

        private static string Period(string type, string column)
        {
            switch (type)
            {
                case "day":
                case "week":
                case "month":
                case "year":
                    return " and datediff(" + type + "," + column + ",getdate())=0";
                default:
                    return "";
            }
        }

        /// <summary>The rows of the SQL, with the period condition on the date column put in for {0} (and extra in {1}).</summary>
        private static List<object> Rows(string sql, string type, string dateColumn, object extra = null)
        {
            using (var db = Db.Context())
                return db.Sql(string.Format(sql, Period(type, dateColumn), extra)).QueryMany<object>();
        }

        private static dynamic Row(string sql, string type, string dateColumn)
        {
            return Rows(sql, type, dateColumn).FirstOrDefault();
        }

        // Service

        /// <summary>Work orders created: Total, Finished.</summary>
        public dynamic GetOrderCount(string type)
        {
            return Row("select count(*) as Total,isnull(sum(case when FinishDate is not null then 1 else 0 end),0) as Finished from sms_WorkOrder where 1=1{0}", type, "CreateDate");
        }

        /// <summary>The ten newest work orders.</summary>
        public List<object> GetEventOrder()
        {
            return Rows(OrderRows, null, null, 10);
        }

        /// <summary>The fifty newest work orders created in the period.</summary>
        public List<object> GetWorkOrderList(string type)
        {
            return Rows(OrderRows, type, "A.CreateDate", 50);
        }

        /// <summary>The ten technicians with the most work orders finished.</summary>
        public List<object> GetWorkerRank(string type)
        {
            return Rows("select top 10 A.WorkerID as WorkerCode,W.WorkerName,count(*) as Num from sms_WorkOrder A left join sms_worker W on A.WorkerID=W.WorkerCode"
                + " where A.FinishDate is not null and A.WorkerID is not null{0} group by A.WorkerID,W.WorkerName order by count(*) desc", type, "A.FinishDate");
        }

        /// <summary>Work orders created per province of the consumer.</summary>
        public List<object> GetMapData(string type)
        {
            return Rows("select H.name as Province,count(*) as Num from sms_WorkOrder A left join sms_Consumer B on A.ConsumerID=B.ConsumerID"
                + " left join sys_addressCode H on B.Province=H.id where 1=1{0} group by H.name order by count(*) desc", type, "A.CreateDate");
        }

        /// <summary>Work orders finished per month (Month = yyyymm).</summary>
        public List<object> GetMonthFinishCount(string type)
        {
            return Rows("select year(FinishDate)*100+month(FinishDate) as Month,count(*) as Num from sms_WorkOrder where FinishDate is not null{0}"
                + " group by year(FinishDate)*100+month(FinishDate) order by Month", type, "FinishDate");
        }

        /// <summary>Work orders created per service type.</summary>
        public List<object> GetWorkOrderTypeData(string type)
        {
            return Rows("select A.ServiceType,C.Text as ServiceTypeName,count(*) as Num from sms_WorkOrder A left join sys_code C on A.ServiceType=C.Code"
                + " where 1=1{0} group by A.ServiceType,C.Text order by count(*) desc", type, "A.CreateDate");
        }

        /// <summary>Work orders created per city of the consumer.</summary>
        public List<object> GetWorkOrderAreaData(string type)
        {
            return Rows("select H.name as City,count(*) as Num from sms_WorkOrder A left join sms_Consumer B on A.ConsumerID=B.ConsumerID"
                + " left join sys_addressCode H on B.City=H.id where 1=1{0} group by H.name order by count(*) desc", type, "A.CreateDate");
        }

        /// <summary>Work orders created per service point.</summary>
        public List<object> GetWorkOrderArea(string type)
        {
            return Rows("select A.ServicePoint,O.OrganizeName,count(*) as Num from sms_WorkOrder A left join sys_organize O on A.ServicePoint=O.OrganizeCode"
                + " where 1=1{0} group by A.ServicePoint,O.OrganizeName order by count(*) desc", type, "A.CreateDate");
        }

        /// <summary>Work orders created per channel (Source).</summary>
        public List<object> GetOnlineData(string type)
        {
            return Rows("select A.Source,C.Text as SourceName,count(*) as Num from sms_WorkOrder A left join sys_code C on A.Source=C.Code"
                + " where 1=1{0} group by A.Source,C.Text order by count(*) desc", type, "A.CreateDate");
        }

        /// <summary>Reviews per number of stars (kept in RespondentsMobile).</summary>
        public List<object> GetOrderEvaluation(string type)
        {
            return Rows("select RespondentsMobile as Star,count(*) as Num from sms_WorkOrder where HasWXReview=1{0} group by RespondentsMobile order by RespondentsMobile desc",
                type, "EvaluateTime");
        }

        /// <summary>
        /// The settlements of work orders by technician (none: all): DateSelect "expecttime" or
        /// "finishtime" with DateMonth "thismonth" or "lastmonth" picks the month; IsSettlement
        /// "1" keeps the settled orders (status 790), "0" the others.
        /// </summary>
        public List<object> GetWorkerSettlement(string DateSelect, string DateMonth, string workercode, string IsSettlement)
        {
            var where = "";
            var values = new List<object>();
            if (!string.IsNullOrEmpty(workercode))
            {
                where += " and E.WorkerID=@0";
                values.Add(workercode);
            }
            if (IsSettlement == "1")
                where += " and A.Status='790'";
            else if (IsSettlement == "0")
                where += " and isnull(A.Status,'')<>'790'";
            var column = DateSelect == "expecttime" ? "A.ExpectDate" : DateSelect == "finishtime" ? "A.FinishDate" : null;
            var months = DateMonth == "thismonth" ? "0" : DateMonth == "lastmonth" ? "1" : null;
            if (column != null && months != null)
                where += " and datediff(month," + column + ",getdate())=" + months;
            using (var db = Db.Context())
                return db.Sql("select A.WorkOrderID,A.FactoryWO,C.Text as ServiceTypeName,A.ExpectDate,A.FinishDate,E.WorkerID,W.WorkerName,isnull(sum(E.TotalMoney),0) as TotalMoney"
                    + " from sms_WorkOrder A join sms_WorkerSettlementStandard E on E.WorkOrderID=A.WorkOrderID left join sys_code C on A.ServiceType=C.Code"
                    + " left join sms_worker W on E.WorkerID=W.WorkerCode where 1=1" + where
                    + " group by A.WorkOrderID,A.FactoryWO,C.Text,A.ExpectDate,A.FinishDate,E.WorkerID,W.WorkerName order by A.FinishDate desc", values.ToArray()).QueryMany<object>();
        }

        // Sales

        /// <summary>Sales orders: OrderNum, TotalMoney.</summary>
        public dynamic GetSaleTotal(string type)
        {
            return Row("select count(*) as OrderNum,isnull(sum(TotalMoney),0) as TotalMoney from psi_salesOrder where 1=1{0}", type, "BillDate");
        }

        /// <summary>The ten organizes that sold the most.</summary>
        public List<object> GetSaleRank(string type)
        {
            return Rows("select top 10 S.Organize,O.OrganizeName,count(*) as OrderNum,isnull(sum(S.TotalMoney),0) as TotalMoney from psi_salesOrder S"
                + " left join sys_organize O on S.Organize=O.OrganizeCode where 1=1{0} group by S.Organize,O.OrganizeName order by sum(S.TotalMoney) desc", type, "S.BillDate");
        }

        /// <summary>The ten sellers who sold the most.</summary>
        public List<object> GetSalerRank(string type)
        {
            return Rows(SalerRows, type, "S.BillDate", "top 10");
        }

        /// <summary>Every seller's sales with his share of all sales in the period (Percent).</summary>
        public List<object> GetSalerProgress(string type)
        {
            var rows = Rows(SalerRows, type, "S.BillDate");
            decimal total = 0;
            foreach (dynamic r in rows)
                total += Convert.ToDecimal(r.TotalMoney);
            foreach (dynamic r in rows)
                r.Percent = total == 0 ? 0 : Math.Round(100 * Convert.ToDecimal(r.TotalMoney) / total, 2);
            return rows;
        }

        /// <summary>Sales per month (Month = yyyymm).</summary>
        public List<object> GetMonthSaleList(string type)
        {
            return Rows("select year(BillDate)*100+month(BillDate) as Month,count(*) as OrderNum,isnull(sum(TotalMoney),0) as TotalMoney from psi_salesOrder"
                + " where BillDate is not null{0} group by year(BillDate)*100+month(BillDate) order by Month", type, "BillDate");
        }

        /// <summary>Goods sold per material type.</summary>
        public List<object> GetSaleType(string type)
        {
            return Rows("select M.EquipmentType,C.Text as TypeName,isnull(sum(G.Num),0) as Num,isnull(sum(G.Money),0) as Money" + GoodsFrom
                + " left join sms_material M on G.ProductCode=M.MaterialCode left join sys_code C on M.EquipmentType=C.Code where 1=1{0}"
                + " group by M.EquipmentType,C.Text order by sum(G.Money) desc", type, "S.BillDate");
        }

        /// <summary>Sales orders: OrderNum, PaidNum.</summary>
        public dynamic GetOrderTotal(string type)
        {
            return Row("select count(*) as OrderNum,isnull(sum(case when IsPay=1 then 1 else 0 end),0) as PaidNum from psi_salesOrder where 1=1{0}", type, "BillDate");
        }

        /// <summary>The ten goods sold most.</summary>
        public List<object> GetOrderRank(string type)
        {
            return Rows("select top 10 G.ProductCode,G.GoodName,isnull(sum(G.Num),0) as Num,isnull(sum(G.Money),0) as Money" + GoodsFrom
                + " where 1=1{0} group by G.ProductCode,G.GoodName order by sum(G.Num) desc", type, "S.BillDate");
        }

        /// <summary>Consumers added per source.</summary>
        public List<object> GetInfoFrom(string type)
        {
            return Rows("select B.Source,C.Text as SourceName,count(*) as Num from sms_Consumer B left join sys_code C on B.Source=C.Code"
                + " where B.Deleted=0{0} group by B.Source,C.Text order by count(*) desc", type, "B.CreateDate");
        }

        // Consumers and assets

        /// <summary>Consumers: Total, and NewNum added in the period.</summary>
        public dynamic GetConsumerCount(string type)
        {
            return Row("select (select count(*) from sms_Consumer where Deleted=0) as Total,(select count(*) from sms_Consumer where Deleted=0{0}) as NewNum", type, "CreateDate");
        }

        /// <summary>Consumers added: Total, and WeiXinNum signed in with WeChat.</summary>
        public dynamic GetConsumerTotal(string type)
        {
            return Row("select count(*) as Total,isnull(sum(case when isnull(MicroOpenID,'')<>'' then 1 else 0 end),0) as WeiXinNum from sms_Consumer where Deleted=0{0}",
                type, "CreateDate");
        }

        /// <summary>Consumers added per province.</summary>
        public List<object> GetConsumerDistribution(string type)
        {
            return Rows("select H.name as Province,count(*) as Num from sms_Consumer B left join sys_addressCode H on B.Province=H.id"
                + " where B.Deleted=0{0} group by H.name order by count(*) desc", type, "B.CreateDate");
        }

        /// <summary>Devices recorded: Total, and SecurityNum still under extended warranty.</summary>
        public dynamic GetAssets(string type)
        {
            return Row("select count(*) as Total,isnull(sum(case when LastSecurityTime>=getdate() then 1 else 0 end),0) as SecurityNum from sms_DeviceRecord where 1=1{0}",
                type, "CreateDate");
        }

        /// <summary>Devices under extended warranty per model.</summary>
        public List<object> GetMaintainAssets(string type)
        {
            return Rows("select Model,count(*) as Num from sms_DeviceRecord where LastSecurityTime>=getdate(){0} group by Model order by count(*) desc", type, "CreateDate");
        }

        /// <summary>Devices recorded per province of their consumer.</summary>
        public List<object> GetAreaAssets(string type)
        {
            return Rows("select H.name as Province,count(*) as Num from sms_DeviceRecord R left join sms_Consumer B on R.ConsumerID=B.ConsumerID"
                + " left join sys_addressCode H on B.Province=H.id where 1=1{0} group by H.name order by count(*) desc", type, "R.CreateDate");
        }

        /// <summary>The organize's figure of the SQL ({0} a condition on the organize column @0): in all, this month and today.</summary>
        private static object OrganizeFigures(string sql, string dateColumn, sys_user user)
        {
            using (var db = Db.Context())
            {
                int Count(string period) => db.Sql(sql + period, user?.OrganizeCode ?? "").QuerySingle<int>();
                return new
                {
                    Total = Count(""),
                    Month = Count(" and datediff(month," + dateColumn + ",getdate())=0"),
                    Today = Count(" and datediff(day," + dateColumn + ",getdate())=0")
                };
            }
        }

        /// <summary>The work orders of the user's organize (served by it or for its consumers).</summary>
        public object GetOrderStatisticalReport(sys_user user)
        {
            return OrganizeFigures("select count(*) from sms_WorkOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID where (A.ServicePoint=@0 or B.Organize=@0)", "A.CreateDate", user);
        }

        /// <summary>The sales orders of the user's organize.</summary>
        public object GetSalesStatisticalReport(sys_user user)
        {
            return OrganizeFigures("select count(*) from gc_Retailsales A where A.Organize=@0 and A.Deleted=0", "A.CreateDate", user);
        }

        /// <summary>The consumers of the user's organize.</summary>
        public object GetConsumerStatisticalReport(sys_user user)
        {
            return OrganizeFigures("select count(*) from sms_Consumer A where A.Organize=@0 and A.Deleted=0", "A.CreateDate", user);
        }

        /// <summary>The devices of the user's organize's consumers.</summary>
        public object GetDeviceStatisticalReport(sys_user user)
        {
            return OrganizeFigures("select count(*) from sms_DeviceRecord A left join sms_Consumer B on B.ConsumerID=A.ConsumerID where (A.Organize=@0 or B.Organize=@0)", "A.CreateDate", user);
        }
    }
}
