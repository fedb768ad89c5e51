/*
 * Records a technician's check-in for a work order and judges it against an allowed distance.
 * GetLocationResult compares the measured distance with the limit, and Edit deletes the worker's
 * earlier check-in on the same order, then inserts the model's non-null properties.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician's check-in (location) at a work order (table sms_WorkOrderLoactionApply).</summary>
    public class sms_WorkOrderLoactionApply
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string WorkerCode { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string LatTo { get; set; }
        public string LngTo { get; set; }
        public string Address { get; set; }
        public string AddressBid { get; set; }
        public string Remark { get; set; }
        public string Pic { get; set; }
        public string ApproveState { get; set; }
        /// <summary>
        /// The limit that GetLocationResult compares LocationDistance against.
        /// </summary>
        public decimal DefaultDistance { get; set; }
        public decimal LocationDistance { get; set; }
        public string LocationResult { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UpdatePerson { get; set; }
    }

    public class sms_WorkOrderLoactionApplyService : ServiceBase<sms_WorkOrderLoactionApply>
    {
        /// <summary>"1" when the check-in lies within the allowed distance of the address, else "0".</summary>
        public string GetLocationResult(decimal defaultDistance, decimal locationDistance, string workOrderId)
        {
            // Equal distances count as within: an allowed 500 and a measured 500 give "1". The
            // workOrderId argument is not read.
            return locationDistance <= defaultDistance ? "1" : "0";
        }

        /// <summary>Saves the check-in of the order (replacing an earlier one of the worker); 1 when saved.</summary>
        public int Edit(sms_WorkOrderLoactionApply model)
        {
            // Deleting first makes a resubmission replace the worker's earlier row instead of
            // adding a second one.
            Delete(ParamDelete.Instance().AndWhere("WorkOrderID", model.WorkOrderID).AndWhere("WorkerCode", model.WorkerCode));
            var insert = ParamInsert.Instance();
            // ID is skipped, and so is any null value. Non-nullable decimals are always written,
            // as 0 when unset.
            foreach (var prop in typeof(sms_WorkOrderLoactionApply).GetProperties())
                if (prop.Name != "ID" && prop.GetValue(model) != null)
                    insert.Column(prop.Name, prop.GetValue(model));
            return Insert(insert) > 0 ? 1 : 0;
        }

    }
}
