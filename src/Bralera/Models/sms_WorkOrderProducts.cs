/*
 * Holds one product (device) row of a work order, and a service whose single method writes such a
 * row to the table its base service names, with the class's properties mapped to columns by name.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The products (devices) of a work order (table sms_WorkOrderProducts).</summary>
    public class sms_WorkOrderProducts
    {
        public string BillNo { get; set; }
        public string Model { get; set; }
        public string RowId { get; set; }
        public string GoodNo { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string BrandName { get; set; }
        public string SerialNum { get; set; }
        public string DeviceNo { get; set; }
        public string FactoryCode { get; set; }
        public string EquipmentType { get; set; }
        public string UsedType { get; set; }
        public string UsedTypeName { get; set; }
        public string MaterialType { get; set; }
        public string SaleType { get; set; }
        public string Unit { get; set; }
        public decimal? Num { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Money { get; set; }
        public int? LimitedTime { get; set; }
        public bool? IsInstall { get; set; }
        /// <summary>
        /// IsInContract, IsFactory, ServiceTimes and IsDeleted are not nullable, so an unset
        /// instance writes false or 0 for them, while unset nullable fields go in as null.
        /// </summary>
        public bool IsInContract { get; set; }
        public bool IsFactory { get; set; }
        public int ServiceTimes { get; set; }
        public int IsDeleted { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
        public int? FEntryID { get; set; }
    }

    public class sms_WorkOrderProductsService : ServiceBase<sms_WorkOrderProducts>
    {
        /// <summary>Saves a product of a work order pushed by a factory or ERP system: a row with every property set. Rows written.</summary>
        public int AddProductByOLFactory(sms_WorkOrderProducts product)
        {
            // The context is disposed once the insert has run, and no transaction is opened, so
            // the single insert stands on its own.
            using (var db = Db.Context())
                return db.Insert(TableName, product).AutoMap().Execute();
        }
    }
}
