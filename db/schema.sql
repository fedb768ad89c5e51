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
  mobile          VARCHAR(20),
  WorkerPoints    DECIMAL(18,2),
  WXNumber        VARCHAR(100),
  IsStationLeader    TINYINT(1),
  IsStationLeaderTwo TINYINT(1),
  AuditState      VARCHAR(20),
  JobStatus       VARCHAR(10),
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
  Pic             VARCHAR(500),
  CreateDate      DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE sys_user (
  UserCode     VARCHAR(50) NOT NULL PRIMARY KEY,
  UserMobile   VARCHAR(20),
  OrganizeCode VARCHAR(50),
  UserId       VARCHAR(50),
  UserName     VARCHAR(50),
  Password     VARCHAR(100),
  OrganizeName VARCHAR(100),
  IsEnable     TINYINT(1),
  IsSelfView   TINYINT(1),
  Description  VARCHAR(500),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME DEFAULT CURRENT_TIMESTAMP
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
  OrganizeID     INT,
  PointShortName VARCHAR(100),
  PointManageMan VARCHAR(50),
  PointManageTel VARCHAR(20),
  PointServiceTel VARCHAR(20),
  PointAddress   VARCHAR(500),
  Industry       VARCHAR(200),
  IndustryName   VARCHAR(500),
  IsPractice     VARCHAR(10),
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
  ManageAreaName VARCHAR(1000)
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
  PayBillNo    VARCHAR(100),
  WorkerID     VARCHAR(50),
  Status       VARCHAR(20),
  ServiceType  VARCHAR(20),
  ReceivePoint VARCHAR(50),
  ServicePoint VARCHAR(50),
  PayTypeName  VARCHAR(50),
  GetUserFee   DECIMAL(18,2),
  FinishDate   DATETIME,
  IsReject     TINYINT(1),
  CreateDate   DATETIME DEFAULT CURRENT_TIMESTAMP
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

CREATE TABLE sys_EveryDayDateSign (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  ConsumerID    VARCHAR(50),
  ClientMobile  VARCHAR(20),
  AddTime       DATETIME,
  ContinueDates INT
);

CREATE TABLE sms_ConsumerIntegralHistory (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  ClientMobile VARCHAR(20),
  Name         VARCHAR(50),
  Type         INT,
  NowIntegral  DECIMAL(18,2),
  OpenID       VARCHAR(100),
  DoJiFen      DECIMAL(18,2),
  Description  VARCHAR(200),
  Intime       DATETIME,
  DeleteFlag   TINYINT(1),
  InAcc        VARCHAR(50),
  Calculate    TINYINT(1)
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

CREATE TABLE sms_WorkerOrganize (
  ID               INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode       VARCHAR(50),
  OrganizeCode     VARCHAR(50),
  WorkerType       VARCHAR(20),
  IsPay            TINYINT(1),
  IsDeleted        TINYINT(1),
  ServiceBeginTime DATETIME,
  ServiceEndTime   DATETIME
);

CREATE TABLE sms_WorkerSign (
  RowId      VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerCode VARCHAR(50),
  SignName   VARCHAR(1000)
);

CREATE TABLE sms_WorkerMemo (
  MemoID        VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkerCode    VARCHAR(50),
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
  Deleted       TINYINT(1),
  Status        VARCHAR(10),
  FinishRemark  VARCHAR(2000),
  FinishTime    DATETIME,
  CreateDate    DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE sms_SendMsg (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  GUID      VARCHAR(50),
  Moblie    VARCHAR(20),
  SendTime  DATETIME,
  Code      VARCHAR(50),
  Method    VARCHAR(50),
  TimeToken VARCHAR(50),
  IP        VARCHAR(100),
  IsSucceed TINYINT(1)
);

CREATE TABLE sms_ConsumerRecommend (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  RecommendMobile VARCHAR(20),
  LogonMobile     VARCHAR(20),
  LogonDate       DATETIME,
  PlatType        VARCHAR(10)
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

CREATE TABLE sys_userProvinceMap (
  ID         INT AUTO_INCREMENT PRIMARY KEY,
  UserCode   VARCHAR(50),
  ProvinceID VARCHAR(20)
);

CREATE TABLE sys_userWarehouseMap (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  UserCode      VARCHAR(50),
  WarehouseCode VARCHAR(50)
);

CREATE TABLE sys_userServiceCategoryMap (
  ID              INT AUTO_INCREMENT PRIMARY KEY,
  UserCode        VARCHAR(50),
  ServiceCategory VARCHAR(50)
);

CREATE TABLE sys_warehouse (
  WarehouseCode  VARCHAR(50) NOT NULL PRIMARY KEY,
  ParentCode     VARCHAR(50),
  WarehouseSeq   INT,
  WarehouseName  VARCHAR(100),
  Description    VARCHAR(500),
  IsEnable       TINYINT(1),
  IsServicePoint TINYINT(1),
  MoneyLimited   DECIMAL(18,2),
  UsedLimited    DECIMAL(18,2),
  OrganizeCode   VARCHAR(50),
  CreatePerson   VARCHAR(50),
  CreateDate     DATETIME
);

CREATE TABLE sys_warehouseOrganizeMap (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WarehouseCode VARCHAR(50),
  OrganizeCode  VARCHAR(50)
);

CREATE TABLE sms_material (
  MaterialCode  VARCHAR(50) NOT NULL PRIMARY KEY,
  MaterialName  VARCHAR(200),
  Model         VARCHAR(100),
  Unit          VARCHAR(50),
  SalePrice     DECIMAL(18,2),
  UsedBrand     VARCHAR(50),
  FactoryCode   VARCHAR(50),
  FactoryCode2  VARCHAR(50),
  CompanyCode   VARCHAR(50),
  InternalCode  VARCHAR(50)
);

CREATE TABLE wsi_warehouseStock (
  ID           INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode   VARCHAR(50),
  MaterialCode VARCHAR(50),
  Num          DECIMAL(18,2) DEFAULT 0,
  NormalNum    DECIMAL(18,2) DEFAULT 0,
  RecoveryNum  DECIMAL(18,2) DEFAULT 0,
  UnitPrice    DECIMAL(18,2)
);

CREATE VIEW view_warehouseStock AS
  SELECT s.WorkerCode, s.MaterialCode, s.Num, s.NormalNum, s.RecoveryNum, s.UnitPrice, m.MaterialName, m.Unit
  FROM wsi_warehouseStock s LEFT JOIN sms_material m ON m.MaterialCode = s.MaterialCode;

CREATE TABLE wsi_goodserial (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  WorkerCode    VARCHAR(50),
  MaterialCode  VARCHAR(50),
  Num           DECIMAL(18,2),
  MaterialGroup VARCHAR(20),
  SerialNum     VARCHAR(100)
);

CREATE TABLE wsi_salesOut (
  BillNo       VARCHAR(50) NOT NULL PRIMARY KEY,
  WorkOrderID  VARCHAR(50),
  WorkerID     VARCHAR(50),
  NetPointCode VARCHAR(50),
  Status       VARCHAR(20),
  AuditState   VARCHAR(20),
  TotalMoney   DECIMAL(18,2),
  Remark       VARCHAR(1000),
  CreatePerson VARCHAR(50),
  CreateDate   DATETIME,
  CheckedDate  DATETIME
);

CREATE TABLE wsi_salesOutGoods (
  ID        INT AUTO_INCREMENT PRIMARY KEY,
  BillNo    VARCHAR(50),
  GoodNo    VARCHAR(50),
  Num       DECIMAL(18,2),
  UnitPrice DECIMAL(18,2),
  Money     DECIMAL(18,2)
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
  CreateDate   DATETIME
);

CREATE TABLE wsi_badReturnGoods (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  BillNo        VARCHAR(50),
  GoodNo        VARCHAR(50),
  Num           DECIMAL(18,2),
  UnitPrice     DECIMAL(18,2),
  Money         DECIMAL(18,2),
  MaterialGroup VARCHAR(20)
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

CREATE TABLE sms_ConsumerStorageLog (
  ID            INT AUTO_INCREMENT PRIMARY KEY,
  SaleOrderNo   VARCHAR(50),
  Type          VARCHAR(20),
  PrestoreMoney DECIMAL(18,2)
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

CREATE TABLE sms_Announcement (
  AnnouncementID      VARCHAR(50) NOT NULL PRIMARY KEY,
  AnnouncementType    VARCHAR(50),
  AnnouncementSubType VARCHAR(50),
  Title               VARCHAR(200),
  Content             MEDIUMTEXT,
  CreateDate          DATETIME,
  VisitNumber         INT,
  HeadImage           VARCHAR(2000),
  NoticeKeyWords      VARCHAR(500)
);

CREATE TABLE sys_OrganizeAppSettings (
  ID                INT AUTO_INCREMENT PRIMARY KEY,
  MerchantNo        VARCHAR(100),
  MerchantSecretKey VARCHAR(200),
  OrganizeCode      VARCHAR(50)
);

CREATE TABLE sms_WXRepair (
  RepairID          VARCHAR(50) NOT NULL PRIMARY KEY,
  ConsumerName      VARCHAR(50),
  Mobile            VARCHAR(20),
  Address           VARCHAR(500),
  Description       VARCHAR(2000),
  Status            VARCHAR(20),
  ServicePoint      VARCHAR(50),
  RecommendOrganize VARCHAR(50),
  WorkerCode        VARCHAR(50),
  CreateDate        DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE VIEW View_WorkerLogin AS
  SELECT WorkerCode, WorkerNo, WorkerName, OrganizeName AS OrganizeCode, mobile FROM sms_worker;
