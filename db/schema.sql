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
  Password        VARCHAR(100),
  Lng             VARCHAR(30),
  Lat             VARCHAR(30),
  LocationTime    DATETIME,
  IsStationLeader TINYINT(1),
  UseStatus       TINYINT(1),
  JobStatus       TINYINT(1),
  AuditState      VARCHAR(20),
  Mobile          VARCHAR(20),
  Pic             VARCHAR(500),
  WXNumber        VARCHAR(100),
  ConfigJSON      TEXT,
  Cid             VARCHAR(100),
  Device          VARCHAR(50),
  IosToken        VARCHAR(200),
  IsEnable        TINYINT(1),
  WorkerPoints    DECIMAL(18,2),
  IsStationLeaderTwo TINYINT(1),
  WorkerShopType  VARCHAR(50),
  IndustryParentType     VARCHAR(200),
  IndustryParentTypeName VARCHAR(500),
  BankAccount     VARCHAR(100),
  OpeningBank     VARCHAR(200),
  BankNo          VARCHAR(50),
  BankNoPic       VARCHAR(1000),
  IDCardNumber    VARCHAR(30),
  IDCardPic       VARCHAR(1000),
  Province        VARCHAR(20),
  City            VARCHAR(20),
  Town            VARCHAR(20),
  Address         VARCHAR(500),
  Remark          VARCHAR(1000),
  TuiMobile       VARCHAR(20),
  RoleName        VARCHAR(50),
  CreateDate      DATETIME DEFAULT CURRENT_TIMESTAMP,
  HealthPic       VARCHAR(500),
  Zone            VARCHAR(20)
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  IsSelfView   TINYINT(1),
  IsEnable     TINYINT(1),
  UserName     VARCHAR(50),
  UserId       VARCHAR(50),
  Description  VARCHAR(500),
  MicroOpenID  VARCHAR(100),
  ParentCode   VARCHAR(50),
  Password     VARCHAR(100),
  OrganizeName VARCHAR(100),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME DEFAULT CURRENT_TIMESTAMP,
  Email        VARCHAR(100),
  PositionCode VARCHAR(50),
  Lng          VARCHAR(30),
  Lat          VARCHAR(30)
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
  Value        VARCHAR(200),
  OrganizeCode VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sys_addressCode (
  id   VARCHAR(20) NOT NULL PRIMARY KEY,
  name VARCHAR(100),
  pid  VARCHAR(20)
);

CREATE TABLE sms_materialType (
  MaterialType     VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialTypeName VARCHAR(100),
  GCType           TINYINT(1),
  PicUrl           VARCHAR(200),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  Remark       VARCHAR(500),
  ParentCode       VARCHAR(50)
);

CREATE TABLE sys_organize (
  OrganizeCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  OrganizeName   VARCHAR(100),
  ParentCode     VARCHAR(50),
  NetPointType   VARCHAR(10),
  IsServicePoint TINYINT(1),
  OrganizeID     INT,
  ManageBrandName VARCHAR(1000),
  Department     VARCHAR(50),
  PointShortName VARCHAR(100),
  PointManageMan VARCHAR(50),
  PointManageTel VARCHAR(20),
  PointServiceTel VARCHAR(20),
  PointAddress   VARCHAR(500),
  Industry       VARCHAR(200),
  IndustryName   VARCHAR(500),
  IsPractice     TINYINT(1),
  ServiceMeasures VARCHAR(10),
  IsUsedMaterial TINYINT(1),
  IsValidPoint   TINYINT(1),
  IsGetPicFromMobile TINYINT(1),
  IsDistribute   TINYINT(1),
  OrganizeLevel  VARCHAR(10),
  RecommandOrganize     VARCHAR(50),
  RecommandOrganizeName VARCHAR(100),
  PointContactBeginTime DATETIME,
  PointContactEndTime   DATETIME,
  UperOrganize   VARCHAR(50),
  MicroOpenID    VARCHAR(100),
  PicUrl         VARCHAR(500),
  OfficeAddressPic VARCHAR(500),
  AuditState     VARCHAR(20),
  ManageAreaName VARCHAR(1000),
  ManageServiceCategoryName VARCHAR(1000),
  lat            VARCHAR(30),
  lng            VARCHAR(30),
  Remark         VARCHAR(1000),
  FRAccountPic   VARCHAR(500),
  IsPhotoPosition VARCHAR(10),
  AuditDate      DATETIME,
  CreateDate     DATETIME DEFAULT CURRENT_TIMESTAMP,
  OrganizeLevelName VARCHAR(50),
  Type           VARCHAR(20),
  State          VARCHAR(20),
  TakeGoodsAddress VARCHAR(500),
  TakeGoodsPerson  VARCHAR(50),
  TakeGoodsPhone   VARCHAR(20),
  BankUserName   VARCHAR(50),
  FRAccount      VARCHAR(50),
  FRBank         VARCHAR(100),
  FRIDCardPic    VARCHAR(500),
  AlipayAppAccount VARCHAR(100),
  AlipayAppPerson  VARCHAR(50),
  BusinessLicenseCard VARCHAR(100),
  CertificationPeopleName VARCHAR(50),
  CertificationPeopleCard VARCHAR(50),
  WXPic          VARCHAR(500)
);

CREATE TABLE sms_serviceLog (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID     VARCHAR(50),
  Remark          TEXT,
  ServiceStatus   VARCHAR(50),
  OperaterCode    VARCHAR(50),
  OperateOrgnaize VARCHAR(50),
  OperateType     VARCHAR(50),
  OperateDate     DATETIME,
  picUrl          TEXT,
  videoUrl        TEXT
);

CREATE TABLE sms_KingdeeLog (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  BillNo     VARCHAR(50),
  Url        VARCHAR(500),
  Request    MEDIUMTEXT,
  Response   MEDIUMTEXT,
  Data       MEDIUMTEXT,
  Action     VARCHAR(100),
  Code       VARCHAR(50),
  Title      VARCHAR(200),
  Message    VARCHAR(500),
  Success    TINYINT(1),
  Remark     VARCHAR(500),
  CreateDate DATETIME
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
  RowId         VARCHAR(50),
  Unit          VARCHAR(20),
  Num           DECIMAL(18,2),
  UnitPrice     DECIMAL(18,2),
  Money         DECIMAL(18,2),
  BrandName     VARCHAR(200),
  UsedTypeName  VARCHAR(200),
  EquipmentType VARCHAR(50),
  FactoryCode   VARCHAR(100),
  LimitedTime   INT,
  IsDeleted     TINYINT(1),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  SerialNum     VARCHAR(100),
  DeviceNo      VARCHAR(50),
  MaterialType  VARCHAR(50),
  SaleType      VARCHAR(50),
  IsInstall     TINYINT(1),
  IsInContract  TINYINT(1),
  IsFactory     TINYINT(1),
  ServiceTimes  INT,
  FEntryID          INT,
  WarrantyDate      DATETIME
);

