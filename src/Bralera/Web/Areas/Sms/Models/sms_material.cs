using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>
    /// A material (table sms_material): a device (EquipmentType 618), a package of goods (732, its
    /// goods in sms_productGoods) or a part / filter; Deleted and IsEnable say whether it is offered.
    /// </summary>
    public class sms_material
    {
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public decimal? SalePrice { get; set; }
        public string UsedBrand { get; set; }
        public string UsedType { get; set; }
        public string EquipmentType { get; set; }
        public string FactoryCode { get; set; }
        public int? ServiceTimes { get; set; }
        public int? LimitedTime { get; set; }
        public string MaterialType { get; set; }
        public string SaleType { get; set; }
        public bool? IsInstall { get; set; }
        public string Specifications { get; set; }
        public decimal? CostPrice { get; set; }
        public string Pic { get; set; }
        public string Introduce { get; set; }
        public string OrganizeCode { get; set; }
        public bool? IsEnable { get; set; }
        public bool? IsMallUsed { get; set; }
        public bool? Deleted { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string ManagementStyle { get; set; }
    }

    public class sms_materialService : ServiceBase<sms_material>
    {
        /// <summary>Sets the type (UsedType) of the brand's materials by model: types maps a model to
        /// its type code. The materials changed.</summary>
        public int UpdateDeviceType(Dictionary<string, string> types, string brand)
        {
            var rows = 0;
            foreach (var type in types)
                rows += Update(ParamUpdate.Instance().Column("UsedType", type.Value).AndWhere("Model", type.Key).AndWhere("UsedBrand", brand));
            return rows;
        }

        /// <summary>A new material code of a material type: the type and a 4-digit sequence.</summary>
        public string GetNewMaterialCode(string materialType)
        {
            return StoreKeyWithType(materialType, "", 4, "sms_material", "MaterialCode");
        }

        /// <summary>Equipment types: devices, packages.</summary>
        public const string Device = "618";
        public const string Package = "732";

        private const string Fields = "A.MaterialCode,A.MaterialName,A.Model,A.Unit,A.SalePrice,A.UsedBrand,A.UsedType,A.EquipmentType,A.FactoryCode,A.Specifications,A.Pic";

        /// <summary>Offered materials (not deleted, enabled) as A.</summary>
        private static ParamQuery Offered(string fields = Fields)
        {
            return ParamQuery.Instance().Select(fields).From("sms_material A").AndWhere("A.Deleted", 0).AndWhere("A.IsEnable", 1);
        }

        /// <summary>Any of the columns contains the value.</summary>
        private static Func<WhereData, string> AnyLike(params string[] columns)
        {
            return w =>
            {
                var p = w.Param("%" + w.Value + "%");
                return "(" + string.Join(" or ", columns.Select(c => c + " like " + p)) + ")";
            };
        }

        private static ParamQuery Search(ParamQuery query, string key, params string[] columns)
        {
            return string.IsNullOrEmpty(key) ? query : query.AndWhere("", key, AnyLike(columns));
        }

        /// <summary>A.MaterialCode is a good of the package whose code is the value.</summary>
        private static readonly Func<WhereData, string> InPackage =
            w => "A.MaterialCode in (select GoodNo from sms_productGoods where deleted=0 and BillNo=" + w.Param() + ")";

        /// <summary>The technician (value) has A's material in stock.</summary>
        private static readonly Func<WhereData, string> InStock =
            w => "exists (select 1 from wsi_warehouseStock S inner join sys_userWarehouseMap U on U.WarehouseCode=S.WarehouseCode where S.MaterialCode=A.MaterialCode and S.StockNum>0 and U.UserCode=" + w.Param() + ")";

        /// <summary>The technician's stock per material, over his warehouses.</summary>
        public static Dictionary<string, int> WorkerStock(string workerCode)
        {
            using (var db = Db.Context())
                return db.Sql("select S.MaterialCode,sum(S.StockNum) as StockNum from wsi_warehouseStock S inner join sys_userWarehouseMap U on U.WarehouseCode=S.WarehouseCode where U.UserCode=@0 group by S.MaterialCode", workerCode ?? "")
                    .QueryMany<object>().Cast<dynamic>()
                    .ToDictionary(r => (string)r.MaterialCode, r => Convert.ToInt32((object)r.StockNum), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The pieces of each material already on the work order.</summary>
        private static Dictionary<string, int> UsedOnWorkOrder(string workOrderID)
        {
            using (var db = Db.Context())
                return db.Sql("select GoodNo,sum(Num) as Num from sms_WorkOrderMaterials where BillNo=@0 group by GoodNo", workOrderID ?? "")
                    .QueryMany<object>().Cast<dynamic>().Where(r => r.GoodNo != null)
                    .ToDictionary(r => (string)r.GoodNo, r => Convert.ToInt32((object)r.Num ?? 0), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Adds StockNum (the technician's) and/or UsedNum (on the work order) to each row.</summary>
        private static IEnumerable<dynamic> WithNums(IEnumerable<dynamic> rows, string workerCode, string workOrderID)
        {
            var stock = workerCode == null ? null : WorkerStock(workerCode);
            var used = workOrderID == null ? null : UsedOnWorkOrder(workOrderID);
            foreach (var row in rows)
            {
                string code = row.MaterialCode;
                if (stock != null)
                    row.StockNum = stock.TryGetValue(code, out var s) ? s : 0;
                if (used != null)
                    row.UsedNum = used.TryGetValue(code, out var u) ? u : 0;
            }
            return rows;
        }

        private dynamic Page(ParamQuery query, int pageNum, int pageSize, string workerCode, string workOrderID)
        {
            var page = GetDynamicListWithPaging(query.OrderBy("A.MaterialCode").Paging(pageNum, pageSize));
            WithNums(page.rows, workerCode, workOrderID);
            return page;
        }

        /// <summary>Offered materials with the stock (StockNum) of warehouse as S.</summary>
        private static ParamQuery Stocked(string warehouse, string type, string usedBrand, string name)
        {
            var query = ParamQuery.Instance().Select(Fields + ",S.StockNum")
                .From("wsi_warehouseStock S inner join sms_material A on A.MaterialCode=S.MaterialCode")
                .AndWhere("S.WarehouseCode", warehouse ?? "").AndWhere("A.Deleted", 0).AndWhere("A.IsEnable", 1);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.EquipmentType", type);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("A.UsedBrand", usedBrand);
            return Search(query, name, "A.MaterialName", "A.Model", "A.MaterialCode");
        }

        /// <summary>A page of the dealer's stock (equipment type, brand, name search; type of material when given).</summary>
        public dynamic GetAgentWarehouseStock(sys_user user, sys_warehouse warehouse, string type, string usedBrand, string name, string warehouseType, string materialGroup, int pageIndex, int pageSize)
        {
            var query = Stocked(warehouse.WarehouseCode, type, usedBrand, name);
            if (!string.IsNullOrEmpty(materialGroup))
                query.AndWhere("A.MaterialType", materialGroup);
            return Page(query, pageIndex, pageSize, null, null);
        }

        /// <summary>
        /// A page of what the warehouse above has in stock to apply for, at the materials' sale price;
        /// type is the kind of purchase (1 promotion, 2 gift), not an equipment type, so it filters nothing.
        /// </summary>
        public dynamic GetMaterial(sys_user user, sys_warehouse warehouse, string type, string usedBrand, string name, int pageNum, int pageSize)
        {
            return Page(Stocked(warehouse.WarehouseCode, null, usedBrand, name).AndWhere("S.StockNum", 0, Cp.Greater), pageNum, pageSize, null, null);
        }

        /// <summary>As GetMaterial, without the level price.</summary>
        public dynamic GetMaterialNoLevelPrice(sys_user user, sys_warehouse warehouse, string type, string usedBrand, string name, int pageNum, int pageSize)
        {
            return Page(Stocked(warehouse.WarehouseCode, null, usedBrand, name), pageNum, pageSize, null, null);
        }

        /// <summary>A page of the upper warehouse's stock a level (standard) may apply for.</summary>
        public dynamic GetMaterialStone(sys_warehouse warehouse, string standard, string usedBrand, string name, int pageNum, int pageSize)
        {
            return Page(Stocked(warehouse.WarehouseCode, null, usedBrand, name), pageNum, pageSize, null, null);
        }

        /// <summary>A page of the materials of an equipment type in the warehouse (package code, keyword search); total gets the count.</summary>
        public dynamic GetAllMaterialForIndexListByWarehouse(string type, sys_user user, sys_warehouse warehouse, string code, string keyWords, int pageSize, int pageNum, ref int total)
        {
            var query = Stocked(warehouse?.WarehouseCode, type, null, keyWords);
            if (!string.IsNullOrEmpty(code))
                query.AndWhere("", code, InPackage);
            var page = Page(query, pageNum, pageSize, null, null);
            total = page.total;
            return page.rows;
        }

        /// <summary>A page of the materials for a sales order (industry, equipment type, brand, keyword).</summary>
        public dynamic GetSalesOrderMaterialPage(string industryType, string equipmentType, string usedBrand, string key, int pageSize, int pageNum)
        {
            var query = Search(Offered(), key, "A.MaterialName", "A.Model", "A.MaterialCode");
            if (!string.IsNullOrEmpty(industryType))
                query.AndWhere("A.MaterialType", industryType);
            if (!string.IsNullOrEmpty(equipmentType))
                query.AndWhere("A.EquipmentType", equipmentType);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("A.UsedBrand", usedBrand);
            return Page(query, pageNum, pageSize, null, null);
        }

        /// <summary>A page of stock bills (table as A) matched by column = warehouse, with the name search, bill type (AuditState) and dates.</summary>
        private dynamic Bills(string table, string column, string warehouse, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            var query = ParamQuery.Instance().Select("A.*").From(table + " A").AndWhere("A." + column, warehouse ?? "");
            if (!string.IsNullOrEmpty(name))
                query.AndWhere("", name, AnyLike("A.BillNo", "A.OrganizeName"));
            if (!string.IsNullOrEmpty(billType))
                query.AndWhere("A.AuditState", billType);
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("A.CreateDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(endDate))
                query.AndWhere("A.CreateDate", Convert.ToDateTime(endDate).AddDays(1), Cp.Less);
            return GetDynamicListWithPaging(query.OrderBy("A.CreateDate desc").Paging(pageIndex, pageSize));
        }

        /// <summary>The dealer's own stock applications.</summary>
        public dynamic GetAgentAllTransfers(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_transfersapply", "Warehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>The stock applications of the dealers under him (to his warehouse).</summary>
        public dynamic GetAgentBranchTransfers(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_transfersapply", "OutWarehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>The dealer's pickups.</summary>
        public dynamic GetAgentPickupBills(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_pickup", "Warehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>The dealer's retail sales.</summary>
        public dynamic GetAgentRetailsalesBills(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_retailsales", "Warehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>The dealer's returns to the warehouse above.</summary>
        public dynamic GetAgentReturnedBills(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_recycling", "Warehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>The returns of the dealers under him (to his warehouse).</summary>
        public dynamic GetAgentBranchReturnedBills(sys_warehouse warehouse, sys_user user, string name, string billType, string startDate, string endDate, int pageIndex, int pageSize)
        {
            return Bills("psi_recycling", "ReceiveWarehouse", warehouse.WarehouseCode, name, billType, startDate, endDate, pageIndex, pageSize);
        }

        /// <summary>A stock bill of table (its goods in table + "Goods") with its lines and their materials; null when unknown.</summary>
        private object Detail(string table, string billNo)
        {
            var bill = GetDynamic(ParamQuery.Instance().Select("A.*").From(table + " A").AndWhere("A.BillNo", billNo ?? ""));
            if (bill == null)
                return null;
            var goods = GetDynamicList(ParamQuery.Instance().Select("G.GoodNo,G.Num,G.Price,G.Money,B.MaterialName,B.Model,B.Pic,B.Unit")
                .From(table + "Goods G left join sms_material B on B.MaterialCode=G.GoodNo").AndWhere("G.BillNo", billNo).OrderBy("G.GoodNo"));
            return new { bill, goods };
        }

        /// <summary>A stock application with its goods.</summary>
        public object GetAgentTransfersDetail(sys_warehouse warehouse, string billNo)
        {
            return Detail("psi_transfersapply", billNo);
        }

        /// <summary>A retail sale with its goods.</summary>
        public object GetAgentRetailsalesDetail(sys_warehouse warehouse, string billNo)
        {
            return Detail("psi_retailsales", billNo);
        }

        /// <summary>A pickup with its goods.</summary>
        public object GetAgentPickupDetail(sys_warehouse warehouse, string billNo)
        {
            return Detail("psi_pickup", billNo);
        }

        /// <summary>A return with its goods.</summary>
        public object GetAgentReturnsDetail(sys_warehouse warehouse, string billNo)
        {
            return Detail("psi_recycling", billNo);
        }

        /// <summary>Each package of the query with its goods (name and pieces).</summary>
        private List<object> Packages(ParamQuery query)
        {
            var goods = new sms_productGoodsService();
            return GetDynamicList(query.OrderBy("A.MaterialCode")).Select(p => (object)new
            {
                product = p,
                goodsList = goods.GetDynamicList(ParamQuery.Instance().Select("A.GoodNo as MaterialCode,B.MaterialName,B.Model,A.Num")
                    .From("sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo")
                    .AndWhere("A.BillNo", (string)p.MaterialCode).AndWhere("A.deleted", 0).OrderBy("A.Seq,A.GoodNo"))
            }).ToList();
        }

        private static ParamQuery PackageQuery()
        {
            return Offered(Fields + ",A.ServiceTimes,A.LimitedTime,A.BindSecuritys").AndWhere("A.EquipmentType", Package);
        }

        /// <summary>The packages of a brand and use type (each when empty), with their goods.</summary>
        public List<object> GetPackageList(string brand, string usedType)
        {
            return Packages(PackageQuery(brand, usedType));
        }

        /// <summary>The packages that go with a main product (sms_PackageGoods), with their goods.</summary>
        public List<object> GetPackageList(string goodNo)
        {
            return Packages(PackageQuery().AndWhere("", goodNo ?? "",
                w => "A.MaterialCode in (select BillNo from sms_PackageGoods where GoodNo=" + w.Param() + ")"));
        }

        /// <summary>The goods of the product's BOM (its filters) with their life (LimitedTime, days), in BOM order.</summary>
        public List<dynamic> GetProductFilterBomList(string materialCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.MaterialCode,A.MaterialName,A.Model,A.LimitedTime,G.Num")
                .From("sms_productGoods G inner join sms_material A on A.MaterialCode=G.GoodNo")
                .AndWhere("G.BillNo", materialCode ?? "").AndWhere("G.deleted", 0).OrderBy("G.Seq,A.MaterialCode"));
        }

        /// <summary>All devices offered: code, name and model.</summary>
        public List<dynamic> GetAllProductForIndexList()
        {
            return GetDynamicList(Offered("A.MaterialCode as value,A.MaterialName as text,A.Model").AndWhere("A.EquipmentType", Device).OrderBy("A.MaterialCode"));
        }

        /// <summary>The devices whose model or name contains the keyword.</summary>
        public List<dynamic> GetProductsByModel(string keyName)
        {
            return GetDynamicList(Search(Offered().AndWhere("A.EquipmentType", Device), keyName, "A.Model", "A.MaterialName").OrderBy("A.MaterialCode"));
        }

        /// <summary>A material and the goods of its BOM (of that equipment type when given).</summary>
        public object GetProductAndFilterListByMaterialCode(SecureWorker user, string materialCode, string energyType)
        {
            var product = GetDynamic(ParamQuery.Instance().Select(Fields).From("sms_material A").AndWhere("A.MaterialCode", materialCode ?? "").AndWhere("A.Deleted", 0));
            var filters = Offered(Fields + ",G.Num").From("sms_material A inner join sms_productGoods G on G.GoodNo=A.MaterialCode")
                .AndWhere("G.BillNo", materialCode ?? "").AndWhere("G.deleted", 0);
            if (!string.IsNullOrEmpty(energyType))
                filters.AndWhere("A.EquipmentType", energyType);
            return new { product, filters = GetDynamicList(filters.OrderBy("G.Seq,A.MaterialCode")) };
        }

        /// <summary>A page of the packages (name or code search, brand, the organize's and the shared ones).</summary>
        public dynamic AddProductsWorkOder(string keyName, string brand, int pageSize, int pageNum, string organizeCode)
        {
            var query = Search(PackageQuery(), keyName, "A.MaterialName", "A.MaterialCode");
            if (!string.IsNullOrEmpty(brand))
                query.AndWhere("A.UsedBrand", brand);
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("", organizeCode, w => "(isnull(A.Organize,'')='' or A.Organize=" + w.Param() + ")");
            return Page(query, pageNum, pageSize, null, null);
        }

        private static ParamQuery IndexQuery(string type, string code, string keyWords)
        {
            var query = Search(Offered().AndWhere("A.EquipmentType", type), keyWords, "A.MaterialName", "A.Model", "A.MaterialCode", "A.FactoryCode");
            return string.IsNullOrEmpty(code) ? query : query.AndWhere("", code, InPackage);
        }

        /// <summary>
        /// A page of the materials of an equipment type (the goods of package code only, when
        /// given; keyword search), with the technician's stock and the pieces on the work order.
        /// </summary>
        public dynamic GetAllMaterialForIndexList(string workOrderID, string type, string workerCode, string code, string keyWords, int pageSize, int pageNum, out int total)
        {
            var page = Page(IndexQuery(type, code, keyWords), pageNum, pageSize, workerCode, workOrderID);
            total = page.total;
            return page.rows;
        }

        /// <summary>As GetAllMaterialForIndexList, all of them at once.</summary>
        public List<dynamic> GetAllMaterialForIndexListOld(string workOrderID, string type, string workerCode, string code, string keyWords)
        {
            return WithNums(GetDynamicList(IndexQuery(type, code, keyWords).OrderBy("A.MaterialCode")), workerCode, workOrderID).ToList();
        }

        /// <summary>
        /// A page of the parts (no devices) for a work order: of a brand, name/model search, only
        /// the BOM of the order's product line productsRowID (isBom "1"), only those in the
        /// technician's stock (isStock "1"); with his stock and the pieces on the order.
        /// </summary>
        public dynamic GetFilterList(string workerCode, string workOrderID, string productsRowID, string brand, string name, string isBom, string isStock, int currentPage, int perPage)
        {
            var query = Search(Offered().AndWhere("A.EquipmentType", Device, Cp.NotEqual), name, "A.MaterialName", "A.Model");
            if (!string.IsNullOrEmpty(brand))
                query.AndWhere("A.UsedBrand", brand);
            if (isBom == "1")
                query.AndWhere("", productsRowID ?? "", w => "A.MaterialCode in (select G.GoodNo from sms_productGoods G inner join sms_WorkOrderProducts P on P.GoodNo=G.BillNo where G.deleted=0 and P.RowId=" + w.Param() + ")");
            if (isStock == "1")
                query.AndWhere("", workerCode ?? "", InStock);
            return Page(query, currentPage, perPage, workerCode, workOrderID);
        }

        /// <summary>
        /// A page of the materials a technician may apply for: of an equipment type, brand and use
        /// type, key search, only packages with a BOM (isBom "1"), the organize's and the shared
        /// ones; with his stock.
        /// </summary>
        public dynamic GetMaterialList(string workerCode, string type, string key, string usedBrand, string usedType, string isBom, int pageSize, int pageNum, string organizeCode)
        {
            var query = Search(Offered(), key, "A.MaterialName", "A.Model", "A.MaterialCode");
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.EquipmentType", type);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("A.UsedBrand", usedBrand);
            if (!string.IsNullOrEmpty(usedType))
                query.AndWhere("A.UsedType", usedType);
            if (isBom == "1")
                query.AndWhere("", "exists (select 1 from sms_productGoods G where G.BillNo=A.MaterialCode and G.deleted=0)", Cp.SQL);
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("", organizeCode, w => "(isnull(A.Organize,'')='' or A.Organize=" + w.Param() + ")");
            return Page(query, pageNum, pageSize, workerCode, null);
        }

        /// <summary>A page of the parts (no devices) by key, with the pieces already on the work order.</summary>
        public dynamic GetMaterialPage(string workOrderID, string key, int pageSize, int pageNum)
        {
            return Page(Search(Offered().AndWhere("A.EquipmentType", Device, Cp.NotEqual), key, "A.MaterialName", "A.Model", "A.MaterialCode"),
                pageNum, pageSize, null, workOrderID);
        }

        /// <summary>The technician's warehouses (code and name).</summary>
        public List<dynamic> GetWarehouseStock(string workerCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.WarehouseCode,A.WarehouseName")
                .From("sys_warehouse A inner join sys_userWarehouseMap B on B.WarehouseCode=A.WarehouseCode")
                .AndWhere("B.UserCode", workerCode ?? "").OrderBy("A.WarehouseCode"));
        }

        /// <summary>
        /// Saves a product: the material with materialCode is updated when it exists, else added
        /// (code CPyymmdd#### when none is given), enabled. The rows written.
        /// </summary>
        public int AddProduct(string materialCode, string workerCode, string equipmentType, string companyCode, string materialName, string model,
            string usedBrand, string usedType, string pic, string reminderTime)
        {
            int.TryParse(reminderTime, out var reminder);
            if (!string.IsNullOrEmpty(materialCode) && GetModel(ParamQuery.Instance().Select("MaterialCode").AndWhere("MaterialCode", materialCode)) != null)
                return Update(ParamUpdate.Instance().Column("EquipmentType", equipmentType).Column("CompanyCode", companyCode)
                    .Column("MaterialName", materialName).Column("Model", model).Column("UsedBrand", usedBrand).Column("UsedType", usedType)
                    .Column("Pic", pic).Column("ReminderTime", reminder).Column("Deleted", 0).AndWhere("MaterialCode", materialCode));
            if (string.IsNullOrEmpty(materialCode))
                materialCode = StoreKeyWithType("CP", "yymmdd", 4, "sms_material", "MaterialCode");
            return Insert(ParamInsert.Instance().Column("MaterialCode", materialCode).Column("EquipmentType", equipmentType)
                .Column("CompanyCode", companyCode).Column("MaterialName", materialName).Column("Model", model)
                .Column("UsedBrand", usedBrand).Column("UsedType", usedType).Column("Pic", pic).Column("ReminderTime", reminder)
                .Column("IsEnable", 1).Column("Deleted", 0).Column("CreatePerson", workerCode).Column("CreateDate", DateTime.Now));
        }

        /// <summary>
        /// Puts a product on the work order (a sms_WorkOrderProducts line from the material): 1;
        /// -1 when it is on the order already; -2 when the order or the material is unknown.
        /// </summary>
        public int ApplyWorkProduct(string workOrderID, string materialCode, string workerCode)
        {
            using (var db = Db.Context())
            {
                var material = db.Sql("select MaterialCode,MaterialName,Model,Unit,SalePrice,UsedBrand,UsedType,EquipmentType,FactoryCode,LimitedTime from sms_material where MaterialCode=@0 and Deleted=0", materialCode ?? "").QuerySingle<sms_material>();
                if (material == null || db.Sql("select WorkOrderID from sms_WorkOrder where WorkOrderID=@0", workOrderID ?? "").QuerySingle<string>() == null)
                    return -2;
                if (db.Sql("select count(*) from sms_WorkOrderProducts where BillNo=@0 and GoodNo=@1 and IsDeleted=0", workOrderID, materialCode).QuerySingle<int>() > 0)
                    return -1;
                db.Sql("insert into sms_WorkOrderProducts (RowId,BillNo,GoodNo,Name,Model,Unit,Num,UnitPrice,Money,Brand,BrandName,UsedType,UsedTypeName,EquipmentType,FactoryCode,LimitedTime,IsDeleted,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,(select Text from sys_code where Code=@9),@10,(select Text from sys_code where Code=@10),@11,@12,@13,@14,@15,@16)",
                    Guid.NewGuid().ToString(), workOrderID, material.MaterialCode, material.MaterialName, material.Model, material.Unit, 1,
                    material.SalePrice ?? 0, material.SalePrice ?? 0, material.UsedBrand, material.UsedType, material.EquipmentType,
                    material.FactoryCode, material.LimitedTime, 0, workerCode, DateTime.Now).Execute();
                return 1;
            }
        }

        /// <summary>
        /// Takes a product (the line rowID when given) off the work order, with the materials used
        /// on it: 1; -2 when it is not on the order.
        /// </summary>
        public int DelWorkProduct(string workOrderID, string materialCode, string workerCode, string rowID)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var rowId = db.Sql("select RowId from sms_WorkOrderProducts where BillNo=@0 and GoodNo=@1 and (@2='' or RowId=@2)",
                    workOrderID ?? "", materialCode ?? "", rowID ?? "").QuerySingle<string>();
                if (rowId == null)
                    return -2;
                db.Sql("delete from sms_WorkOrderMaterials where BillNo=@0 and WorkProductsRowID=@1", workOrderID, rowId).Execute();
                db.Sql("delete from sms_WorkOrderProducts where BillNo=@0 and RowId=@1", workOrderID, rowId).Execute();
                db.Commit();
                return 1;
            }
        }
        private static readonly string[] KingDeeColumns = { "MaterialName", "Model", "UsedBrand", "Unit", "SalePrice", "CostPrice", "EquipmentType", "LimitedTime", "UsedType", "Specifications" };

        /// <summary>
        /// Writes a material pushed by the ERP: FactoryCode is the material code, CompanyCode its
        /// organize. An existing material is updated, a new one added enabled. Rows written.
        /// </summary>
        public int UpdateKingDeeMaterialInfo(Dictionary<string, string> data)
        {
            string code = data["FactoryCode"];
            var now = DateTime.Now;
            object Value(string column)
            {
                var text = data.TryGetValue(column, out var v) ? v : "";
                if (column == "SalePrice" || column == "CostPrice")
                    return decimal.TryParse(text, out var d) ? (object)d : null;
                if (column == "LimitedTime")
                    return int.TryParse(text, out var i) ? (object)i : null;
                return text;
            }
            if (GetField<string>(ParamQuery.Instance().Select("MaterialCode").AndWhere("MaterialCode", code)) != null)
            {
                var update = ParamUpdate.Instance().Column("OrganizeCode", data["CompanyCode"]).Column("UpdateDate", now);
                foreach (var column in KingDeeColumns)
                    update.Column(column, Value(column));
                return Update(update.AndWhere("MaterialCode", code));
            }
            var insert = ParamInsert.Instance().Column("MaterialCode", code).Column("OrganizeCode", data["CompanyCode"])
                .Column("IsEnable", true).Column("Deleted", false).Column("CreateDate", now).Column("UpdateDate", now);
            foreach (var column in KingDeeColumns)
                insert.Column(column, Value(column));
            return Insert(insert);
        }
        /// <summary>
        /// One page (.rows, .total) of a technician's stock with the materials' data: type "1" the
        /// new parts he holds, "2" the old (returned) ones, else both; only the brand usedBrand and
        /// materials whose name or factory code contain key, when given.
        /// </summary>
        public dynamic GetRebackStck(string workerCode, string usedBrand, string type, string key, int pageNum, int pageSize)
        {
            var query = ParamQuery.Instance()
                .Select("A.WorkerCode,A.MaterialCode,A.NormalNum,A.RecoveryNum,A.Num,B.SalePrice as UnitPrice,B.MaterialName,B.Model,B.Unit,B.UsedBrand,B.FactoryCode")
                .From("view_warehouseStock A left join sms_material B on A.MaterialCode=B.MaterialCode")
                .AndWhere("A.WorkerCode", workerCode);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("B.UsedBrand", usedBrand);
            if (type == "1")
                query.AndWhere("A.NormalNum", 0, Cp.Greater);
            else if (type == "2")
                query.AndWhere("A.RecoveryNum", 0, Cp.Greater);
            if (!string.IsNullOrEmpty(key))
                query.AndWhere("", "%" + key + "%", w => "(B.MaterialName like " + w.Param() + " or B.FactoryCode like " + w.Param() + ")");
            return GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy("A.MaterialCode asc"));
        }
        /// <summary>One page ({rows, total}) of the enabled sales materials of the organize (OrganizeCode), industry (MaterialType), equipment type, brand, keyword (code, name, model), each when given.</summary>
        public object GetSalesOrderMaterialPage(string organizeCode, string industryType, string equipmentType, string usedBrand, string keyword, int pageSize, int pageIndex)
        {
            var query = ParamQuery.Instance().Select("MaterialCode,MaterialName,Model,Unit,SalePrice,UsedBrand,UsedType,EquipmentType,Pic,Specifications")
                .AndWhere("IsEnable", 1).AndWhere("Deleted", 0).OrderBy("MaterialCode").Paging(pageIndex, pageSize);
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("OrganizeCode", organizeCode);
            if (!string.IsNullOrEmpty(industryType))
                query.AndWhere("MaterialType", industryType);
            if (!string.IsNullOrEmpty(equipmentType))
                query.AndWhere("EquipmentType", equipmentType);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("UsedBrand", usedBrand);
            if (!string.IsNullOrEmpty(keyword))
                query.AndWhere("", "(MaterialCode like @k or MaterialName like @k or Model like @k)", (System.Func<WhereData, string>)(w => ((string)w.Value).Replace("@k", w.Param("%" + keyword + "%"))));
            return GetDynamicListWithPaging(query);
        }

        /// <summary>The packages of a brand and use type (each when empty).</summary>
        private static ParamQuery PackageQuery(string brand, string usedType)
        {
            var query = PackageQuery();
            if (!string.IsNullOrEmpty(brand))
                query.AndWhere("A.UsedBrand", brand);
            if (!string.IsNullOrEmpty(usedType))
                query.AndWhere("A.UsedType", usedType);
            return query;
        }

        /// <summary>
        /// The packages a buyer may choose, with their goods: of a brand and use type (each when
        /// empty); those that go with the product productCode when given, else with the devices of
        /// the consumer with the mobile buyMobile when given; the organize's and the shared ones.
        /// </summary>
        public List<object> GetPackageList(string brand, string usedType, string productCode, string buyMobile, string organize)
        {
            var query = PackageQuery(brand, usedType);
            if (!string.IsNullOrEmpty(productCode))
                query.AndWhere("", productCode, w => "A.MaterialCode in (select BillNo from sms_PackageGoods where GoodNo=" + w.Param() + ")");
            else if (!string.IsNullOrEmpty(buyMobile))
                query.AndWhere("", buyMobile, w => "A.MaterialCode in (select P.BillNo from sms_PackageGoods P inner join sms_DeviceRecord D on D.ProductCode=P.GoodNo"
                    + " inner join sms_Consumer C on C.ConsumerID=D.ConsumerID where C.Deleted=0 and C.Mobile=" + w.Param() + ")");
            if (!string.IsNullOrEmpty(organize))
                query.AndWhere("", organize, w => "(isnull(A.Organize,'')='' or A.Organize=" + w.Param() + ")");
            return Packages(query);
        }
    }
}
