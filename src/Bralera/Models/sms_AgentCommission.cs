using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A commission a dealer (OrganizeCode) earned (table sms_AgentCommission): CommissionType
    /// (Core.Enum.CommissionType) on the bill SaleOrderBillNo, CommissionFee; IsAudi once granted.
    /// </summary>
    public class sms_AgentCommission
    {
        public string RowId { get; set; }
        public string OrganizeCode { get; set; }
        public string CommissionType { get; set; }
        public string SaleOrderBillNo { get; set; }
        public decimal? CommissionFee { get; set; }
        public bool IsAudi { get; set; }
        public string WithDrawMoneyState { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_AgentCommissionService : ServiceBase<sms_AgentCommission>
    {
        /// <summary>The organize's commissions on retail sales of the organizes in lower (an SQL list such as ('a','b')).</summary>
        public List<dynamic> GetSaleList(string lower, string organizeCode)
        {
            return List("psi_retailsales", "02", lower, organizeCode);
        }

        /// <summary>The organize's commissions on stock bought by the organizes in lower.</summary>
        public List<dynamic> GetStockList(string lower, string organizeCode)
        {
            return List("psi_transfersapply", "01", lower, organizeCode);
        }

        /// <summary>The organize's prizes for recommending the organizes in lower.</summary>
        public List<dynamic> GetRecommandList(string lower, string organizeCode)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.RowId,A.SaleOrderBillNo,A.CommissionFee,A.IsAudi,A.CreateDate,B.OrganizeName")
                .From("sms_AgentCommission A inner join sys_organize B on B.OrganizeCode=A.SaleOrderBillNo")
                .AndWhere("A.OrganizeCode", organizeCode).AndWhere("A.CommissionType", "03")
                .AndWhere("B.OrganizeCode", "B.OrganizeCode in " + lower, Cp.SQL).OrderBy("A.CreateDate desc"));
        }

        private List<dynamic> List(string billTable, string type, string lower, string organizeCode)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.RowId,A.SaleOrderBillNo,A.CommissionFee,A.IsAudi,A.CreateDate,B.OrganizeName")
                .From("sms_AgentCommission A inner join " + billTable + " B on B.BillNo=A.SaleOrderBillNo")
                .AndWhere("A.OrganizeCode", organizeCode).AndWhere("A.CommissionType", type)
                .AndWhere("B.Organize", "B.Organize in " + lower, Cp.SQL).OrderBy("A.CreateDate desc"));
        }
    }
}
