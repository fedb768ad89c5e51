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
  OrganizeNameTwo VARCHAR(50),
  IsEnable        TINYINT(1)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  UserId       VARCHAR(50),
  UserName     VARCHAR(50),
  Description  VARCHAR(500),
  IsEnable     TINYINT(1),
  MicroOpenID  VARCHAR(100),
  ParentCode   VARCHAR(50)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200),
  Value    VARCHAR(200),
  IsEnable TINYINT(1),
  ParentCode VARCHAR(50)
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
  Model  VARCHAR(100)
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
  PayBillNo    VARCHAR(100)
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
  Mobile           VARCHAR(20),
  Tel              VARCHAR(50),
  Phone            VARCHAR(50),
  SpareMobile      VARCHAR(50),
  WeiXinBindMobile VARCHAR(20),
  IsWeiXinUser     INT,
  OpenID           VARCHAR(100),
  MicroOpenID      VARCHAR(100),
  Unionid          VARCHAR(100),
  Organize         VARCHAR(50),
  ConsumerIntegral INT,
  Deleted          TINYINT(1) NOT NULL DEFAULT 0,
  BindCreateDate   DATETIME
);

CREATE TABLE sms_ConsumerInformation (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID VARCHAR(50),
  Mobile     VARCHAR(20),
  Type       VARCHAR(20),
  OpenID     VARCHAR(100),
  NickName   VARCHAR(100),
  UnionID    VARCHAR(100),
  CreateDate DATETIME,
  UpdateDate DATETIME
);

CREATE TABLE sms_ConsumerVisitor (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID   VARCHAR(50),
  Mobile       VARCHAR(20),
  NickName     VARCHAR(100),
  MicroOpenID  VARCHAR(100),
  Deleted      TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  UpdatePerson VARCHAR(50),
  UpdateDate   DATETIME
);

CREATE TABLE sms_ConsumerRecommend (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  RecommendMobile VARCHAR(20),
  LogonMobile     VARCHAR(20),
  LogonDate       DATETIME,
  PlatType        VARCHAR(20)
);

CREATE TABLE sms_ConsumerIntegralHistory (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  InAcc        VARCHAR(50),
  ClientMobile VARCHAR(20),
  Name         VARCHAR(100),
  OpenID       VARCHAR(100),
  Type         INT,
  DoJiFen      INT,
  NowIntegral  INT,
  Description  VARCHAR(200),
  Intime       DATETIME,
  DeleteFlag   TINYINT(1),
  Calculate    INT
);

CREATE TABLE sms_ConsumerPrestoreMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID VARCHAR(50),
  AmountLess DECIMAL(18,2)
);

CREATE TABLE sms_ClientCashCouponList (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  CouponCode      VARCHAR(50),
  DealCode        VARCHAR(50),
  CashCouponName  VARCHAR(100),
  CashCouponMoney DECIMAL(18,2),
  UseToMoney      DECIMAL(18,2),
  State           VARCHAR(10),
  EndDate         DATETIME,
  ClientMobile    VARCHAR(20),
  ConsumerID      VARCHAR(50)
);

CREATE TABLE sms_SendMsg (
  GUID      VARCHAR(50) NOT NULL PRIMARY KEY,
  Moblie    VARCHAR(20),
  SendTime  DATETIME,
  Code      VARCHAR(500),
  TimeToken VARCHAR(100),
  IP        VARCHAR(64),
  IsSucceed TINYINT(1)
);

CREATE TABLE sys_config (
  SettingCode  VARCHAR(50) NOT NULL PRIMARY KEY,
  SettingValue VARCHAR(500)
);

CREATE TABLE sys_EveryDayDateSign (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  ClientMobile  VARCHAR(20),
  AddTime       DATETIME,
  ContinueDates INT
);

CREATE TABLE sys_OrganizeAppSettings (
  ID                INT AUTO_INCREMENT PRIMARY KEY,
  MerchantNo        VARCHAR(100),
  MerchantSecretKey VARCHAR(100),
  Organize          VARCHAR(50),
  OrganizeCode      VARCHAR(50)
);

CREATE TABLE Client (
  ID       INT AUTO_INCREMENT PRIMARY KEY,
  OpenID   VARCHAR(100),
  ClientId VARCHAR(100),
  Name     VARCHAR(100),
  Pic      VARCHAR(500),
  Mobile   VARCHAR(20),
  UserType INT,
  Pass     VARCHAR(64),
  GUID     VARCHAR(50),
  RegTime  DATETIME,
  JiFen    INT
);

CREATE TABLE sms_WXRepair (
  RepairOrder        VARCHAR(50) NOT NULL PRIMARY KEY,
  TypeName           VARCHAR(100),
  ServiceStatus      VARCHAR(10),
  ServiceRemark      VARCHAR(200),
  ServiceTime        DATETIME,
  CancellationRemark VARCHAR(500),
  CancelName         VARCHAR(100),
  CancelCode         VARCHAR(50),
  Operator           VARCHAR(50),
  OperatorDate       DATETIME
);

CREATE TABLE sys_WebMessage (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  HasCheck    TINYINT(1),
  UpdateDate  DATETIME
);

CREATE TABLE psi_retailsales (
  BillNo     VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID VARCHAR(50),
  PayMoeny   DECIMAL(18,2)
);
