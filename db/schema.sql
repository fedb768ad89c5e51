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
  UserName     VARCHAR(50),
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200),
  ParentCode VARCHAR(50),
  IsEnable TINYINT(1),
  PicUrl   VARCHAR(200),
  Seq      INT
);

CREATE TABLE sys_addressCode (
  id   VARCHAR(20) NOT NULL PRIMARY KEY,
  name VARCHAR(100),
  pid  VARCHAR(20)
);

CREATE TABLE sms_materialType (
  MaterialType     VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialTypeName VARCHAR(100),
  PicUrl           VARCHAR(200)
);

CREATE TABLE sys_organize (
  OrganizeCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  OrganizeName   VARCHAR(100),
  ParentCode     VARCHAR(50),
  NetPointType   VARCHAR(10),
  IsServicePoint TINYINT(1)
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
  GoodNo       VARCHAR(50),
  Name         VARCHAR(200),
  BrandName    VARCHAR(100),
  UsedTypeName VARCHAR(100),
  ProductPic   VARCHAR(500)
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
  ProductNo       VARCHAR(50),
  ServiceType     VARCHAR(50),
  ServiceCategory VARCHAR(50),
  RepairType      VARCHAR(50),
  Priority        VARCHAR(50),
  Feedback        TEXT,
  Source          VARCHAR(50),
  SourceChild     VARCHAR(50),
  SaleBelong      VARCHAR(50),
  FactoryID       VARCHAR(50),
  FactoryWO       VARCHAR(100),
  Seller          VARCHAR(50),
  Sale_market     VARCHAR(50),
  Remark          TEXT,
  WorkerRemark    TEXT,
  Status          VARCHAR(50),
  BuyDate         DATETIME,
  ExpectDate      VARCHAR(50),
  ExpectTimeSlot  VARCHAR(50),
  WorkerID        VARCHAR(50),
  ServicePoint    VARCHAR(50),
  ConsumerAddressId INT,
  WorkerAppointDate VARCHAR(50),
  WorkerTimeSlot  VARCHAR(50),
  WorkerAppointRemark VARCHAR(500),
  WorkerConfirmTime DATETIME,
  DistributeDate  DATETIME,
  FinishDate      DATETIME,
  PaddingDuration DATETIME,
  WakeUpDate      DATETIME,
  LastOperateDate DATETIME,
  HasWXReview     TINYINT(1),
  RespondentsMobile VARCHAR(50),
  EvaluateTime    DATETIME,
  CreatePerson    VARCHAR(50),
  CreateDate      DATETIME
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
  Money     DECIMAL(18,2)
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
  CreateDate   DATETIME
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
  ConsumerID       VARCHAR(50) NOT NULL PRIMARY KEY,
  Name             VARCHAR(100),
  Mobile           VARCHAR(50),
  Tel              VARCHAR(50),
  Phone            VARCHAR(50),
  SpareMobile      VARCHAR(100),
  WeiXinBindMobile VARCHAR(50),
  MicroOpenID      VARCHAR(500),
  IsWeiXinUser     INT,
  BindCreateDate   DATETIME,
  Type             VARCHAR(50),
  Source           VARCHAR(50),
  Province         VARCHAR(20),
  City             VARCHAR(20),
  Town             VARCHAR(20),
  DetailAddress    VARCHAR(500),
  ConsumerBrand    VARCHAR(50),
  Fax              VARCHAR(50),
  ZoneCode         VARCHAR(20),
  PhoneTag         VARCHAR(50),
  SpareMobileTag   VARCHAR(50),
  Deleted          TINYINT(1) NOT NULL DEFAULT 0,
  CreateDate       DATETIME
);

CREATE TABLE sms_ConsumerAddress (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  DetailAddress VARCHAR(500)
);

CREATE TABLE sms_ConsumerVisitor (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID   VARCHAR(50),
  Mobile       VARCHAR(50),
  NickName     VARCHAR(100),
  MicroOpenID  VARCHAR(100),
  Deleted      TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  UpdatePerson VARCHAR(50),
  UpdateDate   DATETIME
);

CREATE TABLE sms_MallConsumerMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ClientID   VARCHAR(100),
  ConsumerID VARCHAR(50),
  ProID      VARCHAR(100),
  Mobile     VARCHAR(50),
  CreateDate DATETIME
);

CREATE TABLE sms_SendMsg (
  GUID      VARCHAR(50) NOT NULL PRIMARY KEY,
  Moblie    VARCHAR(50),
  Code      VARCHAR(500),
  Method    VARCHAR(50),
  TimeToken VARCHAR(50),
  IP        VARCHAR(50),
  IsSucceed TINYINT(1),
  SendTime  DATETIME
);

