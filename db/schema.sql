-- Schema of the back end's database, in MariaDB's SQL (production runs SQL Server).
-- Only the tables, columns and views that the compiled code reads or writes.

CREATE TABLE AccessToken (
  token        VARCHAR(64) NOT NULL PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  WorkerNo     VARCHAR(50),
  WorkerName   VARCHAR(50),
  createTime   DATETIME,
  endTime      DATETIME
);

CREATE TABLE app_error_log (
  id           INT AUTO_INCREMENT PRIMARY KEY,
  errortime    DATETIME,
  targetpage   VARCHAR(500),
  errormessage TEXT,
  stacktrace   TEXT,
  errorlevel   VARCHAR(50)
);

CREATE TABLE app_posterror_log (
  id           INT AUTO_INCREMENT PRIMARY KEY,
  targetpage   VARCHAR(500),
  Request      MEDIUMTEXT,
  RequestDate  DATETIME,
  Response     MEDIUMTEXT,
  ResponseDate DATETIME,
  errortime    DATETIME,
  errormessage TEXT,
  stacktrace   TEXT
);

CREATE TABLE sms_worker (
  WorkerCode      VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerNo        VARCHAR(50),
  WorkerName      VARCHAR(50),
  OrganizeName    VARCHAR(50),
  OrganizeNameTwo VARCHAR(50)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  IsEnable     TINYINT(1)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200),
  Value        VARCHAR(200),
  ParentCode   VARCHAR(50),
  Seq          INT,
  IsEnable     TINYINT(1),
  OrganizeCode VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sys_addressCode (
  id   VARCHAR(20) NOT NULL PRIMARY KEY,
  name VARCHAR(100)
);

CREATE TABLE sms_materialType (
  MaterialType     VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialTypeName VARCHAR(100)
);

CREATE TABLE sys_organize (
  OrganizeCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  OrganizeName   VARCHAR(100),
  ParentCode     VARCHAR(50),
  NetPointType   VARCHAR(10),
  IsServicePoint TINYINT(1),
  ManageBrandName VARCHAR(1000)
);

CREATE TABLE sms_serviceLog (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID     VARCHAR(50),
  Remark          TEXT,
  ServiceStatus   VARCHAR(50),
  OperaterCode    VARCHAR(50),
  OperateOrgnaize VARCHAR(50),
  OperateType     VARCHAR(50),
  OperateDate     DATETIME
);

CREATE TABLE sms_ServiceManual (
  ManualCode    VARCHAR(50) NOT NULL PRIMARY KEY,
  Title         VARCHAR(200),
  Content       MEDIUMTEXT,
  Category      VARCHAR(50),
  Brand         VARCHAR(50),
  Model         VARCHAR(50),
  ModelName     VARCHAR(200),
  ConsumerBrand VARCHAR(50),
  CustomClass   VARCHAR(50),
  Organize      VARCHAR(50),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME
);

CREATE TABLE sms_WorkerReadServiceManual (
  ReadGuid      VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkOrderID   VARCHAR(50),
  WorkerCode    VARCHAR(50),
  ConsumerBrand VARCHAR(50),
  PassageID     VARCHAR(50),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME
);

CREATE TABLE sms_WorkOrderProducts (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  BillNo VARCHAR(50),
  Model  VARCHAR(100),
  RowId         VARCHAR(50),
  GoodNo        VARCHAR(50),
  Name          VARCHAR(200),
  Unit          VARCHAR(20),
  Num           DECIMAL(18,2),
  UnitPrice     DECIMAL(18,2),
  Money         DECIMAL(18,2),
  Brand         VARCHAR(50),
  BrandName     VARCHAR(200),
  UsedType      VARCHAR(50),
  UsedTypeName  VARCHAR(200),
  EquipmentType VARCHAR(50),
  FactoryCode   VARCHAR(100),
  LimitedTime   INT,
  IsDeleted     TINYINT(1),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME
);