CREATE TABLE sys_menu (
  MenuCode   VARCHAR(50) NOT NULL PRIMARY KEY,
  ParentCode VARCHAR(50),
  MenuName   VARCHAR(100),
  Url        VARCHAR(200),
  IsEnable   TINYINT(1),
  MenuLevel  INT,
  Sort       INT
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
  ProductNo    VARCHAR(50),
  ServiceCategory      VARCHAR(50),
  FactoryWO            VARCHAR(100),
  FactoryWO_Id         VARCHAR(100),
  FactoryOrderType     VARCHAR(50),
  FactoryRework        VARCHAR(50),
  FactoryPayType       VARCHAR(50),
  PayTypeName          VARCHAR(50),
  InformationSources   VARCHAR(50),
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
  Priority             VARCHAR(20),
  WorkOrderLimitedTime INT,
  IsNeedReback         TINYINT(1),
  RebackStatus         VARCHAR(20),
  SettlePerson         VARCHAR(50),
  LastOperateDate      DATETIME,
  CreatePerson         VARCHAR(50),
  CreateDate           DATETIME,
  UpdatePerson         VARCHAR(50),
  UpdateDate           DATETIME,
  DispatchWorkerID   VARCHAR(50),
  IsDistribution_CSM VARCHAR(10),
  DistributionType   INT,
  DistributionStatus INT,
  Feedback        TEXT,
  Source          VARCHAR(50),
  SourceChild     VARCHAR(50),
  SaleBelong      VARCHAR(50),
  FactoryID       VARCHAR(50),
  Sale_market     VARCHAR(50),
  WorkerRemark    TEXT,
  WorkerAppointDate VARCHAR(50),
  WorkerTimeSlot  VARCHAR(50),
  WorkerAppointRemark VARCHAR(500),
  WorkerConfirmTime DATETIME,
  PaddingDuration DATETIME,
  WakeUpDate      DATETIME,
  HasWXReview     TINYINT(1) DEFAULT 0,
  RespondentsMobile VARCHAR(50),
  EvaluateTime    DATETIME,
  GetUserFee   DECIMAL(18,2),
  IsReject     TINYINT(1),
  PrepareWorkerID   VARCHAR(50),
  AppointedTime     DATETIME,
  DtStatus          VARCHAR(20),
  IsPay             TINYINT(1),
  PayOrderNum       VARCHAR(100),
  PayDate           DATETIME,
  PayMoeny          DECIMAL(18,2),
  UsedTime          INT,
  UserRate          VARCHAR(20),
  UserSign          VARCHAR(500),
  UserFeeJson       TEXT,
  InetgralNumber    VARCHAR(20),
  ConvertMoney      DECIMAL(18,2),
  UsePackage        VARCHAR(10),
  IsInPool          TINYINT(1),
  Lng               VARCHAR(30),
  Lat               VARCHAR(30),
  FailurePhenomenon VARCHAR(50),
  SaleWorkerCode    VARCHAR(50),
  SteadCollectMoney DECIMAL(18,2),
  FinanceDate       DATETIME,
  ApproveState      VARCHAR(20),
  ApproveDate       DATETIME,
  DeviceCode        VARCHAR(50),
  VIPGoodsMoney     DECIMAL(18,2),
  FailureCause      VARCHAR(20),
  MaintenanceMeasures VARCHAR(20),
  FactoryKindName   TEXT,
  Respondents       TEXT,
  EvaluationCheck   VARCHAR(20),
  HasConfirmFee     VARCHAR(10),
  PendingType       VARCHAR(50),
  PendingDate       DATETIME,
  PendingApplyDate  DATETIME,
  PendingApplyRemark VARCHAR(500),
  Designer VARCHAR(50),
  PendingWorkerID VARCHAR(50),
  WorkerAppointedTime DATETIME,
  BackDateTime      DATETIME,
  BackType          VARCHAR(50),
  BackRemark        VARCHAR(500),
  AssignTime        DATETIME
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
  CreateDate        DATETIME,
  MaterialGroup     VARCHAR(20),
  ManagementStyle   VARCHAR(20),
  SerialNum         VARCHAR(100),
  IsInContract      VARCHAR(20),
  ProductGoodsRowId VARCHAR(50)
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
  Remark          VARCHAR(500),
  OrderDate       DATETIME,
  RefundMoney     DECIMAL(18,2)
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
  CreateDate DATETIME,
  Type       VARCHAR(20),
  NickName   VARCHAR(100),
  UpdateDate DATETIME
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
  CreateDate               DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdatePerson             VARCHAR(50),
  UpdateDate               DATETIME,
  Province      VARCHAR(50),
  City          VARCHAR(50),
  Area          VARCHAR(50),
  DetailAddress VARCHAR(500),
  OrganizeName  VARCHAR(100),
  Status        VARCHAR(20),
  ProvinceName  VARCHAR(100),
  CityName      VARCHAR(100),
  Town          VARCHAR(20),
  TownName      VARCHAR(100),
  Zone          VARCHAR(20),
  ZoneName      VARCHAR(100),
  Community     VARCHAR(50),
  CommunityName VARCHAR(100),
  OpenID           VARCHAR(100),
  ConsumerIntegral INT NOT NULL DEFAULT 0,
  WeiXinBindMobile VARCHAR(20),
  IsWeiXinUser     INT,
  MicroOpenID      VARCHAR(100),
  Unionid          VARCHAR(100),
  BindCreateDate   DATETIME,
  Source           VARCHAR(50),
  ConsumerBrand    VARCHAR(50),
  Fax              VARCHAR(50),
  ZoneCode         VARCHAR(20),
  PhoneTag         VARCHAR(50),
  SpareMobileTag   VARCHAR(50),
  Address          VARCHAR(500),
  StoreQrCode      VARCHAR(500),
  Tags             VARCHAR(500),
  RVPerson         VARCHAR(50),
  InterestedUsedCode VARCHAR(200),
  InterestedUsedText VARCHAR(500),
  InterestedModel    VARCHAR(200),
  TelTag           VARCHAR(50)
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
  CreateDate    DATETIME,
  Name          VARCHAR(100),
  Mobile        VARCHAR(20),
  Tel           VARCHAR(20),
  Area          VARCHAR(50),
  IsActived     TINYINT(1),
  CreatePerson  VARCHAR(50),
  Organize         VARCHAR(50),
  BusinessMan      VARCHAR(50),
  BusinessManName  VARCHAR(50),
  TransferState    VARCHAR(20),
  TransferOldState VARCHAR(200),
  IsTransfer       TINYINT(1),
  InterestedConsumerID VARCHAR(50),
  Designer         VARCHAR(50)
);

CREATE TABLE sms_material (
  MaterialCode VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName VARCHAR(200),
  Model        VARCHAR(100),
  UsedType     VARCHAR(50),
  UsedBrand    VARCHAR(50),
  Pic          VARCHAR(500),
  Unit           VARCHAR(20),
  SalePrice      DECIMAL(18,2),
  EquipmentType  VARCHAR(50),
  FactoryCode    VARCHAR(100),
  CompanyCode    VARCHAR(100),
  Specifications VARCHAR(200),
  ServiceTimes   INT,
  LimitedTime    INT,
  ReminderTime   INT,
  BindSecuritys  VARCHAR(500),
  Organize       VARCHAR(50),
  IsEnable       TINYINT(1),
  Deleted        TINYINT(1),
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME,
  MaterialType  VARCHAR(50),
  SaleType      VARCHAR(50),
  IsInstall     TINYINT(1),
  CostPrice      DECIMAL(18,2),
  Introduce      MEDIUMTEXT,
  OrganizeCode   VARCHAR(50),
  IsMallUsed     TINYINT(1),
  UpdateDate     DATETIME,
  FactoryCode2  VARCHAR(50),
  InternalCode  VARCHAR(50),
  InstructionsPic MEDIUMTEXT,
  Remark        VARCHAR(1000),
  ReplaceCode   VARCHAR(50),
  MinWaterYield INT,
  MaxWaterYield INT,
  ManagementStyle VARCHAR(50),
  PromotionPrice DECIMAL(18,2),
  Percentage    DECIMAL(18,2)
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
  UpdateDate        DATETIME,
  SerialNum         VARCHAR(100),
  BuyDate          DATETIME,
  LastSecurityTime DATETIME,
  NetDeviceID        VARCHAR(50),
  DeviceNickName     VARCHAR(100),
  BillingMode        VARCHAR(20),
  DeviceNum          VARCHAR(20),
  InstallAddr        VARCHAR(500),
  Province           VARCHAR(20),
  City               VARCHAR(20),
  Town               VARCHAR(20),
  PurchasingChannel  VARCHAR(50),
  ServiceBeginTime   DATETIME,
  ServiceEndTime     DATETIME,
  UsedFlow           VARCHAR(50),
  RemainFlow         VARCHAR(50),
  DevicePositionCode VARCHAR(50),
  WarrantyDate     DATETIME,
  Remark      VARCHAR(500),
  Lng         VARCHAR(30),
  Lat         VARCHAR(30)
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
  OperateDate      DATETIME,
  ConsumerAddressID INT,
  IndustryType     VARCHAR(50),
  CreatePerson     VARCHAR(50),
  CreatePersonName VARCHAR(50),
  CreateDate       DATETIME,
  MaintainCaller   VARCHAR(50),
  WakeUpDate       DATETIME,
  WorkerID         VARCHAR(50)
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
  CreateDate     DATETIME,
  OrderNumber    VARCHAR(50),
  ConsumerID     VARCHAR(50),
  ConsumerAddressID INT,
  IndustryType   VARCHAR(50)
);