CREATE TABLE sms_material (
  MaterialCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName   VARCHAR(200),
  Model          VARCHAR(100),
  UsedBrand      VARCHAR(50),
  UsedType       VARCHAR(50),
  EquipmentType  VARCHAR(50),
  Unit           VARCHAR(20),
  Specifications VARCHAR(200),
  SalePrice      DECIMAL(18,2),
  CostPrice      DECIMAL(18,2),
  LimitedTime    INT,
  Pic            VARCHAR(500),
  Introduce      MEDIUMTEXT,
  OrganizeCode   VARCHAR(50),
  IsEnable       TINYINT(1),
  IsMallUsed     TINYINT(1),
  Deleted        TINYINT(1) NOT NULL DEFAULT 0,
  CreateDate     DATETIME,
  UpdateDate     DATETIME
);

CREATE TABLE sms_Announcement (
  AnnouncementID   VARCHAR(50) NOT NULL PRIMARY KEY,
  AnnouncementType VARCHAR(50),
  Title            VARCHAR(200),
  Content          MEDIUMTEXT,
  HeadImage        VARCHAR(2000),
  NoticeKeyWords   VARCHAR(500),
  OrganizeCode     VARCHAR(50),
  MerchantNo       VARCHAR(100),
  Lng              VARCHAR(50),
  Lat              VARCHAR(50),
  VisitNumber      INT,
  CreatePerson     VARCHAR(50),
  CreateDate       DATETIME
);

CREATE TABLE sms_ServiceStandard (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  Brand          VARCHAR(50),
  Category       VARCHAR(50),
  Type           VARCHAR(10),
  ServiceType    VARCHAR(50),
  Code           VARCHAR(50),
  CodeName       VARCHAR(100),
  CodeParent     VARCHAR(50),
  CodeParentName VARCHAR(100),
  Title          VARCHAR(200),
  Content        TEXT,
  Fee            VARCHAR(50),
  StartDate      DATETIME,
  EndDate        DATETIME
);

CREATE TABLE sms_TroubleList (
  id       INT AUTO_INCREMENT PRIMARY KEY,
  Brand    VARCHAR(50),
  Category VARCHAR(50),
  Title    VARCHAR(200),
  Content  TEXT,
  IsGood   INT NOT NULL DEFAULT 0,
  IsNoGood INT NOT NULL DEFAULT 0
);

CREATE TABLE sys_faultReason (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  Code        VARCHAR(50),
  Text        VARCHAR(200),
  ParentCode  VARCHAR(50),
  brand       VARCHAR(50),
  ServiceType VARCHAR(50),
  IsDefault   TINYINT(1),
  Seq         INT
);

CREATE TABLE sys_OrganizeAppSettings (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  MerchantNo VARCHAR(100),
  Organize   VARCHAR(50)
);

CREATE TABLE sms_DeviceRecord (
  DeviceNo         VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID       VARCHAR(50),
  ProductCode      VARCHAR(50),
  Model            VARCHAR(100),
  BuyDate          DATETIME,
  LastSecurityTime DATETIME,
  CreateDate       DATETIME
);

CREATE TABLE sms_SecurityProduct (
  Number        VARCHAR(50) NOT NULL PRIMARY KEY,
  Name          VARCHAR(100),
  ExtendYearName INT,
  RepairCode    VARCHAR(10),
  SellPrice     DECIMAL(18,2),
  UsedBrand     VARCHAR(50),
  IsEnable      TINYINT(1)
);

CREATE TABLE sms_SecurityCard (
  CardNumber VARCHAR(50) NOT NULL PRIMARY KEY,
  ProductID  VARCHAR(50)
);

CREATE TABLE sms_SecurityContrast (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  ProductID VARCHAR(50),
  Model     VARCHAR(1000)
);

CREATE TABLE sms_SellProducts (
  ProductsNo   VARCHAR(50) NOT NULL PRIMARY KEY,
  ProductsName VARCHAR(200),
  ProductsType VARCHAR(50),
  Integral     INT,
  Stock        INT,
  Pic          VARCHAR(500),
  Introduce    MEDIUMTEXT,
  IsEnable     TINYINT(1),
  Seq          INT,
  CreateDate   DATETIME
);

CREATE TABLE sms_IOT_DeviceRenewReminder (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  ReminderType VARCHAR(50),
  DeviceNo     VARCHAR(50),
  Content      TEXT,
  ImportDate   DATETIME
);

CREATE TABLE sms_WorkOrderInfo (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  Title       VARCHAR(200),
  Content     TEXT,
  Pic         VARCHAR(2000)
);

CREATE TABLE sms_WorkerSettlementStandard (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID    VARCHAR(50),
  WorkerID       VARCHAR(50),
  ParentOrganize VARCHAR(50),
  TotalMoney     DECIMAL(18,2)
);

CREATE TABLE psi_StockCheck (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  WarehouseCode VARCHAR(50),
  MaterialCode  VARCHAR(50),
  Num           DECIMAL(18,2),
  CheckDate     DATETIME
);
