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
  OrganizeCode VARCHAR(50)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200),
  ParentCode VARCHAR(50),
  IsEnable   TINYINT(1)
);

CREATE TABLE sys_addressCode (
  id   VARCHAR(20) NOT NULL PRIMARY KEY,
  name VARCHAR(100),
  pid  VARCHAR(20)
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
  RowId         VARCHAR(50),
  GoodNo        VARCHAR(50),
  Name          VARCHAR(200),
  Brand         VARCHAR(50),
  BrandName     VARCHAR(100),
  SerialNum     VARCHAR(100),
  DeviceNo      VARCHAR(50),
  FactoryCode   VARCHAR(50),
  EquipmentType VARCHAR(50),
  UsedType      VARCHAR(50),
  UsedTypeName  VARCHAR(100),
  MaterialType  VARCHAR(50),
  SaleType      VARCHAR(50),
  Unit          VARCHAR(20),
  Num           INT,
  UnitPrice     DECIMAL(18,2),
  Money         DECIMAL(18,2),
  LimitedTime   INT,
  IsInstall     TINYINT(1),
  IsInContract  TINYINT(1),
  IsFactory     TINYINT(1),
  ServiceTimes  INT,
  IsDeleted     INT,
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
  ConsumerAddressId    INT,
  DeviceNo             VARCHAR(50),
  ServiceType          VARCHAR(50),
  RepairType           VARCHAR(50),
  ServiceCategory      VARCHAR(50),
  Status               VARCHAR(20),
  FactoryWO            VARCHAR(100),
  FactoryWO_Id         VARCHAR(100),
  FactoryOrderType     VARCHAR(50),
  FactoryRework        VARCHAR(50),
  FactoryPayType       VARCHAR(50),
  PayTypeName          VARCHAR(50),
  InformationSources   VARCHAR(50),
  IsInContract         VARCHAR(20),
  IsReminder           TINYINT(1) NOT NULL DEFAULT 0,
  Remark               TEXT,
  CancelReason         VARCHAR(200),
  ConsumerType         VARCHAR(50),
  Assigner             VARCHAR(50),
  WorkOrderOldID       VARCHAR(100),
  ServicePolicy        VARCHAR(200),
  SaleType             VARCHAR(50),
  Seller               VARCHAR(50),
  ExpectDate           DATETIME,
  ExpectTimeSlot       VARCHAR(50),
  UserAppointedDate    DATETIME,
  BuyDate              DATETIME,
  ReceivePoint         VARCHAR(50),
  Priority             VARCHAR(20),
  WorkOrderLimitedTime INT,
  IsNeedReback         TINYINT(1),
  RebackStatus         VARCHAR(20),
  FinishDate           DATETIME,
  SettlePerson         VARCHAR(50),
  LastOperateDate      DATETIME,
  CreatePerson         VARCHAR(50),
  CreateDate           DATETIME,
  UpdatePerson         VARCHAR(50),
  UpdateDate           DATETIME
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
  ConsumerID    VARCHAR(50) NOT NULL PRIMARY KEY,
  Name          VARCHAR(100),
  Mobile        VARCHAR(20),
  Tel           VARCHAR(50),
  Phone         VARCHAR(50),
  SpareMobile   VARCHAR(100),
  Type          VARCHAR(20),
  Status        VARCHAR(20),
  Province      VARCHAR(20),
  ProvinceName  VARCHAR(100),
  City          VARCHAR(20),
  CityName      VARCHAR(100),
  Town          VARCHAR(20),
  TownName      VARCHAR(100),
  Zone          VARCHAR(20),
  ZoneName      VARCHAR(100),
  Community     VARCHAR(50),
  CommunityName VARCHAR(100),
  DetailAddress VARCHAR(500),
  Area          VARCHAR(500),
  Deleted       TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME
);

CREATE TABLE sms_ConsumerAddress (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  Province      VARCHAR(20),
  ProvinceName  VARCHAR(100),
  City          VARCHAR(20),
  CityName      VARCHAR(100),
  Town          VARCHAR(20),
  TownName      VARCHAR(100),
  Zone          VARCHAR(20),
  ZoneName      VARCHAR(100),
  Community     VARCHAR(50),
  CommunityName VARCHAR(100),
  DetailAddress VARCHAR(500),
  IsActived     TINYINT(1),
  Deleted       INT NOT NULL DEFAULT 0,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME
);

CREATE TABLE sms_material (
  MaterialCode  VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName  VARCHAR(200),
  MaterialType  VARCHAR(50),
  Model         VARCHAR(100),
  FactoryCode   VARCHAR(50),
  UsedBrand     VARCHAR(50),
  UsedType      VARCHAR(50),
  EquipmentType VARCHAR(50),
  SaleType      VARCHAR(50),
  Unit          VARCHAR(20),
  SalePrice     DECIMAL(18,2),
  LimitedTime   INT,
  IsInstall     TINYINT(1),
  IsEnable      TINYINT(1),
  Deleted       TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE sms_maintainLog (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  deviceNo     VARCHAR(50),
  ReviewStatus VARCHAR(20)
);

CREATE TABLE sms_ReviewLog (
  ReviewLogId   VARCHAR(50) NOT NULL PRIMARY KEY,
  MaintainLogId INT,
  ReviewResult  VARCHAR(200),
  Reason        VARCHAR(500),
  Remark        VARCHAR(500),
  ReviewPerson  VARCHAR(50),
  ReviewData    DATETIME
);

CREATE TABLE sys_SingleSource (
  Code VARCHAR(50) NOT NULL PRIMARY KEY,
  Name VARCHAR(200)
);

CREATE TABLE sys_ServiceTypeSettleCondition (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  CompareType VARCHAR(50),
  UsedBrand   VARCHAR(50),
  FactoryData VARCHAR(100),
  CompareData VARCHAR(50)
);
