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
  Password        VARCHAR(100),
  Lng             VARCHAR(30),
  Lat             VARCHAR(30),
  LocationTime    DATETIME,
  IsStationLeader TINYINT(1),
  WXNumber        VARCHAR(50),
  UseStatus       VARCHAR(10),
  Province        VARCHAR(20),
  City            VARCHAR(20),
  Town            VARCHAR(20)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  IsSelfView   TINYINT(1),
  IsEnable     TINYINT(1)
);

CREATE TABLE sys_code (
  Code     VARCHAR(50) NOT NULL PRIMARY KEY,
  CodeType VARCHAR(50),
  Text     VARCHAR(200),
  ParentCode  VARCHAR(50),
  IsEnable    TINYINT(1),
  Seq         INT,
  Description VARCHAR(500),
  PicUrl      VARCHAR(500),
  IsDefault   TINYINT(1),
  value       VARCHAR(100)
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
  IsServicePoint TINYINT(1),
  OrganizeID     VARCHAR(50)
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
  GoodNo     VARCHAR(50),
  Name       VARCHAR(200),
  Brand      VARCHAR(50),
  UsedType   VARCHAR(50),
  ProductPic VARCHAR(500),
  RowId             VARCHAR(50),
  BrandName         VARCHAR(100),
  UsedTypeName      VARCHAR(100),
  EquipmentType     VARCHAR(50),
  SaleType          VARCHAR(50),
  MaterialType      VARCHAR(50),
  Unit              VARCHAR(20),
  Num               DECIMAL(18,2),
  UnitPrice         DECIMAL(18,2),
  Money             DECIMAL(18,2),
  LimitedTime       INT,
  FactoryCode       VARCHAR(50),
  IsInstall         INT,
  FEntryID          INT,
  SerialNum         VARCHAR(100),
  DeviceNo          VARCHAR(50),
  WarrantyDate      DATETIME,
  IsDeleted         INT NOT NULL DEFAULT 0,
  CreateDate        DATETIME,
  CreatePerson      VARCHAR(50)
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
  WorkerID          VARCHAR(50),
  Status            VARCHAR(20),
  ServiceType       VARCHAR(50),
  RepairType        VARCHAR(50),
  ReceivePoint      VARCHAR(50),
  ServicePoint      VARCHAR(50),
  IsInContract      VARCHAR(50),
  ConsumerAddressId INT,
  DeviceNo          VARCHAR(50),
  AppointmentDate   DATETIME,
  DistributeDate    DATETIME,
  FinishDate        DATETIME,
  PrepareWorkerID   VARCHAR(50),
  DispatchWorkerID  VARCHAR(50),
  WorkerAppointDate DATETIME,
  WorkerTimeSlot    VARCHAR(50),
  WorkerConfirmTime DATETIME,
  AppointedTime     DATETIME,
  ExpectDate        DATETIME,
  ExpectTimeSlot    VARCHAR(50),
  Priority          INT,
  Feedback          VARCHAR(1000),
  Remark            VARCHAR(1000),
  DtStatus          VARCHAR(20),
  FactoryWO         VARCHAR(100),
  FactoryOrderType  VARCHAR(50),
  FactoryID         VARCHAR(50),
  GetUserFee        DECIMAL(18,2),
  IsPay             TINYINT(1),
  PayOrderNum       VARCHAR(100),
  PayDate           DATETIME,
  PayMoeny          DECIMAL(18,2),
  WorkOrderLimitedTime INT,
  UsedTime          INT,
  RespondentsMobile VARCHAR(30),
  DistributionStatus INT,
  DistributionType  INT,
  IsReject          TINYINT(1),
  UserRate          VARCHAR(20),
  UserSign          VARCHAR(500),
  UserFeeJson       TEXT,
  InetgralNumber    VARCHAR(20),
  ConvertMoney      DECIMAL(18,2),
  IsInPool          TINYINT(1),
  Lng               VARCHAR(30),
  Lat               VARCHAR(30),
  FailurePhenomenon VARCHAR(50),
  ServiceCategory   VARCHAR(50),
  SaleType          VARCHAR(50),
  SaleWorkerCode    VARCHAR(50),
  Seller            VARCHAR(50),
  InformationSources VARCHAR(50),
  ProductNo         VARCHAR(50),
  BuyDate           DATETIME,
  SteadCollectMoney DECIMAL(18,2),
  FinanceDate       DATETIME,
  ApproveState      VARCHAR(20),
  ApproveDate       DATETIME,
  IsDistribution_CSM TINYINT(1),
  DeviceCode        VARCHAR(50),
  VIPGoodsMoney     DECIMAL(18,2),
  CreatePerson      VARCHAR(50),
  CreateDate        DATETIME,
  UpdatePerson      VARCHAR(50),
  UpdateDate        DATETIME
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
  RowId             VARCHAR(50),
  SourceGoodNo      VARCHAR(50),
  Brand             VARCHAR(50),
  EquipmentType     VARCHAR(50),
  UsedType          VARCHAR(50),
  Specifications    VARCHAR(200),
  MaterialGroup     VARCHAR(20),
  ManagementStyle   VARCHAR(20),
  SerialNum         VARCHAR(100),
  CardNumber        VARCHAR(100),
  FactoryCode       VARCHAR(50),
  IsInContract      VARCHAR(20),
  UsedSource        INT,
  Seq               INT,
  ProductGoodsRowId VARCHAR(50),
  WorkProductsRowID VARCHAR(50),
  CreateDate        DATETIME,
  CreatePerson      VARCHAR(50)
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

CREATE TABLE sms_workerLocation (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode    VARCHAR(50),
  Type          VARCHAR(10),
  Lng           VARCHAR(30),
  Lat           VARCHAR(30),
  Speed         DECIMAL(18,4),
  Accuracy      DECIMAL(18,4),
  Province      VARCHAR(20),
  City          VARCHAR(20),
  Town          VARCHAR(20),
  ProvinceName  VARCHAR(50),
  CityName      VARCHAR(50),
  TownName      VARCHAR(50),
  Street        VARCHAR(100),
  DetailAddress VARCHAR(500),
  ResidenceTime INT,
  IsResidence   INT,
  MoveDistance  DOUBLE,
  MoveTime      DOUBLE,
  StrMoveTime   VARCHAR(50),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdateDate    DATETIME,
  RecordDate    DATETIME
);

CREATE TABLE sys_AppUpdates (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  AppID         VARCHAR(50),
  Version1      INT,
  Version2      INT,
  Version3      INT,
  Version       VARCHAR(20),
  DownloadUrl   VARCHAR(500),
  UpdateContent TEXT,
  IsForce       TINYINT(1),
  CreateDate    DATETIME
);

CREATE TABLE AppMsg (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode VARCHAR(50),
  Title      VARCHAR(200),
  Content    TEXT,
  MsgType    VARCHAR(20),
  IsView     TINYINT(1) NOT NULL DEFAULT 0,
  ViewDate   DATETIME,
  CreateDate DATETIME
);

CREATE TABLE mms_test (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  Brand   VARCHAR(50),
  Content VARCHAR(500)
);

CREATE TABLE sms_CallInfoList (
  ID                 INT AUTO_INCREMENT PRIMARY KEY,
  CallInfoSource     VARCHAR(20),
  accountId          VARCHAR(50),
  bindId             VARCHAR(50),
  SourceNumber       VARCHAR(30),
  Source             VARCHAR(30),
  Destination        VARCHAR(30),
  CallerID           VARCHAR(100),
  StartTime          VARCHAR(30),
  AnswerTime         VARCHAR(30),
  EndTime            DATETIME,
  callerAnsweredTime VARCHAR(30),
  calleeAnsweredTime VARCHAR(30),
  callerState        VARCHAR(20),
  calleeState        VARCHAR(20),
  callerDuration     VARCHAR(20),
  calleeDuration     VARCHAR(20),
  Duration           INT,
  BillableSeconds    INT,
  Disposition        VARCHAR(20),
  UniqueID           VARCHAR(100),
  UserField          VARCHAR(500),
  CallType           VARCHAR(20),
  Hangup             VARCHAR(20)
);

CREATE TABLE sms_ConsumerInformation (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID VARCHAR(50) NOT NULL,
  Mobile     VARCHAR(30),
  Source     VARCHAR(20),
  OpenID     VARCHAR(100),
  Name       VARCHAR(100),
  UnionID    VARCHAR(100),
  CreateDate DATETIME
);

CREATE TABLE sms_Consumer (
  ConsumerID               VARCHAR(50) NOT NULL PRIMARY KEY,
  Name                     VARCHAR(100),
  Mobile                   VARCHAR(30),
  Tel                      VARCHAR(30),
  Phone                    VARCHAR(30),
  SpareMobile              VARCHAR(30),
  Remark                   VARCHAR(500),
  Type                     VARCHAR(50),
  UserAttribute            VARCHAR(50),
  InterestedDegree         VARCHAR(50),
  InterestedCategoriesCode VARCHAR(200),
  InterestedCategoriesText VARCHAR(500),
  Designer                 VARCHAR(50),
  FixReturnDate            INT,
  Organize                 VARCHAR(50),
  DoPerson                 VARCHAR(60),
  Deleted                  TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson             VARCHAR(50),
  CreateDate               DATETIME,
  UpdatePerson             VARCHAR(50),
  UpdateDate               DATETIME
);

CREATE TABLE sms_ConsumerAddress (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  Province      VARCHAR(20),
  ProvinceName  VARCHAR(50),
  City          VARCHAR(20),
  CityName      VARCHAR(50),
  Town          VARCHAR(20),
  TownName      VARCHAR(50),
  Zone          VARCHAR(20),
  ZoneName      VARCHAR(50),
  Community     VARCHAR(50),
  CommunityName VARCHAR(100),
  Building      VARCHAR(20),
  Unit          VARCHAR(20),
  Layer         VARCHAR(20),
  Room          VARCHAR(20),
  Address       VARCHAR(500),
  DetailAddress VARCHAR(500),
  deleted       TINYINT(1) NOT NULL DEFAULT 0,
  CreateDate    DATETIME
);

CREATE TABLE sms_material (
  MaterialCode VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName VARCHAR(200),
  Model        VARCHAR(100),
  UsedType     VARCHAR(50),
  UsedBrand    VARCHAR(50),
  pic          VARCHAR(500)
);

CREATE TABLE sms_DeviceRecord (
  DeviceNo          VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID        VARCHAR(50),
  ConsumerAddressID INT,
  ProductCode       VARCHAR(50),
  Brand             VARCHAR(50),
  Category          VARCHAR(50),
  Model             VARCHAR(100),
  DeviceType        VARCHAR(50),
  DeviceStatus      INT,
  DeviceStatusName  VARCHAR(50),
  MaintainPerson    VARCHAR(50),
  InstallPerson     VARCHAR(50),
  InstallDate       DATETIME,
  LastRepairTime    DATETIME,
  Organize          VARCHAR(50),
  CreatePerson      VARCHAR(50),
  CreateDate        DATETIME,
  UpdatePerson      VARCHAR(50),
  UpdateDate        DATETIME
);

CREATE TABLE sms_maintainLog (
  ID               INT AUTO_INCREMENT PRIMARY KEY,
  PlanID           VARCHAR(50),
  DeviceNo         VARCHAR(50),
  ConsumerID       VARCHAR(50),
  Type             VARCHAR(50),
  Tags             VARCHAR(200),
  Content          VARCHAR(500),
  MaintainRemark   VARCHAR(500),
  NextMaintainTime DATETIME,
  PreparationTime  DATETIME,
  RecoveryTime     DATETIME,
  RefuseCount      INT,
  ReviewStatus     VARCHAR(20),
  ReviewResult     VARCHAR(50),
  ReviewDate       VARCHAR(30),
  ReviewPerson     VARCHAR(50),
  PushTime         VARCHAR(30),
  PushNumber       INT,
  NextPushTime     VARCHAR(30),
  SmsSendDate      DATETIME,
  SmsSendNumber    INT,
  OperateOrgnaize  VARCHAR(50),
  OperateDate      DATETIME
);

CREATE TABLE sms_ReviewLog (
  ReviewLogId    VARCHAR(50) NOT NULL PRIMARY KEY,
  MaintainLogId  INT,
  DeviceNo       VARCHAR(50),
  ReviewResult   VARCHAR(50),
  MaintainStatus VARCHAR(50),
  Reason         VARCHAR(500),
  Remark         VARCHAR(500),
  ReviewPerson   VARCHAR(50),
  ReviewData     DATETIME,
  WakeUpDate     DATETIME,
  CreateDate     DATETIME
);

CREATE TABLE gc_InterestedFollow (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID     VARCHAR(50),
  FollowContent  VARCHAR(500),
  NextFollowDate DATETIME,
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME
);

CREATE TABLE sms_AlarmTask (
  WorkOrderID       VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID        VARCHAR(50),
  ConsumerAddressID INT,
  DeviceNo          VARCHAR(50),
  ContactID         VARCHAR(50),
  AlarmType         VARCHAR(50),
  AlarmContent      VARCHAR(500),
  Status            VARCHAR(20),
  ReceivePoint      VARCHAR(50),
  ServicePoint      VARCHAR(50),
  WorkerID          VARCHAR(50),
  DispatchWorkerID  VARCHAR(50),
  AppointedTime     DATETIME,
  WorkerAppointDate VARCHAR(20),
  WorkerTimeSlot    VARCHAR(20),
  WorkerConfirmTime DATETIME,
  FinishDate        DATETIME,
  FinishPerson      VARCHAR(50),
  CreateDate        DATETIME
);

CREATE TABLE sms_WorkOrderInfo (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  RowId        VARCHAR(50),
  TypeCode     VARCHAR(50),
  Title        VARCHAR(200),
  Content      VARCHAR(1000),
  Pic          VARCHAR(1000),
  Num          INT,
  MaxNum       INT,
  UpdatePerson VARCHAR(50),
  UpdateDate   DATETIME
);

CREATE TABLE sms_Announcement (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  Title      VARCHAR(200),
  Content    TEXT,
  CreateDate DATETIME
);

CREATE VIEW view_WorkOrder AS
SELECT A.*, B.Name, B.Mobile, B.Tel, B.Phone, B.SpareMobile, C.Province, C.City, C.Town, C.Zone, C.DetailAddress
FROM sms_WorkOrder A
LEFT JOIN sms_Consumer B ON B.ConsumerID = A.ConsumerID
LEFT JOIN sms_ConsumerAddress C ON C.ID = A.ConsumerAddressId;

CREATE VIEW View_MaintainLog_DeviceRecord_Consumer AS
SELECT M.ID, M.PlanID, M.DeviceNo, M.ConsumerID, M.Type, M.Tags, M.Content, M.MaintainRemark, M.NextMaintainTime,
       M.PreparationTime, M.RecoveryTime, M.RefuseCount, M.ReviewStatus, M.ReviewDate, M.ReviewPerson,
       R.Text AS ReviewResultName, M.PushTime, M.PushNumber, M.NextPushTime, M.SmsSendDate, M.SmsSendNumber,
       M.OperateOrgnaize, M.OperateDate, A.DetailAddress AS InstallAddr, W.WorkerName,
       C.Name, C.Mobile, C.Tel, C.FixReturnDate, C.UserAttribute
FROM sms_maintainLog M
LEFT JOIN sms_DeviceRecord D ON D.DeviceNo = M.DeviceNo
LEFT JOIN sms_Consumer C ON C.ConsumerID = M.ConsumerID
LEFT JOIN sms_ConsumerAddress A ON A.ID = D.ConsumerAddressID
LEFT JOIN sms_worker W ON W.WorkerCode = D.MaintainPerson
LEFT JOIN sys_code R ON R.Code = M.ReviewResult;