CREATE TABLE sys_menu (
  MenuCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  ParentCode VARCHAR(50),
  MenuName   VARCHAR(100),
  Url        VARCHAR(200),
  IsEnable   TINYINT(1)
);

CREATE TABLE sms_WorkOrder (
  WorkOrderID  VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID   VARCHAR(50),
  SaleOrderNum VARCHAR(50),
  PayType      VARCHAR(50),
  PayBillNo    VARCHAR(100),
  Status       VARCHAR(20),
  RepairType   VARCHAR(50),
  ReceivePoint VARCHAR(50),
  ProductNo    VARCHAR(50)
);

CREATE TABLE sms_WorkOrderMaterials (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  BillNo    VARCHAR(50),
  GoodNo    VARCHAR(50),
  Name      VARCHAR(200),
  Model     VARCHAR(100),
  Unit      VARCHAR(20),
  Num       INT,
  UnitPrice DECIMAL(18,2),
  Money     DECIMAL(18,2),
  Seq               INT,
  RowId             VARCHAR(50),
  Brand             VARCHAR(50),
  UsedType          VARCHAR(50),
  EquipmentType     VARCHAR(50),
  Specifications    VARCHAR(200),
  FactoryCode       VARCHAR(100),
  SourceGoodNo      VARCHAR(50),
  WorkProductsRowID VARCHAR(50),
  CardNumber        VARCHAR(50),
  UsedSource        INT,
  CreatePerson      VARCHAR(50),
  CreateDate        DATETIME
);

CREATE TABLE sms_MoneyStorage (
  StorageNo      VARCHAR(50) NOT NULL PRIMARY KEY,
  StorageName    VARCHAR(100),
  PrestoreAmount DECIMAL(18,2),
  InterestsMoney DECIMAL(18,2),
  AuditState     VARCHAR(20),
  StartDate      DATETIME,
  EndDate        DATETIME,
  Organize       VARCHAR(50)
);

CREATE TABLE sms_WorkOrderMoneyStorage (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID    VARCHAR(50),
  StorageNo      VARCHAR(50),
  PrestoreAmount DECIMAL(18,2),
  InterestsMoney DECIMAL(18,2),
  CreateDate     DATETIME
);

CREATE TABLE psi_salesOrder (
  BillNo       VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  ConsumerID   VARCHAR(50),
  Organize     VARCHAR(50),
  BillDate     DATETIME,
  PayType      VARCHAR(50),
  PayBillNo    VARCHAR(100),
  PayMoeny     DECIMAL(18,2),
  TotalMoney   DECIMAL(18,2),
  IsPay        TINYINT(1),
  IsUse        VARCHAR(10),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  PayDate         DATETIME,
  DeviceNo        VARCHAR(50),
  OrderPeopleName VARCHAR(100),
  TaoBaoTradeNo   VARCHAR(100),
  TuiJianWorkerID VARCHAR(50),
  IsPointStock    VARCHAR(10),
  Remark          VARCHAR(500)
);

CREATE TABLE psi_salesOrderGoods (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  BillNo      VARCHAR(50),
  Seq         INT,
  ProductCode VARCHAR(50),
  GoodName    VARCHAR(200),
  Model       VARCHAR(100),
  Unit        VARCHAR(20),
  Num         INT,
  UnitPrice   DECIMAL(18,2),
  Money       DECIMAL(18,2)
);

CREATE TABLE sms_Consumer (
  ConsumerID    VARCHAR(50) NOT NULL PRIMARY KEY,
  Name          VARCHAR(100),
  Mobile        VARCHAR(20),
  Tel           VARCHAR(20),
  Phone         VARCHAR(20),
  SpareMobile   VARCHAR(20),
  Province      VARCHAR(50),
  City          VARCHAR(50),
  Area          VARCHAR(50),
  DetailAddress VARCHAR(500),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Deleted       TINYINT(1),
  CreateDate    DATETIME
);