CREATE TABLE gc_InterestedFollow (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID     VARCHAR(50),
  FollowContent  VARCHAR(500),
  NextFollowDate DATETIME,
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME,
  ConsumerAddressID    INT,
  InterestedConsumerID VARCHAR(50),
  TargetOrganize  VARCHAR(50),
  OperateOrgnaize VARCHAR(50),
  OperaterCode    VARCHAR(50),
  Remark          VARCHAR(500),
  OperateDate     DATETIME,
  NextRemark      VARCHAR(500),
  InterestedDegree VARCHAR(50)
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
  UpdateDate   DATETIME,
  SerialNum    VARCHAR(100),
  TypeName     VARCHAR(100),
  IsEnable     TINYINT(1),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  Remark       VARCHAR(500)
);

CREATE TABLE sms_Announcement (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  Title      VARCHAR(200),
  Content    TEXT,
  CreateDate DATETIME,
  AnnouncementID VARCHAR(50),
  AnnouncementType VARCHAR(50),
  HeadImage        VARCHAR(2000),
  NoticeKeyWords   VARCHAR(500),
  OrganizeCode     VARCHAR(50),
  MerchantNo       VARCHAR(100),
  Lng              VARCHAR(50),
  Lat              VARCHAR(50),
  VisitNumber      INT,
  CreatePerson     VARCHAR(50),
  AnnouncementSubType VARCHAR(50),
  Organize    VARCHAR(2000)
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
  CreateDate     DATETIME,
  Type          VARCHAR(20),
  PrestoreMoney DECIMAL(18,2)
);

CREATE TABLE sms_ConsumerPrestoreMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID VARCHAR(50),
  Organize   VARCHAR(50),
  TotalMoney DECIMAL(18,2),
  UsedMoney  DECIMAL(18,2),
  AmountLess DECIMAL(18,2),
  UpdateDate DATETIME,
  InterestsAmount     DECIMAL(18,2) NOT NULL DEFAULT 0,
  AllowWithdrawalDate DATETIME
);

CREATE TABLE sms_WXRepair (
  RepairOrder VARCHAR(50) NOT NULL PRIMARY KEY,
  Mobile      VARCHAR(20),
  Remark      VARCHAR(500),
  totalPrice  DECIMAL(18,2),
  IsPay       TINYINT(1),
  PayType     VARCHAR(50),
  PayDate     DATETIME,
  ConsumerName  VARCHAR(50),
  WorkerCode    VARCHAR(50),
  Address       VARCHAR(500),
  Area          VARCHAR(50),
  Brand         VARCHAR(100),
  Model         VARCHAR(100),
  Organize      VARCHAR(50),
  ServiceTime   VARCHAR(50),
  Type          VARCHAR(50),
  TypeName      VARCHAR(50),
  Pic           TEXT,
  Video         TEXT,
  ServiceStatus VARCHAR(10),
  CreateDate    DATETIME,
  ServiceRemark      VARCHAR(200),
  CancellationRemark VARCHAR(500),
  CancelName         VARCHAR(100),
  CancelCode         VARCHAR(50),
  Operator           VARCHAR(50),
  OperatorDate       DATETIME,
  RepairID          VARCHAR(50),
  Description       VARCHAR(2000),
  ServicePoint      VARCHAR(50),
  RecommendOrganize VARCHAR(50),
  ID                 INT NOT NULL AUTO_INCREMENT UNIQUE,
  DeviceNo           VARCHAR(50),
  SecurityProductNO  VARCHAR(100),
  FilterDetailed     VARCHAR(500),
  ContactMobile      VARCHAR(20),
  DeviceName         VARCHAR(100),
  LocationValue      VARCHAR(200),
  IsActiveWorker     VARCHAR(10),
  InstallAddress     VARCHAR(500),
  InstallServiceType VARCHAR(50),
  BarCode            VARCHAR(100),
  BuyDate            DATETIME,
  SaleManMobile      VARCHAR(20),
  SaleManName        VARCHAR(50),
  MaintainId         VARCHAR(50),
  Source             VARCHAR(50),
  WorkOrderId        VARCHAR(50),
  ConsumerID         VARCHAR(50),
  IndustryCode       VARCHAR(50),
  IndustryName       VARCHAR(100),
  CouponCode         VARCHAR(50),
  couponPrice        DECIMAL(18,2),
  IsUrgent           TINYINT(1),
  UrgentDate         DATETIME,
  Province          VARCHAR(50),
  ProvinceName      VARCHAR(50),
  City              VARCHAR(50),
  CityName          VARCHAR(50),
  Town              VARCHAR(50),
  TownName          VARCHAR(50),
  Zone              VARCHAR(50),
  ZoneName          VARCHAR(50),
  BillNo            VARCHAR(50),
  IsFinance         TINYINT(1),
  FinanceDate       DATETIME,
  FinanceRemark     VARCHAR(500),
  FinancePerson     VARCHAR(50)
);

CREATE TABLE sms_productGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     INT,
  Seq     INT,
  deleted TINYINT(1),
  RowId   VARCHAR(50),
  Money   DECIMAL(18,2),
  EquipmentType VARCHAR(50),
  Remark  VARCHAR(500),
  MaterialGroup VARCHAR(50),
  Specifications VARCHAR(200),
  SerialNum VARCHAR(100),
  ManagementStyle VARCHAR(50),
  Model   VARCHAR(100),
  MaxNum  INT
);

CREATE TABLE sms_PackageGoods (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  GoodNo        VARCHAR(50),
  EquipmentType VARCHAR(50),
  RowId         VARCHAR(50),
  UnitPrice     DECIMAL(18,2),
  Num           INT,
  Remark        VARCHAR(500),
  MaterialGroup VARCHAR(50),
  Specifications VARCHAR(200),
  SerialNum     VARCHAR(100),
  ManagementStyle VARCHAR(50),
  Model         VARCHAR(100),
  Seq           INT
);

CREATE TABLE sms_SecurityProduct (
  Number         VARCHAR(50) NOT NULL PRIMARY KEY,
  Name           VARCHAR(200),
  ExtendYearName INT,
  SellPrice      DECIMAL(18,2),
  RepairCode    VARCHAR(10),
  UsedBrand     VARCHAR(50),
  IsEnable      TINYINT(1)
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
  Seq         INT,
  ProductType VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate  DATETIME,
  Remark      VARCHAR(500),
  CostPrice   DECIMAL(18,2),
  SalePrice   DECIMAL(18,2),
  PromotionPrice DECIMAL(18,2),
  Percentage  DECIMAL(18,2)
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
  WarehouseName VARCHAR(100),
  ParentCode     VARCHAR(50),
  WarehouseSeq   INT,
  Description    VARCHAR(500),
  IsEnable       TINYINT(1),
  IsServicePoint TINYINT(1),
  MoneyLimited   DECIMAL(18,2),
  UsedLimited    DECIMAL(18,2),
  OrganizeCode   VARCHAR(50),
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME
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
  StockNum      INT,
  WorkerCode   VARCHAR(50),
  Num          DECIMAL(18,2) DEFAULT 0,
  NormalNum    DECIMAL(18,2) DEFAULT 0,
  RecoveryNum  DECIMAL(18,2) DEFAULT 0,
  UnitPrice    DECIMAL(18,2)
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
  AuditState VARCHAR(20),
  WorkOrderID  VARCHAR(50),
  NetPointCode VARCHAR(50),
  Status       VARCHAR(20),
  TotalMoney   DECIMAL(18,2),
  Remark       VARCHAR(1000),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  CheckedDate  DATETIME,
  BillDate     DATETIME,
  Fid          INT,
  FOrderNo     VARCHAR(50)
);

