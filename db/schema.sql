-- Schema of the back end's database, in MariaDB's SQL (production runs SQL Server).
-- Only the tables, columns and views that the compiled code reads or writes.

CREATE TABLE AccessToken (
  token        VARCHAR(64) NOT NULL PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  WorkerNo     VARCHAR(50),
  WorkerName   VARCHAR(50),
  createTime   DATETIME,
  endTime      DATETIME,
  ipaddress    VARCHAR(50),
  WorkerAgent  VARCHAR(500),
  version      VARCHAR(50)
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
  OrganizeNameTwo VARCHAR(50),
  Mobile          VARCHAR(20),
  Password        VARCHAR(100),
  AuditState      VARCHAR(20),
  Pic             VARCHAR(500),
  WXNumber        VARCHAR(100),
  ConfigJSON      TEXT,
  IsStationLeader TINYINT(1) NOT NULL DEFAULT 0,
  Cid             VARCHAR(100),
  Device          VARCHAR(50),
  IosToken        VARCHAR(200)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  UserName     VARCHAR(50)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200)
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
  Department     VARCHAR(50)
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
  Brand  VARCHAR(50)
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
  ServiceType  VARCHAR(50),
  RepairType   VARCHAR(50),
  Status       VARCHAR(50),
  WorkerID     VARCHAR(50),
  DispatchWorkerID   VARCHAR(50),
  ReceivePoint       VARCHAR(50),
  IsDistribution_CSM VARCHAR(10),
  DistributionType   INT,
  DistributionStatus INT,
  ConsumerAddressId  INT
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

CREATE TABLE sys_LoginLog (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  token       VARCHAR(64),
  WorkerCode  VARCHAR(50),
  WorkerNo    VARCHAR(50),
  WorkerName  VARCHAR(50),
  createTime  DATETIME,
  endTime     DATETIME,
  ipaddress   VARCHAR(50),
  WorkerAgent VARCHAR(500),
  version     VARCHAR(50),
  LoginTime   DATETIME
);

CREATE TABLE sms_SendMsg (
  GUID      VARCHAR(50) NOT NULL PRIMARY KEY,
  Moblie    VARCHAR(20),
  Code      VARCHAR(50),
  Method    VARCHAR(50),
  TimeToken VARCHAR(50),
  IP        VARCHAR(50),
  IsSucceed TINYINT(1),
  SendTime  DATETIME
);

CREATE TABLE sms_WorkerOrganize (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode     VARCHAR(50),
  OrganizeCode   VARCHAR(50),
  ServiceEndTime DATETIME,
  IsDeleted      INT NOT NULL DEFAULT 0
);

CREATE TABLE sms_maintainLog (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  OperateOrgnaize VARCHAR(50)
);

CREATE TABLE sms_WorkerMemo (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode VARCHAR(50),
  status     INT NOT NULL DEFAULT 0,
  Deleted    INT NOT NULL DEFAULT 0
);

CREATE TABLE sms_WXRepair (
  RepairOrder   VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerName  VARCHAR(50),
  WorkerCode    VARCHAR(50),
  Mobile        VARCHAR(20),
  Address       VARCHAR(500),
  Area          VARCHAR(50),
  Brand         VARCHAR(100),
  Model         VARCHAR(100),
  Organize      VARCHAR(50),
  ServiceTime   VARCHAR(50),
  Remark        TEXT,
  Type          VARCHAR(50),
  TypeName      VARCHAR(50),
  Pic           TEXT,
  Video         TEXT,
  ServiceStatus VARCHAR(10),
  CreateDate    DATETIME
);

CREATE TABLE sys_userProvinceMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  UserCode   VARCHAR(50),
  ProvinceID VARCHAR(50)
);

CREATE TABLE sms_Consumer (
  ConsumerID       VARCHAR(50) NOT NULL PRIMARY KEY,
  Name             VARCHAR(50),
  Mobile           VARCHAR(20),
  Tel              VARCHAR(100),
  OpenID           VARCHAR(100),
  Organize         VARCHAR(50),
  ConsumerIntegral INT NOT NULL DEFAULT 0,
  Deleted          INT NOT NULL DEFAULT 0
);

CREATE TABLE sms_ConsumerAddress (
  ID   INT AUTO_INCREMENT PRIMARY KEY,
  Town VARCHAR(50)
);

CREATE VIEW view_WorkOrder AS
  SELECT A.*, F.Town FROM sms_WorkOrder A LEFT JOIN sms_ConsumerAddress F ON F.ID = A.ConsumerAddressId;

CREATE VIEW View_WorkerLogin AS
  SELECT A.WorkerCode, A.WorkerNo, A.WorkerName, A.Mobile, A.Password, A.Pic, A.WXNumber, A.IsStationLeader,
         A.OrganizeName AS OrganizeCode, B.OrganizeName
  FROM sms_worker A LEFT JOIN sys_organize B ON B.OrganizeCode = A.OrganizeName;

CREATE TABLE sys_WebMessage (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  Title       VARCHAR(100),
  Content     TEXT,
  OrderType   VARCHAR(50),
  Url         VARCHAR(500),
  CreateDate  DATETIME,
  HasCheck    TINYINT(1) NOT NULL DEFAULT 0,
  ConsumerID  VARCHAR(50)
);

CREATE TABLE sms_ConsumerRecommend (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  RecommendMobile VARCHAR(20),
  LogonMobile     VARCHAR(20),
  LogonDate       DATETIME,
  PlatType        VARCHAR(10)
);

CREATE TABLE sys_OrganizeAppSettings (
  MerchantNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  MerchantSecretKey VARCHAR(100),
  Organize          VARCHAR(50)
);

CREATE TABLE sms_ClientCashCouponList (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  CashCouponID    VARCHAR(50),
  CashCouponName  VARCHAR(100),
  CouponCode      VARCHAR(50),
  ClientID        VARCHAR(50),
  ConsumerID      VARCHAR(50),
  OpenID          VARCHAR(100),
  ClientMobile    VARCHAR(20),
  State           VARCHAR(10),
  CashCouponMoney DECIMAL(18,2),
  UseToMoney      DECIMAL(18,2),
  DealCode        VARCHAR(50),
  EndDate         DATETIME,
  CreateDate      DATETIME
);

CREATE TABLE Sms_CashCouponRepairTypeMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  RuleNo     VARCHAR(50),
  RepairType VARCHAR(50)
);

CREATE TABLE Sms_CashCouponBrandMap (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  RuleNo VARCHAR(50),
  Brand  VARCHAR(50)
);

CREATE TABLE sms_ConsumerIntegralHistory (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  InAcc        VARCHAR(50),
  ClientMobile VARCHAR(20),
  Name         VARCHAR(50),
  OpenID       VARCHAR(100),
  Type         INT,
  DoJiFen      INT,
  NowIntegral  INT,
  Description  VARCHAR(500),
  WorkOrderID  VARCHAR(50),
  Intime       DATETIME,
  DeleteFlag   INT NOT NULL DEFAULT 0
);

CREATE TABLE sys_config (
  SettingCode  VARCHAR(50) NOT NULL PRIMARY KEY,
  SettingValue VARCHAR(500)
);

CREATE TABLE sys_WXTemplate (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  TemplateType VARCHAR(50),
  TemplateID   VARCHAR(100)
);

CREATE TABLE sms_WorkerWXFormInfo (
  WorkerCode VARCHAR(50) NOT NULL PRIMARY KEY,
  FormId     VARCHAR(100),
  CreateDate DATETIME
);