CREATE TABLE sms_ConsumerAddress (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  Name          VARCHAR(100),
  Mobile        VARCHAR(20),
  Province      VARCHAR(50),
  City          VARCHAR(50),
  Area          VARCHAR(50),
  DetailAddress VARCHAR(500),
  CreateDate    DATETIME
);

CREATE TABLE sms_DeviceRecord (
  DeviceNo          VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID        VARCHAR(50),
  ProductCode       VARCHAR(50),
  SerialNum         VARCHAR(100),
  ConsumerAddressId INT
);

CREATE TABLE sms_consumerProduct (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  SaleOrderID  VARCHAR(50),
  ConsumerID   VARCHAR(50),
  ProductCode  VARCHAR(50),
  ProductName  VARCHAR(200),
  DeviceNo     VARCHAR(50),
  SerialNum    VARCHAR(100),
  ServiceTimes INT,
  EndDate      DATETIME,
  TuiPeople    VARCHAR(50),
  Status       VARCHAR(20),
  Remark       VARCHAR(500),
  CreateDate   DATETIME
);

CREATE TABLE sms_ConsumerStorageLog (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID     VARCHAR(50),
  StorageNo      VARCHAR(50),
  SaleOrderNo    VARCHAR(50),
  PrincipalMoney DECIMAL(18,2),
  InterestsMoney DECIMAL(18,2),
  PayMoney       DECIMAL(18,2),
  TuiJianID      VARCHAR(50),
  TaoBaoTradeNo  VARCHAR(100),
  platform       VARCHAR(20),
  PayStatus      VARCHAR(20),
  PayType        VARCHAR(50),
  Remark         VARCHAR(500),
  CreateDate     DATETIME
);

CREATE TABLE sms_ConsumerPrestoreMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID VARCHAR(50),
  Organize   VARCHAR(50),
  TotalMoney DECIMAL(18,2),
  UsedMoney  DECIMAL(18,2),
  AmountLess DECIMAL(18,2),
  UpdateDate DATETIME
);

CREATE TABLE sms_WXRepair (
  RepairOrder VARCHAR(50) NOT NULL PRIMARY KEY,
  Mobile      VARCHAR(20),
  Remark      VARCHAR(500),
  totalPrice  DECIMAL(18,2),
  IsPay       TINYINT(1),
  PayType     VARCHAR(50),
  PayDate     DATETIME
);

CREATE TABLE sms_Announcement (
  AnnouncementID VARCHAR(50) NOT NULL PRIMARY KEY,
  Title          VARCHAR(200),
  Content        MEDIUMTEXT,
  CreateDate     DATETIME
);

CREATE TABLE sms_material (
  MaterialCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName   VARCHAR(200),
  Model          VARCHAR(100),
  Unit           VARCHAR(20),
  SalePrice      DECIMAL(18,2),
  UsedBrand      VARCHAR(50),
  UsedType       VARCHAR(50),
  EquipmentType  VARCHAR(50),
  FactoryCode    VARCHAR(100),
  CompanyCode    VARCHAR(100),
  Specifications VARCHAR(200),
  Pic            VARCHAR(500),
  ServiceTimes   INT,
  LimitedTime    INT,
  ReminderTime   INT,
  BindSecuritys  VARCHAR(500),
  Organize       VARCHAR(50),
  IsEnable       TINYINT(1),
  Deleted        TINYINT(1),
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME
);

CREATE TABLE sms_productGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     INT,
  Seq     INT,
  deleted TINYINT(1)
);

CREATE TABLE sms_PackageGoods (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  GoodNo        VARCHAR(50),
  EquipmentType VARCHAR(50)
);

CREATE TABLE sms_SecurityProduct (
  Number         VARCHAR(50) NOT NULL PRIMARY KEY,
  Name           VARCHAR(200),
  ExtendYearName INT,
  SellPrice      DECIMAL(18,2)
);

CREATE TABLE sms_SecurityContrast (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  ProductID VARCHAR(50),
  Model     VARCHAR(1000)
);