CREATE TABLE wsi_salesOutGoods (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  BillNo VARCHAR(50),
  GoodNo VARCHAR(50),
  Num    INT,
  UnitPrice DECIMAL(18,2),
  Money     DECIMAL(18,2),
  RowId           VARCHAR(50),
  ManagementStyle VARCHAR(50),
  MaterialGroup   VARCHAR(20),
  Model           VARCHAR(100),
  Specifications  VARCHAR(200),
  Unit            VARCHAR(20),
  FEntryID        INT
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
  ApplyDate   DATETIME,
  ApproveState VARCHAR(20)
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

CREATE TABLE sys_SingleSource (
  Code VARCHAR(50) NOT NULL PRIMARY KEY,
  Name VARCHAR(200),
  SelfCode VARCHAR(50),
  NickName VARCHAR(200)
);

CREATE TABLE sys_ServiceTypeSettleCondition (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  CompareType VARCHAR(50),
  UsedBrand   VARCHAR(50),
  FactoryData VARCHAR(100),
  CompareData VARCHAR(50)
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
  SendTime  DATETIME,
  ID        INT
);

CREATE TABLE sms_WorkerOrganize (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode     VARCHAR(50),
  OrganizeCode   VARCHAR(50),
  ServiceEndTime DATETIME,
  IsDeleted      INT NOT NULL DEFAULT 0,
  WorkerType       VARCHAR(20),
  IsPay            TINYINT(1),
  ServiceBeginTime DATETIME
);

CREATE TABLE sms_WorkerMemo (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode VARCHAR(50),
  status     INT NOT NULL DEFAULT 0,
  Deleted    INT NOT NULL DEFAULT 0,
  MemoID        VARCHAR(50),
  Name          VARCHAR(50),
  Mobile        VARCHAR(20),
  tel           VARCHAR(30),
  InfoSource    VARCHAR(100),
  DeviceModel   VARCHAR(100),
  MemoPicture   VARCHAR(2000),
  Remark        VARCHAR(2000),
  IsTop         VARCHAR(10),
  RemindTime    VARCHAR(30),
  Tags          VARCHAR(500),
  Province      VARCHAR(20),
  City          VARCHAR(20),
  Town          VARCHAR(20),
  Zone          VARCHAR(20),
  ProvinceName  VARCHAR(50),
  CityName      VARCHAR(50),
  TownName      VARCHAR(50),
  ZoneName      VARCHAR(50),
  Address       VARCHAR(500),
  DetailAddress VARCHAR(700),
  IsSend        TINYINT(1),
  FinishRemark  VARCHAR(2000),
  FinishTime    DATETIME,
  CreateDate    DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE sys_userProvinceMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  UserCode   VARCHAR(50),
  ProvinceID VARCHAR(50)
);

CREATE TABLE sys_WebMessage (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  Title       VARCHAR(100),
  Content     TEXT,
  OrderType   VARCHAR(50),
  Url         VARCHAR(500),
  CreateDate  DATETIME,
  HasCheck    TINYINT(1) NOT NULL DEFAULT 0,
  ConsumerID  VARCHAR(50),
  UpdateDate  DATETIME,
  CreatePerson VARCHAR(50),
  CheckDate   DATETIME,
  CheckPerson VARCHAR(50)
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
  Organize          VARCHAR(50),
  ID                INT,
  OrganizeCode      VARCHAR(50),
  Type              VARCHAR(10)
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
  DeleteFlag   INT NOT NULL DEFAULT 0,
  Calculate    INT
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

CREATE TABLE sys_EveryDayDateSign (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  ClientMobile  VARCHAR(20),
  AddTime       DATETIME,
  ContinueDates INT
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

CREATE TABLE psi_retailsales (
  BillNo     VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID VARCHAR(50),
  PayMoeny   DECIMAL(18,2),
  Organize        VARCHAR(50),
  BillDate        DATETIME,
  PayType         VARCHAR(50),
  TotalMoney      DECIMAL(18,2),
  PayStatus       VARCHAR(20),
  DeviceNo        VARCHAR(50),
  OrderPeopleName VARCHAR(100),
  TaoBaoTradeNo   VARCHAR(100),
  TuiJianWorkerID VARCHAR(50),
  IsPointStock    VARCHAR(10),
  CreatePerson    VARCHAR(50),
  CreateDate      DATETIME,
  ConsumerAddressId INT,
  WarehouseType VARCHAR(20),
  Warehouse     VARCHAR(50),
  OrganizeName  VARCHAR(100),
  FrontOrganize VARCHAR(50),
  Remark        VARCHAR(500),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME
);

CREATE TABLE psi_retailsalesGoods (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  BillNo     VARCHAR(50),
  GoodNo     VARCHAR(50),
  Num        INT,
  SalesPrice DECIMAL(18,2),
  Money      DECIMAL(18,2),
  Price   DECIMAL(18,2)
);

CREATE TABLE sms_ConsumerPointWarehouse (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  billno      VARCHAR(100),
  GoodNo      VARCHAR(50),
  UnitPrice   DECIMAL(18,2),
  Num         INT,
  status      VARCHAR(20),
  InstallDate DATETIME
);

CREATE TABLE sms_GiveGoods (
  ID     INT AUTO_INCREMENT PRIMARY KEY,
  BillNo VARCHAR(50),
  GoodNo VARCHAR(50),
  Num    INT
);

CREATE TABLE sms_MallConsumerMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  ClientID   VARCHAR(100),
  ConsumerID VARCHAR(50),
  ProID      VARCHAR(100),
  Mobile     VARCHAR(50),
  CreateDate DATETIME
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
  EndDate        DATETIME,
  FirstCategory  VARCHAR(50),
  SecondCategory VARCHAR(50),
  UnitPrice      DECIMAL(18,2),
  Unit           VARCHAR(20)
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
  Seq         INT,
  CodeTypeCode VARCHAR(50),
  CreatePerson VARCHAR(50),
  IsEnable    TINYINT(1),
  ItemCode    VARCHAR(50),
  RepairType  VARCHAR(50),
  UsedType    VARCHAR(50)
);

CREATE TABLE sms_SecurityCard (
  CardNumber VARCHAR(50) NOT NULL PRIMARY KEY,
  ProductID  VARCHAR(50),
  DeviceNo   VARCHAR(50),
  ActiveDate DATETIME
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

CREATE TABLE sms_WorkerSettlementStandard (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID    VARCHAR(50),
  WorkerID       VARCHAR(50),
  ParentOrganize VARCHAR(50),
  TotalMoney     DECIMAL(18,2),
  ProjectAmount  DECIMAL(18,2),
  DoorSubsidies  DECIMAL(18,2),
  WithholdingPayment DECIMAL(18,2),
  MileageAllowance DECIMAL(18,2),
  MaterialFee    DECIMAL(18,2),
  AccessoriesSettlement DECIMAL(18,2),
  MaintenanceFee DECIMAL(18,2),
  DeviceFee      DECIMAL(18,2),
  PackageFee     DECIMAL(18,2),
  DoorFee        DECIMAL(18,2)
);

CREATE TABLE psi_StockCheck (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  WarehouseCode VARCHAR(50),
  MaterialCode  VARCHAR(50),
  Num           DECIMAL(18,2),
  CheckDate     DATETIME
);

CREATE TABLE sms_WorkerArea (
  Rowid        VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  Province     VARCHAR(20),
  ProvinceName VARCHAR(50),
  City         VARCHAR(20),
  CityName     VARCHAR(50),
  Town         VARCHAR(20),
  TownName     VARCHAR(50)
);

CREATE TABLE sms_WorkerSign (
  RowId      VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerCode VARCHAR(50),
  SignName   VARCHAR(1000)
);

CREATE TABLE sys_userRoleMap (
  ID       INT AUTO_INCREMENT PRIMARY KEY,
  RoleCode VARCHAR(50),
  UserCode VARCHAR(50)
);

CREATE TABLE sys_userOrganizeMap (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  OrganizeCode VARCHAR(50),
  UserCode     VARCHAR(50)
);

CREATE TABLE sys_userServiceCategoryMap (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  UserCode        VARCHAR(50),
  ServiceCategory VARCHAR(50)
);

CREATE TABLE sys_userFactoryMap (
  UserCode VARCHAR(50)
);

CREATE TABLE sms_UpstreamCustomer (
  MerchantsCode VARCHAR(50),
  MerchantsName VARCHAR(100)
);

CREATE TABLE sys_warehouseOrganizeMap (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WarehouseCode VARCHAR(50),
  OrganizeCode  VARCHAR(50)
);

CREATE TABLE wsi_goodserial (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode    VARCHAR(50),
  MaterialCode  VARCHAR(50),
  Num           DECIMAL(18,2),
  MaterialGroup VARCHAR(20),
  SerialNum     VARCHAR(100)
);

CREATE TABLE wsi_badReturn (
  BillNo       VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  WorkerID     VARCHAR(50),
  AuditState   VARCHAR(20),
  TotalMoney   DECIMAL(18,2),
  Remark       VARCHAR(1000),
  KingdeeNo    VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  TicketNo     VARCHAR(50),
  UpdatePerson VARCHAR(50),
  AuditDate    DATETIME
);

CREATE TABLE wsi_badReturnGoods (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  GoodNo        VARCHAR(50),
  Num           DECIMAL(18,2),
  UnitPrice     DECIMAL(18,2),
  Money         DECIMAL(18,2),
  MaterialGroup VARCHAR(20),
  RowId         VARCHAR(50),
  Unit          VARCHAR(20),
  ManagementStyle VARCHAR(50),
  SerialNum     VARCHAR(100)
);

CREATE TABLE sms_WorkerContractFee (
  RuleNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  RuleName      VARCHAR(100),
  FullAmount    DECIMAL(18,2),
  AmountReduced DECIMAL(18,2),
  Description   VARCHAR(500),
  IsEnable      TINYINT(1)
);

CREATE TABLE sms_WorkerContractFeePayList (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  FeeID        VARCHAR(50),
  OrganizeCode VARCHAR(50),
  WorkOrderID  VARCHAR(50),
  StorageNo    VARCHAR(50),
  WorkerCode   VARCHAR(50),
  OpenID       VARCHAR(100),
  OldPayAmount DECIMAL(18,2),
  PayMoney     DECIMAL(18,2),
  IntegralNum  INT,
  WorkerType   VARCHAR(20),
  PayStatus    VARCHAR(10),
  Remark       VARCHAR(200),
  CreateDate   DATETIME,
  PayDate      DATETIME
);

CREATE TABLE sms_VirtualMobileBind (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID    VARCHAR(50),
  corp_key       VARCHAR(100),
  request_id     VARCHAR(50),
  tel_a          VARCHAR(20),
  tel_b          VARCHAR(20),
  tel_x          VARCHAR(20),
  bind_id        VARCHAR(50),
  expiration     VARCHAR(20),
  expirationtime DATETIME,
  code           VARCHAR(50),
  msg            VARCHAR(2000),
  ts             VARCHAR(20),
  createtime     DATETIME,
  isbind         TINYINT(1)
);

CREATE TABLE sms_VirtualMobile (
  mobile     VARCHAR(20) NOT NULL PRIMARY KEY,
  bindcounts INT
);

CREATE TABLE sms_TDSLocation (
  TDSNo         VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerID      VARCHAR(50),
  TDS           INT,
  Province      VARCHAR(20),
  City          VARCHAR(20),
  Town          VARCHAR(20),
  ProvinceName  VARCHAR(50),
  CityName      VARCHAR(50),
  TownName      VARCHAR(50),
  Street        VARCHAR(200),
  DetailAddress VARCHAR(500),
  Lng           VARCHAR(30),
  Lat           VARCHAR(30),
  Remark        VARCHAR(500),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME
);

CREATE TABLE sms_WXRepairGoods (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WXRepairID   INT,
  Organize     VARCHAR(50),
  RowId        VARCHAR(50),
  GoodNo       VARCHAR(50),
  BillNo       VARCHAR(50),
  productName  VARCHAR(200),
  serviceName  VARCHAR(200),
  serviceVal   VARCHAR(200),
  ServiceTime  VARCHAR(50),
  quantity     INT,
  InstallNum   INT,
  DeviceNo     VARCHAR(50),
  Remark       VARCHAR(500),
  envImages    TEXT,
  images       TEXT,
  videos       TEXT,
  CreateDate   DATETIME,
  CreatePerson VARCHAR(50),
  UpdatePerson VARCHAR(50)
);

CREATE TABLE sms_ReplacementWarranty (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WorkorderID   VARCHAR(50),
  Type          VARCHAR(10),
  Name          VARCHAR(100),
  Category      VARCHAR(100),
  Brand         VARCHAR(100),
  BarCode       VARCHAR(100),
  ContactMobile VARCHAR(20),
  Mobile        VARCHAR(20),
  DeviceNo      VARCHAR(50),
  ServiceStatus VARCHAR(10),
  CreateDate    DATETIME
);

CREATE TABLE sms_WXInvoice (
  ID                 INT AUTO_INCREMENT PRIMARY KEY,
  WorkorderID        VARCHAR(50),
  BillingWorkorderID VARCHAR(50),
  BillingObj         VARCHAR(50),
  BillingType        VARCHAR(50),
  BillingHead        VARCHAR(200),
  BillingCode        VARCHAR(50),
  Email              VARCHAR(100),
  Mobile             VARCHAR(20),
  InvoiceMoney       VARCHAR(20),
  ServiceStatus      VARCHAR(10),
  CreateDate         DATETIME
);

CREATE TABLE sms_CashCoupon (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  CouponName  VARCHAR(100),
  CouponCode  VARCHAR(50),
  CouponMoney DECIMAL(18,2),
  UseToMoney  DECIMAL(18,2),
  Months      INT,
  Organize    VARCHAR(50),
  DeleteFlag  TINYINT(1) NOT NULL DEFAULT 0,
  CreateDate  DATETIME
);

CREATE TABLE sms_ConsumerDemand (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  Name          VARCHAR(100),
  Mobile        VARCHAR(20),
  Area          VARCHAR(200),
  DetailAddress VARCHAR(500),
  Province      VARCHAR(20),
  ProvinceName  VARCHAR(50),
  City          VARCHAR(20),
  CityName      VARCHAR(50),
  Town          VARCHAR(20),
  TownName      VARCHAR(50),
  Zone          VARCHAR(20),
  ZoneName      VARCHAR(50),
  Organize      VARCHAR(50),
  Demand        VARCHAR(1000),
  CreateDate    DATETIME
);

CREATE TABLE sms_WorkReview (
  WorkReviewID VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  ReviewState  VARCHAR(20),
  IsAppAnswer  TINYINT(1),
  Satisfaction VARCHAR(50),
  Remark       VARCHAR(1000),
  ReviewDate   DATETIME,
  ID          INT,
  FinanceDate DATETIME
);

CREATE TABLE sys_WXPushLog (
  PushLogID      VARCHAR(50) NOT NULL PRIMARY KEY,
  DeclarationNum INT NOT NULL DEFAULT 0
);

CREATE TABLE sys_WebMessageSetting (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  ServiceName VARCHAR(100),
  UserCode    VARCHAR(50),
  OrderType   VARCHAR(50)
);

CREATE TABLE sms_ServiceStandardOtherFee (
  ID                 INT AUTO_INCREMENT PRIMARY KEY,
  ServiceStandardID  INT,
  OtherFeeName       VARCHAR(100),
  OtherFee           DECIMAL(18,2)
);

CREATE TABLE sys_OrganizeServiceCategoryMap (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  OrganizeCode VARCHAR(50),
  UsedBrand    VARCHAR(50)
);

CREATE TABLE sms_WorkOrderLoactionApply (
  ID               INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID      VARCHAR(50),
  WorkerCode       VARCHAR(50),
  Lat              VARCHAR(30),
  Lng              VARCHAR(30),
  LatTo            VARCHAR(30),
  LngTo            VARCHAR(30),
  Address          VARCHAR(500),
  AddressBid       VARCHAR(500),
  Remark           VARCHAR(500),
  Pic              VARCHAR(1000),
  ApproveState     VARCHAR(20),
  DefaultDistance  DECIMAL(18,2),
  LocationDistance DECIMAL(18,2),
  LocationResult   VARCHAR(10),
  CreateDate       DATETIME,
  CreatePerson     VARCHAR(50),
  UpdateDate       DATETIME,
  UpdatePerson     VARCHAR(50)
);

CREATE TABLE sms_consumerMaterial (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID   VARCHAR(50),
  MaterialCode VARCHAR(50),
  SerialNum    VARCHAR(100),
  Num          INT,
  BeginDate    DATETIME,
  EndDate      DATETIME,
  CreateDate   DATETIME
);

CREATE TABLE sms_ProductSerialCode (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  SerialNum    VARCHAR(100),
  WorkOrderID  VARCHAR(50),
  RowId        VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sys_userUniversalMap (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  UserCode     VARCHAR(50),
  OrganizeCode VARCHAR(50),
  Type     VARCHAR(50),
  Code     VARCHAR(50),
  Name VARCHAR(100)
);

CREATE TABLE sms_ClientSettle (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  SettleJson   TEXT,
  UpdatePerson VARCHAR(50),
  UpdateDate   DATETIME
);

CREATE TABLE sms_RemoteFeeApply (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  WorkerCode   VARCHAR(50),
  OrganizeCode VARCHAR(50),
  Fee          DECIMAL(18,2),
  Distance     DECIMAL(18,2),
  Remark       VARCHAR(500),
  ApproveState VARCHAR(20),
  CreateDate   DATETIME
);

CREATE TABLE sys_ServiceTypeIndustryType (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  RepairTypeCode VARCHAR(50),
  IndustryType   VARCHAR(50)
);

CREATE TABLE sms_WorkOrderFactoryFeedBack (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  GDContent   VARCHAR(2000),
  GDMan       VARCHAR(50),
  GDTime      DATETIME,
  OperateTime DATETIME,
  DtStatus    VARCHAR(20)
);

CREATE TABLE sms_WorkOrderFinishCode (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  FinishCode  VARCHAR(20),
  Status      VARCHAR(20)
);

CREATE TABLE sms_QuestionReview (
  QuestionNo   VARCHAR(50) NOT NULL PRIMARY KEY,
  QuestionType VARCHAR(50),
  Title        VARCHAR(500),
  Remark       VARCHAR(500),
  Options      VARCHAR(2000)
);

CREATE TABLE sms_QuestionAnswer (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkReviewID VARCHAR(50),
  QuestionNo   VARCHAR(50),
  Answer       VARCHAR(2000),
  CreateDate   DATETIME
);

CREATE TABLE sms_QuestionOptionMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  QuestionNo VARCHAR(50),
  OptionID   VARCHAR(50),
  OptionText VARCHAR(500),
  score      INT,
  Sort       INT
);

CREATE TABLE sms_SaleOrder (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  Fid         INT,
  FBillno     VARCHAR(50),
  FCustId     VARCHAR(50),
  WorkOrderID VARCHAR(50),
  FNote       VARCHAR(1000),
  OrderJson   TEXT,
  CreateDate  DATETIME
);

CREATE TABLE sms_WorkOrderInvoice (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  InvoiceType VARCHAR(50),
  IsOpened    TINYINT(1),
  CreateDate  DATETIME
);

CREATE TABLE sms_WorkOrderWorkTime (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID VARCHAR(50),
  Status      VARCHAR(20),
  Minutes     INT,
  CreateDate  DATETIME
);

CREATE TABLE sms_WorkOrderField (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  FieldName    VARCHAR(50),
  OldValue     VARCHAR(200),
  NewValue     VARCHAR(200),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_WXBillNoMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  BillNo     VARCHAR(100),
  BusinessNo VARCHAR(50),
  WorkerCode VARCHAR(50),
  IsPay      TINYINT(1),
  CreateDate DATETIME
);

CREATE TABLE sms_WorkerStock (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  MaterialCode VARCHAR(50),
  Num          DECIMAL(18,2),
  SerialNum    VARCHAR(100),
  BillNo       VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_WorkDispatch (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  OrganizeCode VARCHAR(50),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sys_SaleAndSettleCompany (
  ID                INT AUTO_INCREMENT PRIMARY KEY,
  SaleID            VARCHAR(50),
  Brand             VARCHAR(100),
  RepairType        VARCHAR(50),
  isInContract      TINYINT(1),
  SaleTypeValue     VARCHAR(50),
  SettleCompanyID   VARCHAR(50),
  SettleCompanyName VARCHAR(200),
  IsDefaultValue    TINYINT(1),
  IsSettleZero      TINYINT(1)
);

CREATE TABLE sms_UniversalProduct (
  RowId  VARCHAR(50) NOT NULL PRIMARY KEY,
  BillNo VARCHAR(50)
);

CREATE TABLE sys_WaterSolution (
  EmployeesID       INT AUTO_INCREMENT PRIMARY KEY,
  WaterSolutionID   VARCHAR(50) NOT NULL UNIQUE,
  WaterSolutionName VARCHAR(200),
  SolutionLog       VARCHAR(1000),
  Company           VARCHAR(200),
  WaterParentType   VARCHAR(50),
  WaterParentTypeName VARCHAR(100),
  UsedType          VARCHAR(50),
  UsedTypeName      VARCHAR(100),
  DealCraft         VARCHAR(50),
  DealCraftName     VARCHAR(100),
  ProvideWaterType  VARCHAR(50),
  ProvideWaterTypeName VARCHAR(100),
  Province          VARCHAR(20),
  ProvinceName      VARCHAR(50),
  City              VARCHAR(20),
  CityName          VARCHAR(50),
  WaterPurifyingPlant     VARCHAR(500),
  WaterPurifyingPlantName VARCHAR(500),
  WaterPurifyingPlantNum  VARCHAR(200),
  WaterPurifyingPlantNumText VARCHAR(50),
  ROA               VARCHAR(500),
  ROAName           VARCHAR(500),
  ROAWater          VARCHAR(200),
  ROAWaterText      VARCHAR(50),
  SoftWaterDevice   VARCHAR(500),
  SoftWaterDeviceName VARCHAR(500),
  SoftWater         VARCHAR(200),
  SoftWaterText     VARCHAR(50),
  CupNumber         VARCHAR(50),
  CupNumberText     VARCHAR(100),
  Solution          MEDIUMTEXT,
  IsQianDaoGX       TINYINT(1),
  IsZiWaiXian       TINYINT(1),
  IsGXJ             TINYINT(1),
  CSIsQianDaoGX     TINYINT(1),
  CSIsZiWaiXian     TINYINT(1),
  CSIsGXJ           TINYINT(1),
  SolutionType      VARCHAR(50),
  SolutionTypeName  VARCHAR(100),
  TelPhone          VARCHAR(50),
  CreateDate        DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdateDate        DATETIME
);

CREATE TABLE sys_WaterSolutionEmail (
  RowId           VARCHAR(50) NOT NULL PRIMARY KEY,
  WaterSolutionID VARCHAR(50),
  Email           VARCHAR(100),
  FilePath        VARCHAR(500)
);

CREATE TABLE sys_SolutionMaterial (
  SolutionMaterialID VARCHAR(50) NOT NULL PRIMARY KEY,
  WaterSolutionID VARCHAR(50),
  MaterialCode    VARCHAR(50),
  MaterialName    VARCHAR(200),
  Remark          VARCHAR(1000),
  BillModel       VARCHAR(100),
  BillNo          VARCHAR(50),
  EquipmentType   VARCHAR(50),
  InstructionsPic MEDIUMTEXT,
  Introduce       MEDIUMTEXT,
  LimitTime       VARCHAR(20),
  Pic             VARCHAR(500),
  SalePrice       DECIMAL(18,2),
  Price           DECIMAL(18,2),
  Unit            VARCHAR(20),
  MaterialType    VARCHAR(50),
  Model           VARCHAR(100),
  UsedType        VARCHAR(50),
  Num             INT
);

CREATE TABLE sys_WaterDispenserProgram (
  EmployeesID      INT AUTO_INCREMENT PRIMARY KEY,
  WaterParentType  VARCHAR(50),
  UsedType         VARCHAR(50),
  DealCraft        VARCHAR(50),
  ProvideWaterType VARCHAR(50),
  ProvideWaterTypeName VARCHAR(100),
  PicLog           VARCHAR(1000),
  AuditState       VARCHAR(20)
);

CREATE TABLE sys_WaterDispenserProgramDetail (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  EmployeesID     INT,
  Device          VARCHAR(50),
  DeviceName      VARCHAR(100),
  WaterDevice     VARCHAR(50),
  WaterDeviceName VARCHAR(100),
  SellNumber      INT,
  WaterSellNumber INT,
  SoftWaterNumber INT,
  IsQianDaoGX     TINYINT(1),
  IsZiWaiXian     TINYINT(1),
  WaterSolutions  VARCHAR(50),
  WaterSolutionsName VARCHAR(200)
);

CREATE TABLE sms_ContactPerson (
  ContactID    VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID   VARCHAR(50),
  Name         VARCHAR(100),
  Sex          VARCHAR(10),
  Mobile       VARCHAR(30),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  Remark       VARCHAR(500)
);

CREATE TABLE sms_productType (
  ProductType     VARCHAR(50) NOT NULL PRIMARY KEY,
  ProductTypeName VARCHAR(100),
  CreatePerson    VARCHAR(50),
  CreateDate      DATETIME
);

-- Dealers' stock bills (AgentHandler); goods lines in the *Goods tables, stock in wsi_warehouseStock.
CREATE TABLE psi_AgentShoppingCart (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  Mobile        VARCHAR(50),
  type          VARCHAR(20),
  WarehouseType VARCHAR(20),
  GroupName     VARCHAR(50),
  GoodNo        VARCHAR(50),
  Num           DECIMAL(18,2),
  CreateDate    DATETIME
);

CREATE TABLE psi_transfersapply (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  ApplyType     VARCHAR(20),
  WarehouseType VARCHAR(20),
  OutWarehouse  VARCHAR(50),
  FrontOrganize VARCHAR(50),
  TransfersapplyPerson VARCHAR(50),
  MobilePerson  VARCHAR(50),
  Mobile        VARCHAR(20),
  DetailAddress VARCHAR(500),
  PayPicUrl     VARCHAR(500),
  PayType       VARCHAR(50)
);

CREATE TABLE psi_transfersapplyGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_transferOut (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  SourceBillNo     VARCHAR(50),
  ReceiveWarehouse VARCHAR(50),
  LogisticsCompany VARCHAR(100),
  LogisticsBillNo  VARCHAR(100)
);

CREATE TABLE psi_transferOutGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_transfer (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  SourceBillNo  VARCHAR(50),
  OutWarehouse  VARCHAR(50),
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  TotalMoney    DECIMAL(18,2),
  ApproveState  VARCHAR(20),
  ApproveReason VARCHAR(500),
  ApprovePerson VARCHAR(50),
  ApproveDate   DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  WarehouseCode VARCHAR(50),
  BillDate      DATETIME
);

CREATE TABLE psi_transferGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_pickup (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  MobilePerson  VARCHAR(50),
  Mobile        VARCHAR(20),
  DetailAddress VARCHAR(500),
  ReceiveWarehouse VARCHAR(50)
);

CREATE TABLE psi_pickupGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_recycling (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  WarehouseType    VARCHAR(20),
  ReceiveWarehouse VARCHAR(50)
);

CREATE TABLE psi_recyclingGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_salesOutbound (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  LogisticsCompany VARCHAR(100),
  LogisticsBillNo  VARCHAR(100)
);

CREATE TABLE psi_salesOutGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE psi_warehousing (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  Warehouse     VARCHAR(50),
  Organize      VARCHAR(50),
  OrganizeName  VARCHAR(100),
  Remark        VARCHAR(500),
  TotalMoney    DECIMAL(18,2),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  BillDate      DATETIME,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  OutBillNo        VARCHAR(50),
  LogisticsCompany VARCHAR(100),
  LogisticsBillNo  VARCHAR(100),
  ComeinDate    DATETIME
);

CREATE TABLE psi_warehousingGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2)
);

CREATE TABLE sms_AgentStandard (
  GUID              VARCHAR(50) NOT NULL PRIMARY KEY,
  OrganizeCode      VARCHAR(50),
  OrganizeLevel     VARCHAR(20),
  OrganizeLevelName VARCHAR(50),
  BuyingPrice       DECIMAL(18,2),
  ConfirmPrice      DECIMAL(18,2),
  RecommendPrize    DECIMAL(18,2),
  OrderNum          INT,
  PolicyTitle   VARCHAR(200),
  PolicyContent TEXT,
  Remark            VARCHAR(500)
);

CREATE TABLE sms_AgentAccount (
  OrganizeCode        VARCHAR(50) NOT NULL PRIMARY KEY,
  CanDrawMoneySum     DECIMAL(18,2),
  PrepareDrawMoneySum DECIMAL(18,2),
  AlreadyDrawMoneySum DECIMAL(18,2)
);

CREATE TABLE sms_AgentCommission (
  RowId              VARCHAR(50) NOT NULL PRIMARY KEY,
  BillNO             VARCHAR(50),
  OrganizeCode       VARCHAR(50),
  CommissionType     VARCHAR(20),
  SaleOrderBillNo    VARCHAR(50),
  OrderType          VARCHAR(20),
  CommissionFee      DECIMAL(18,2),
  IsAudi             TINYINT(1),
  AuditState         VARCHAR(20),
  WithDrawMoneyState VARCHAR(20),
  WithDrawRowID      VARCHAR(50),
  Remark             VARCHAR(500),
  CreateDate         DATETIME
);

CREATE TABLE sms_AgentWithDraw (
  RowId            VARCHAR(50) NOT NULL PRIMARY KEY,
  BillNO           VARCHAR(50),
  OrganizeCode     VARCHAR(50),
  PayMoney         DECIMAL(18,2),
  InvoiceClass     VARCHAR(50),
  BankAccount      VARCHAR(50),
  BankUserName     VARCHAR(50),
  AliPayName       VARCHAR(50),
  AuditState       VARCHAR(20),
  PayState         VARCHAR(20),
  PayTime          DATETIME,
  PayPic           VARCHAR(500),
  Remark           VARCHAR(500),
  WithDrawRowPayID VARCHAR(50),
  IsDelete         TINYINT(1) DEFAULT 0,
  CreatePerson     VARCHAR(50),
  CreateDate       DATETIME DEFAULT CURRENT_TIMESTAMP,
  AuditDate        DATETIME
);

CREATE TABLE sms_AgentWithDrawPay (
  RowId        VARCHAR(50) NOT NULL PRIMARY KEY,
  OrganizeCode VARCHAR(50),
  OrganizeName VARCHAR(100),
  PayMoney     DECIMAL(18,2),
  PayPic       VARCHAR(500),
  PayTime      DATETIME,
  Remark       VARCHAR(500),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME
);

CREATE TABLE sms_NoticeType (
  NoticeType VARCHAR(50) NOT NULL PRIMARY KEY,
  NoticeName VARCHAR(100),
  ParentCode VARCHAR(50)
);

CREATE TABLE sms_Announcemententry (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  AnnouncementID VARCHAR(50),
  UserCode       VARCHAR(50),
  FContent       VARCHAR(1000),
  IsUseful       VARCHAR(10),
  CreateDate     DATETIME
);

CREATE TABLE sys_Community (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  CommunityCode VARCHAR(50),
  CommunityName VARCHAR(100),
  Town          VARCHAR(20)
);

CREATE TABLE gc_Retailsales (
  BillNo        VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  ConsumerAddressId INT,
  ContractMoney DECIMAL(18,2),
  AddOtherMoney DECIMAL(18,2),
  PayMoney      DECIMAL(18,2),
  NotPayMoney   DECIMAL(18,2),
  PayProgess    VARCHAR(20),
  ContractPic   VARCHAR(1000),
  CasePic       VARCHAR(1000),
  Remark        VARCHAR(500),
  Organize      VARCHAR(50),
  DoPerson      VARCHAR(50),
  AuditState    VARCHAR(20),
  AuditReason   VARCHAR(500),
  AuditPerson   VARCHAR(50),
  AuditDate     DATETIME,
  paystatus     VARCHAR(20),
  Deleted       TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME,
  Designer      VARCHAR(50),
  KingdeeSaleManID VARCHAR(50),
  KingdeeSaleManDepartment VARCHAR(50),
  TotalMoney    DECIMAL(18,2)
);

CREATE TABLE gc_RetailsalesGoods (
  ID      INT AUTO_INCREMENT PRIMARY KEY,
  BillNo  VARCHAR(50),
  GoodNo  VARCHAR(50),
  Num     DECIMAL(18,2),
  Price   DECIMAL(18,2),
  Money   DECIMAL(18,2),
  UnitPrice  DECIMAL(18,2),
  SalesPrice DECIMAL(18,2),
  DealPrice  DECIMAL(18,2),
  ReportNum  DECIMAL(18,2),
  InstallNum DECIMAL(18,2)
);

CREATE TABLE gc_RetailsalesPayLog (
  PayLogBillNo  VARCHAR(50) NOT NULL PRIMARY KEY,
  BillNo        VARCHAR(50),
  ConsumerAddressId INT,
  ConsumerID    VARCHAR(50),
  PayAccount    VARCHAR(100),
  PayName       VARCHAR(100),
  PayPic        VARCHAR(1000),
  PayDate       DATETIME,
  PayType       VARCHAR(50),
  BankAccount   VARCHAR(100),
  PayMoney      DECIMAL(18,2),
  PayPerson     VARCHAR(50),
  PayRemark     VARCHAR(500),
  IsRefund      TINYINT(1),
  ReFoundReason VARCHAR(500),
  Source        VARCHAR(50),
  State         INT,
  Deleted       TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME,
  ID            INT NOT NULL AUTO_INCREMENT UNIQUE,
  Remark        VARCHAR(500),
  IsDeposit     TINYINT(1),
  StatusName    VARCHAR(50),
  AuditReason   VARCHAR(500),
  ReFoundDate   DATETIME,
  RefundRemark  VARCHAR(500)
);

CREATE TABLE gc_RetailsalesFilesEdit (
  id            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  ConsumerAddressId INT,
  WorkOrderID   VARCHAR(50),
  BillNo        VARCHAR(50),
  FileName      VARCHAR(200),
  FileType      VARCHAR(50),
  FileSource    VARCHAR(50),
  FileUrl       VARCHAR(1000),
  PicUrl        VARCHAR(1000),
  Deleted       TINYINT(1) NOT NULL DEFAULT 0,
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME
);

CREATE TABLE sms_InterestedConsumer (
  ConsumerID    VARCHAR(50) NOT NULL PRIMARY KEY,
  Name          VARCHAR(100),
  Mobile        VARCHAR(30),
  Tel           VARCHAR(30),
  Remark        VARCHAR(500),
  Tags          VARCHAR(500),
  Designer      VARCHAR(50),
  InterestedDegree         VARCHAR(50),
  InterestedCategoriesCode VARCHAR(200),
  InterestedCategoriesText VARCHAR(500),
  InterestedUsedCode VARCHAR(200),
  InterestedUsedText VARCHAR(500),
  InterestedModel    VARCHAR(200),
  KHConsumerID  VARCHAR(50),
  Organize      VARCHAR(50),
  CreatePerson  VARCHAR(50),
  CreateDate    DATETIME,
  UpdatePerson  VARCHAR(50),
  UpdateDate    DATETIME,
  UserAttribute VARCHAR(50)
);

CREATE TABLE Sms_MessageToUser (
  ID          INT AUTO_INCREMENT PRIMARY KEY,
  MessageType VARCHAR(50),
  OpenID      VARCHAR(100),
  WorkOrderID VARCHAR(50),
  Remark      VARCHAR(500),
  IsAddWork   TINYINT(1),
  CreateDate  DATETIME
);

CREATE TABLE sys_userOrganizeMapLook (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  UserCode     VARCHAR(50),
  OrganizeCode VARCHAR(50)
);

CREATE TABLE sms_ServicePointWorkOrderSettlement (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  WorkOrderID     VARCHAR(50),
  MaintenanceFee  DECIMAL(18,2),
  MileageFee      DECIMAL(18,2),
  TotalMoney      DECIMAL(18,2)
);

CREATE TABLE sys_rolePermissionMap (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  RoleCode       VARCHAR(50),
  PermissionCode VARCHAR(50)
);

CREATE TABLE sys_roleMenuMap (
  ID       INT AUTO_INCREMENT PRIMARY KEY,
  RoleCode VARCHAR(50),
  MenuCode VARCHAR(50)
);

CREATE VIEW view_WorkOrder AS
SELECT A.*, B.Name, B.Mobile, B.Tel, B.Phone, B.SpareMobile, C.Province, C.City, C.Town, C.Zone, C.DetailAddress,
       DATE_ADD(A.DistributeDate, INTERVAL IFNULL(NULLIF(A.WorkOrderLimitedTime,0),48) HOUR) AS OverdueTime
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

CREATE VIEW View_WorkerLogin AS
  SELECT A.WorkerCode, A.WorkerNo, A.WorkerName, A.Mobile, A.Password, A.Pic, A.WXNumber, A.IsStationLeader,
         A.OrganizeName AS OrganizeCode, B.OrganizeName
  FROM sms_worker A LEFT JOIN sys_organize B ON B.OrganizeCode = A.OrganizeName;

CREATE VIEW view_warehouseStock AS
  SELECT s.WorkerCode, s.MaterialCode, s.Num, s.NormalNum, s.RecoveryNum, s.UnitPrice, m.MaterialName, m.Unit
  FROM wsi_warehouseStock s LEFT JOIN sms_material m ON m.MaterialCode = s.MaterialCode;

CREATE TABLE sms_DeviceIOTBoard (
  DeviceID       VARCHAR(50) NOT NULL PRIMARY KEY,
  DeviceStatus   VARCHAR(10),
  ActivateStatus VARCHAR(10),
  ActivateDate   DATETIME,
  DeviceNickName VARCHAR(100),
  DeviceMode     VARCHAR(20),
  NetPoint       VARCHAR(50),
  DeviceNo       VARCHAR(50),
  MaterialCode   VARCHAR(50),
  ConsumerID     VARCHAR(50)
);

CREATE TABLE sms_ZLFilesEdit (
  ID             INT AUTO_INCREMENT PRIMARY KEY,
  MaterialCode   VARCHAR(50),
  FileName       VARCHAR(200),
  FileUrl        VARCHAR(500),
  ForeignFileUrl VARCHAR(500)
);

CREATE TABLE sys_WXPushRecord (
  Id           INT AUTO_INCREMENT PRIMARY KEY,
  RequestId    VARCHAR(50),
  DeviceNo     VARCHAR(50),
  IsResponse   TINYINT(1) NOT NULL DEFAULT 0,
  ResponseTime DATETIME,
  CreateDate   DATETIME,
  PushLogID       VARCHAR(50),
  type            VARCHAR(10),
  IsDeclaration   TINYINT(1),
  DeclarationTime DATETIME,
  BusinessNo VARCHAR(50),
  ConsumerID VARCHAR(50),
  PushType   VARCHAR(50),
  IsSend     TINYINT(1)
);

CREATE VIEW View_MaintainLog_Consumer AS
SELECT M.ID, M.PlanID, M.DeviceNo, M.ConsumerID, M.ConsumerAddressID, M.IndustryType, M.Type, M.Tags, M.Content, M.MaintainRemark,
       M.NextMaintainTime, M.PreparationTime, M.RecoveryTime, M.RefuseCount, M.ReviewStatus, M.ReviewResult, M.ReviewDate, M.ReviewPerson,
       R.Text AS ReviewResultName, M.PushTime, M.PushNumber, M.NextPushTime, M.SmsSendDate, M.SmsSendNumber, M.OperateOrgnaize,
       M.OperateDate, M.CreateDate, M.MaintainCaller, M.WakeUpDate, W.WorkerName, C.Name, C.Mobile, C.Tel, C.FixReturnDate,
       C.UserAttribute, A.Organize, A.BusinessMan, A.BusinessManName, A.DetailAddress
FROM sms_maintainLog M
LEFT JOIN sms_Consumer C ON C.ConsumerID = M.ConsumerID
LEFT JOIN sms_ConsumerAddress A ON A.ID = M.ConsumerAddressID
LEFT JOIN sms_DeviceRecord D ON D.DeviceNo = M.DeviceNo
LEFT JOIN sms_worker W ON W.WorkerCode = D.MaintainPerson
LEFT JOIN sys_code R ON R.Code = M.ReviewResult;

