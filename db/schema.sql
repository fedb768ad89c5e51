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
  IsStationLeader TINYINT(1),
  UseStatus       TINYINT(1),
  JobStatus       TINYINT(1),
  AuditState      VARCHAR(20)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50)
);

CREATE TABLE sys_code (
  Code        VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType    VARCHAR(50),
  Text        VARCHAR(200),
  Value       VARCHAR(50),
  Description VARCHAR(200),
  ParentCode  VARCHAR(50),
  IsEnable    TINYINT(1),
  Pic         VARCHAR(500)
);

CREATE TABLE sys_addressCode (
  id   VARCHAR(20) NOT NULL PRIMARY KEY,
  name VARCHAR(100)
);

CREATE TABLE sms_materialType (
  MaterialType     VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialTypeName VARCHAR(100),
  GCType           TINYINT(1)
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

CREATE TABLE gc_WorkOrder (
  WorkOrderID   VARCHAR(50) NOT NULL PRIMARY KEY,
  ProjectNO     VARCHAR(50),
  DeviceNo      VARCHAR(100),
  IndustryType  VARCHAR(50),
  ServiceType   VARCHAR(50),
  ServicePoint  VARCHAR(50),
  StandCode     VARCHAR(50),
  ManagerCode   VARCHAR(50),
  WorkerCode    VARCHAR(50),
  Assigner      VARCHAR(50),
  AssignTime    DATETIME,
  Status        VARCHAR(20),
  StatusName    VARCHAR(50),
  ApproveState  VARCHAR(20),
  ApprovePerson VARCHAR(50),
  ApproveDate   DATETIME,
  BackRemark    VARCHAR(500),
  Address       VARCHAR(500),
  UserName      VARCHAR(50),
  UserPhone     VARCHAR(30),
  UserPhone1    VARCHAR(30),
  Remark        VARCHAR(500),
  FinishDate    DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME,
  Deleted       TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE gc_WorkOrderWorkerMembers (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  WorkerCode  VARCHAR(50),
  WorkerName  VARCHAR(50),
  IsLeader    TINYINT(1),
  Rate        INT
);

CREATE TABLE gc_WorkOrderMaterials (
  ID               INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID      VARCHAR(50),
  GoodNo           VARCHAR(50),
  Name             VARCHAR(200),
  Model            VARCHAR(100),
  Unit             VARCHAR(20),
  Num              INT,
  AuditState       VARCHAR(20),
  BackNum          INT,
  BackState        VARCHAR(20),
  BackWorker       VARCHAR(50),
  LogisticsCompany VARCHAR(50),
  LogisticsBillNo  VARCHAR(100),
  BackRemark       VARCHAR(500),
  BackDate         DATETIME,
  UserSign         TEXT,
  FinishRemark     VARCHAR(500),
  FinishDate       DATETIME
);

CREATE TABLE gc_ProjectList (
  ProjectNO   VARCHAR(50) NOT NULL PRIMARY KEY,
  ProjectName VARCHAR(200)
);

CREATE TABLE sms_PendingApply (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  ApplyType   VARCHAR(20),
  WorkerCode  VARCHAR(50),
  Reason      VARCHAR(200),
  Remark      VARCHAR(500),
  ApplyDate   DATETIME
);

CREATE TABLE sms_Questionnaire (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  ProjectNO    VARCHAR(50),
  IndustryType VARCHAR(50),
  ServiceType  VARCHAR(50),
  ServicePoint VARCHAR(50),
  WorkerCode   VARCHAR(50),
  ManagerCode  VARCHAR(50),
  VisitState   VARCHAR(10),
  CreateDate   DATETIME
);

CREATE TABLE sms_WorkOrderInfo (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  InfoName    VARCHAR(100),
  InfoValue   TEXT,
  WorkerCode  VARCHAR(50),
  CreateDate  DATETIME
);