CREATE TABLE sms_product (
  ProductCode VARCHAR(50) NOT NULL PRIMARY KEY,
  ProductName VARCHAR(200),
  Model       VARCHAR(100),
  Unit        VARCHAR(20),
  Price       DECIMAL(18,2),
  IsService   TINYINT(1),
  IsEnable    TINYINT(1),
  Deleted     TINYINT(1),
  Seq         INT
);

CREATE TABLE sms_WorkOrderProduct (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  ProductCode  VARCHAR(50),
  ProductName  VARCHAR(200),
  Num          INT,
  Price        DECIMAL(18,2),
  Money        DECIMAL(18,2),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_WorkOrderMaterialsTemp (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  BillNo       VARCHAR(50),
  GoodNo       VARCHAR(50),
  Name         VARCHAR(200),
  Model        VARCHAR(100),
  Unit         VARCHAR(20),
  Num          INT,
  UnitPrice    DECIMAL(18,2),
  Money        DECIMAL(18,2),
  PackageCode  VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_WorkerPackageGoods (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  PackageCode  VARCHAR(50),
  WorkOrderID  VARCHAR(50),
  WorkerCode   VARCHAR(50),
  WorkerName   VARCHAR(50),
  ServiceYear  INT,
  GoodNo       VARCHAR(50),
  MaterialName VARCHAR(200),
  Num          INT,
  SalePrice    DECIMAL(18,2),
  UnitPrice    DECIMAL(18,2),
  Money        DECIMAL(18,2),
  Extend       VARCHAR(10),
  IsPointStock VARCHAR(10),
  RuleNo       VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_TempPackageText (
  BillNo                 VARCHAR(50) NOT NULL PRIMARY KEY,
  ServiceYear            INT,
  ServiceYearDescription VARCHAR(500),
  Text                   VARCHAR(1000),
  OrganizeCode           VARCHAR(50)
);

CREATE TABLE sms_TempPackageTextBrand (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  BillNo    VARCHAR(50),
  UsedBrand VARCHAR(50)
);

CREATE TABLE psi_demolitionRules (
  RuleNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  RuleName      VARCHAR(200),
  ActivityType  VARCHAR(10),
  FullAmount    DECIMAL(18,2),
  AmountReduced DECIMAL(18,2),
  DiscountRate  DECIMAL(18,4),
  Organize      VARCHAR(50),
  ServiceYear   INT,
  IsEnable      TINYINT(1),
  IsPass        VARCHAR(20),
  CheckDate     DATETIME
);

CREATE TABLE Psi_DemolitionRulesBrandMap (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  RuleNo VARCHAR(50),
  Brand  VARCHAR(50)
);

CREATE TABLE Psi_DemolitionRulesRepairTypeMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  RuleNo     VARCHAR(50),
  RepairType VARCHAR(50)
);

CREATE TABLE sys_warehouse (
  WarehouseCode VARCHAR(50) NOT NULL PRIMARY KEY,
  WarehouseName VARCHAR(100)
);

CREATE TABLE sys_userWarehouseMap (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  UserCode      VARCHAR(50),
  WarehouseCode VARCHAR(50)
);

CREATE TABLE wsi_warehouseStock (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WarehouseCode VARCHAR(50),
  MaterialCode  VARCHAR(50),
  StockNum      INT
);

CREATE TABLE wsi_warehouseStockHistory (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  MaterialCode VARCHAR(50),
  SrcBillNo    VARCHAR(50),
  SrcBillType  VARCHAR(20),
  Num          INT,
  StockNum     INT,
  CreateDate   DATETIME
);

CREATE TABLE wsi_salesOut (
  BillNo     VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerID   VARCHAR(50),
  AuditState VARCHAR(20)
);

CREATE TABLE wsi_salesOutGoods (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  BillNo VARCHAR(50),
  GoodNo VARCHAR(50),
  Num    INT
);
