using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Web.Areas.Sys.Models
{
    /// <summary>
    /// A product or BOM part of a water-treatment solution (table sys_SolutionMaterial): BillNo and
    /// BillModel name the product a part belongs to (empty for the products themselves).
    /// </summary>
    public class sys_SolutionMaterial
    {
        public string SolutionMaterialID { get; set; }
        public string WaterSolutionID { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Remark { get; set; }
        public string BillModel { get; set; }
        public string BillNo { get; set; }
        public string EquipmentType { get; set; }
        public string InstructionsPic { get; set; }
        public string Introduce { get; set; }
        public string LimitTime { get; set; }
        public string Pic { get; set; }
        public decimal SalePrice { get; set; }
        public decimal Price { get; set; }
        public string Unit { get; set; }
        public string MaterialType { get; set; }
        public string Model { get; set; }
        public string UsedType { get; set; }
        public int Num { get; set; }
    }

    public class sys_SolutionMaterialService : ServiceBase<sys_SolutionMaterial>
    {
        /// <summary>A new key for a solution material (several are made before any is stored).</summary>
        public string GetSolutionMaterialID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>Stores the materials as those of the solution waterSolutionID, all or none.</summary>
        public void InsertList(List<sys_SolutionMaterial> list, string waterSolutionID)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var m in list)
                {
                    db.Sql("insert into sys_SolutionMaterial (SolutionMaterialID,WaterSolutionID,MaterialCode,MaterialName,Remark,BillModel,BillNo,EquipmentType,InstructionsPic,Introduce,LimitTime,Pic,SalePrice,Price,Unit,MaterialType,Model,UsedType,Num) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,@16,@17,@18)",
                        m.SolutionMaterialID, waterSolutionID, m.MaterialCode, m.MaterialName, m.Remark, m.BillModel, m.BillNo, m.EquipmentType,
                        m.InstructionsPic, m.Introduce, m.LimitTime, m.Pic, m.SalePrice, m.Price, m.Unit, m.MaterialType, m.Model, m.UsedType, m.Num).Execute();
                }
                db.Commit();
            }
        }
    }
}
